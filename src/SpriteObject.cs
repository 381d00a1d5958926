/*
 * Serializable description of one placed sprite: its name, flips, transform values and sorting
 * order.
 */
using UnityEngine;

[System.Serializable]
public class SpriteObject {

	public string spriteName;

	public bool flipx;
	public bool flipy;

	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;

	public int orderInLayer;

}

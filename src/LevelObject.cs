/*
 * Serializable placement data for one level marker: its transform values and number.
 */
using UnityEngine;

[System.Serializable]
public class LevelObject {

	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;
	public int levelNum;
	public string levelNumText;
}

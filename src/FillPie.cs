/*
 * Component with no methods that only stores inspector-set data: a caption, a name string, a
 * chance value and transforms.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillPie : MonoBehaviour {

	public Text caption;
	public string powerupName = null;

	public float chance;

	public Transform borderEffect;
	public Transform prize;
	public Transform icon;

	[HideInInspector]
	public Vector3 icon2Scaling;
	public Transform icon2;

	public Transform wholeIcon;
}

using UnityEngine;

public class ForcePosition : MonoBehaviour {

	public bool keepOriginalPosition = false;
	public Vector3 position = Vector3.zero;
	private Vector3 originalPosition = Vector3.zero;

	// Use this for initialization
	void Start () {
		originalPosition = transform.position;
	}
	
	// Update is called once per frame
	void LateUpdate () {

		if(keepOriginalPosition)
		{
			transform.position = originalPosition;
		}
		else
		{
			transform.position = position;
		}

	
	}

}

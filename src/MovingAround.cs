/*
 * Orbits the object around its parent's origin in the local XY plane at 40 degrees per second,
 * keeping its local Z. The radius drifts toward a target that a coroutine changes at random.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MovingAround : MonoBehaviour {

	float radius;
	float targetRadius;
	float minRadius, maxRadius;

	// Use this for initialization
	void Start () {
		Vector3 localPos = this.transform.localPosition;
		localPos.z = 0.0f;
		this.radius = localPos.magnitude;
		this.targetRadius = radius;
		// The target is held between 0.65 and 1.6 times the starting distance, so a start of 10
		// allows 6.5 to 16.
		this.minRadius = radius * 0.65f;
		this.maxRadius = radius * 1.6f;
		StartCoroutine(ChangeRadius());
	}

	IEnumerator ChangeRadius()
	{
		while (true)
		{
			// Each change scales the target by ±20% every 1–2 seconds, then clamps it.
			targetRadius *= Random.Range(0.8f,1.2f);
			targetRadius = Mathf.Clamp(targetRadius,minRadius,maxRadius);
			yield return new WaitForSeconds(Random.Range(1.0f,2.0f));
		}
	}
	
	// Update is called once per frame
	void Update () {
		Quaternion rot = Quaternion.Euler(0.0f,0.0f,Time.deltaTime*40.0f);
		this.transform.localRotation *= rot;
		// The angle comes from the accumulated localRotation rather than the start position, so
		// the object also spins to face along the orbit.
		Vector3 position = this.transform.localRotation * Vector3.right * radius;
		position.z = this.transform.localPosition.z;
		this.transform.localPosition = position;
		radius = Mathf.Lerp(radius,targetRadius,Time.deltaTime*0.4f);
	}
}

/*
 * Keeps a particle system's start size and speed in proportion to the object's world X scale times
 * scaleMultiplier. It rescales only when lossyScale has moved since the last scaling.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleScaler : MonoBehaviour {

	public float scaleMultiplier = 1.0f;
	float initialStartLifetime;
	float initialStartSize;
	float initialStartVelocity;
	Vector3 referenceScaling;
	bool initialValuesSet;

	// Use this for initialization
	void Start () {
		// A zero reference makes the first check always differ, which forces the initial scaling.
		referenceScaling = new Vector3(0,0,0);
		SetInitialValues();
	}

	void SetInitialValues()
	{
		// Originals are captured once, so repeated rescaling never compounds on already scaled
		// values.
		if (initialValuesSet == true)
			return;
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps != null)
		{
			initialStartLifetime = ps.startLifetime;
			initialStartSize = ps.startSize;
			initialStartVelocity = ps.startSpeed;
			initialValuesSet = true;
		}
	}

	void OnEnable()
	{
		_DoTheCheck();
	}

	void Update ()
	{
		_DoTheCheck();
	}

	void _DoTheCheck () {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (Vector3.Distance(this.transform.lossyScale,referenceScaling) > 0.0001f && ps != null)
		{
			SetInitialValues();
			referenceScaling = this.transform.lossyScale;
			bool wasPlaying = ps.isPlaying;
			ps.Stop();
			// For example, a start size of 1 with scale X 0.5 and multiplier 2 gives a factor of
			// 1, so the size stays 1.
			float factor = this.transform.lossyScale.x * scaleMultiplier;
			this.GetComponent<ParticleSystem>().startSize = initialStartSize * factor;
			ps.startSpeed = initialStartVelocity * factor;
			// Playback resumes only if it was running before the stop.
			if (wasPlaying)
				ps.Play();
		}
	}

	public void ForceValues()
	{
		_DoTheCheck();
	}

}

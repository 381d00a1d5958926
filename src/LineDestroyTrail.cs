/*
 * Switches off emission on every assigned particle system; live particles still finish.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineDestroyTrail : MonoBehaviour {

	public ParticleSystem[] particles;

	public void StopAll()
	{
		foreach (ParticleSystem ps in particles)
			ps.enableEmission = false;
	}

}

/*
 * Cross-fades this image with otherImage so that the two take turns being visible, once every two
 * durations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ImagesFlip : MonoBehaviour {

	public Image otherImage;
	float timer;
	public float duration = 0.7f;

	// Use this for initialization
	void Start () {
		// This starts otherImage hidden so the first flip fades it in from nothing.
		if (otherImage != null)
			Singleton<myTween>.Instance.SpriteAlphaFade(otherImage.gameObject,0.0f,0.0f,0.0f);
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		// A period of 2×duration matches one fade out plus one fade back, so each flip finishes
		// before the next starts.
		if (timer >= duration * 2.0f)
		{
			StartCoroutine(_FlipImages());
			timer = 0.0f;
		}
	}

	IEnumerator _FlipImages()
	{
		if (otherImage == null)
			yield break;
		Singleton<myTween>.Instance.SpriteAlphaFade(this.gameObject,0.0f,duration,0.0f);
		Singleton<myTween>.Instance.SpriteAlphaFade(otherImage.gameObject,1.0f,duration,0.0f);
		yield return new WaitForSeconds(duration);
		Singleton<myTween>.Instance.SpriteAlphaFade(this.gameObject,1.0f,duration,0.0f);
		Singleton<myTween>.Instance.SpriteAlphaFade(otherImage.gameObject,0.0f,duration,0.0f);
	}
}

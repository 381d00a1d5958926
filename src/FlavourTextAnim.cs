/*
 * Plays a one-shot reveal on a pooled floating-text banner. On the first Update after enabling it
 * measures the text, then grows its own rect from zero to 1.2 times the text width and later
 * shrinks it back, with particle effects at each edge. It returns the parent BigFloatingText
 * object to the pool. The dummy transform's tweened local X is used as the animated width value,
 * which the coroutines copy into the rect on each step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FlavourTextAnim : MonoBehaviour {

	public Transform leftFx, rightFx, smokeFx, dummy;
	float originalW;
	public Text text;
	bool started;
	public float inBetweenDelay = 2.0f;

	// Use this for initialization
	void Start () {
		RectTransform rt = GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(0,0);
	}

	/// <summary>
	/// Pool reuse re-enables the object, so clearing started makes Update replay the whole
	/// animation.
	/// </summary>
	void OnEnable()
	{
		RectTransform rt = GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(0,0);
		started = false;	
	}
	// Update is called once per frame
	void Update () {
		// Measuring happens here rather than in OnEnable, presumably so the text rect has its size
		// by the first frame.
		if (!started) {
			started = true;
			RectTransform rt = GetComponent<RectTransform>();
			RectTransform textRect = text.GetComponent<RectTransform>();
			Vector2 textSize = textRect.sizeDelta;
			// The extra 20% is margin around the text; for a 200-wide text, originalW is 240.
			originalW = textSize.x * 1.2f;
			rt.sizeDelta = new Vector2(0,textSize.y);
			leftFx.gameObject.SetActive(false);
			rightFx.gameObject.SetActive(false);
			smokeFx.gameObject.SetActive(false);
			DoAnim();
		}
	}

	public void DoAnim()
	{
		float duration = 0.7f;
		StartCoroutine(IncreaseWidth(duration,originalW));
		// The shrink starts after the 0.7 s grow plus inBetweenDelay, so 2.7 s with the default
		// values.
		StartCoroutine(DecreaseWidth(duration,originalW,inBetweenDelay + duration));
	}

	IEnumerator IncreaseWidth(float duration, float newWidth)
	{
		Singleton<myTween>.Instance.Activate(rightFx.gameObject,true,0.0f);
		Singleton<myTween>.Instance.ActivateParticleSystem(rightFx.gameObject,true,0.0f,0.5f);
		Singleton<myTween>.Instance.Activate(smokeFx.gameObject,true,0.0f);
		Singleton<myTween>.Instance.ActivateParticleSystem(rightFx.gameObject,false,duration,0.5f);
		RectTransform rt = GetComponent<RectTransform>();
		int steps = 15;
		LeanTween.moveLocalX(dummy.gameObject,newWidth,duration).setFrom(0.0f).setEase(LeanTweenType.easeInOutQuad);
		float stepDur = duration/steps;
		// Fifteen samples spaced duration/15 apart copy the dummy's eased X into the rect width.
		int i=0;
		while (i<steps)
		{
			float dw = dummy.localPosition.x;
			rt.sizeDelta = new Vector2(dw,rt.sizeDelta.y);
			// Centre at -W/2 + w/2 keeps the left edge pinned at -W/2, so the box opens rightward;
			// with W=240 and w=60 the centre is -90 and the left edge -120.
			rt.anchoredPosition = new Vector2(-originalW*0.5f + dw*0.5f,rt.anchoredPosition.y);
			yield return new WaitForSeconds(stepDur);
			i++;
		}
	}

	IEnumerator DecreaseWidth(float duration, float newWidth, float delay)
	{
		yield return new WaitForSeconds(delay);
		Singleton<myTween>.Instance.Activate(leftFx.gameObject,true,0.0f);
		Singleton<myTween>.Instance.ActivateParticleSystem(leftFx.gameObject,true,0.0f,0.5f);
		Singleton<myTween>.Instance.ActivateParticleSystem(leftFx.gameObject,false,duration + 0.2f,0.5f);
		int steps = 30;
		LeanTween.moveLocalX(dummy.gameObject,0.0f,duration).setFrom(newWidth).setEase(LeanTweenType.easeInQuad);
		float stepDur = duration/steps;
		RectTransform rt = GetComponent<RectTransform>();
		int i=0;
		while (i<steps)
		{
			float w = dummy.localPosition.x;
			rt.sizeDelta = new Vector2(w,rt.sizeDelta.y);
			// The mirrored formula pins the right edge at +W/2 instead, so the box collapses
			// toward the right.
			rt.anchoredPosition = new Vector2(originalW*0.5f - w*0.5f,rt.anchoredPosition.y);
			yield return new WaitForSeconds(stepDur);
			i++;
		}
		// A short pause after the collapse runs before the whole banner is sent back to the pool.
		yield return new WaitForSeconds(0.25f);
		GameObject toDestroy = GetComponentInParent<BigFloatingText>().gameObject;
		ObjectPoolManager.Instance.Destroy(PoolId.BigFloatingText,toDestroy);
		started = false;
	}
}

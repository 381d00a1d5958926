/*
 * Flashes the FrontGlows child each time the object is enabled: it is moved to a set position and
 * turned black, then scaled from 0.01 to 90 over 0.9 s while it fades to white in 0.4 s and, after
 * 0.9 s, back to black over 0.99 s. The Snow child is passed to
 * myTween.Instance.ActivateParticleSystem.
 */
using System.Collections;
using UnityEngine;

public class WhiteFlash : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnEnable()
    {
        StartCoroutine(DoFlash());
    }

    IEnumerator DoFlash(float delay = 0f)
    {
        var glows = transform.Find("FrontGlows");
        var snow = transform.Find("Snow");

        glows.position = new Vector3(-0.38f, 1.08f, -60f);
        
        LeanTween.color(glows.gameObject, Color.black, 0.001f);

        // OnEnable passes no delay, so this wait is skipped.
        if(delay > 0)
            yield return new WaitForSeconds(delay);

        float sc = 90f;
        float dur = 0.9f;
        var leanType = LeanTweenType.linear;
        LeanTween.scale(glows.gameObject, new Vector3(sc, sc, 1f), dur).setEase(leanType)
            .setFrom(Vector3.one * 0.01f);
        LeanTween.color(glows.gameObject, Color.black, 0.001f);
        LeanTween.color(glows.gameObject, Color.white, 0.4f).setEase(leanType);
        LeanTween.color(glows.gameObject, Color.black, dur * 1.1f).setDelay(dur * 1f);

        myTween.Instance.ActivateParticleSystem(snow.gameObject, true, 0.3f, 0.5f);
        yield return null;
    }

}

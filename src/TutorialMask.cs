/*
 * Dims the screen with a full-screen overlay and cuts holes over chosen objects, each hole a
 * TutorialMaskHole tied to one masked object. AddHole creates or updates a hole, while FadeIn and
 * FadeOut switch the overlay and hole masks between the given alpha and zero. isActive records
 * which of these states is shown, Activate and InActivate combine the steps, and freeze blocks
 * both fades. ScaleToScreen stretches the overlay to the camera view when the screen size changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialMask : MonoBehaviour {

	public GameObject dimMask;
	public GameObject holePrefab;

	public bool freeze;

	private bool isActive;
	private List<TutorialMaskHole> holes = new List<TutorialMaskHole>();

	protected int oldScreenWidth = -1;
	protected int oldScreenHeight = -1;
	
	private void Awake()
	{
		isActive = false;
		dimMask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
		dimMask.SetActive(false);
	}

	public void AddHole(GameObject maskedObject, bool square = false, float z = 0, 
	                    float alpha = 0.75f)
	{
		// There is one hole per masked object; a repeat call only updates z and the mask alpha of
		// the existing hole.
		TutorialMaskHole hole = holes.Find(h => h.maskedObject == maskedObject);

		if (hole == null)
		{
			GameObject holeObj = Instantiate(holePrefab, 
			                                 new Vector3(0, 0, -1), Quaternion.identity) as GameObject;
			TutorialMaskHole tmh = holeObj.GetComponent<TutorialMaskHole>();

			if ( alpha != 0.75f ) {
				tmh.hole_scale = 1.55f;
			}

			tmh.SetMaskedObject(maskedObject);

			if ( z != 0 )
				tmh.transform.position = new Vector3(  tmh.transform.position.x,  tmh.transform.position.y, z );
				

			if (square)
			{
				// Square holes drop their mask, and the fade loops skip holes whose mask is null.
				// The field is nulled here because Destroy only takes effect at the end of the
				// frame.
				Destroy(tmh.mask);
				tmh.mask = null;
			}

			if (tmh.mask != null)
			{
				if (isActive)
					tmh.mask.GetComponent<Renderer>().material.color = new Color(1,1,1,alpha);

				else
					tmh.mask.GetComponent<Renderer>().material.color = new Color(1,1,1,0);
			}

			holes.Add(holeObj.GetComponent<TutorialMaskHole>());
		}

		else
		{
			if ( z != 0 )
				hole.transform.position = new Vector3( hole.transform.position.x,  hole.transform.position.y, z );

			if (hole.mask != null)
			{
				if (isActive)
					hole.mask.GetComponent<Renderer>().material.color = new Color(1,1,1,alpha);

				else
					hole.mask.GetComponent<Renderer>().material.color = new Color(1,1,1,0);
			}
		}
	}

	public void RemoveHole(GameObject maskedObject)
	{
		TutorialMaskHole hole = holes.Find(h => h.maskedObject == maskedObject);

		holes.Remove(hole);

		if (hole != null)
		{
			Destroy(hole.gameObject);
			hole = null;
		}
	}
	
	public void RemoveAllHoles()
	{
		while (holes.Count > 0)
		{
			TutorialMaskHole hole = holes[0];
			holes.Remove(hole);

			if (hole != null)
			{
				Destroy(hole.gameObject);
				hole = null;
			}
		}
	}

	public void FadeIn(float alpha = 0.75f)
	{
		if (!isActive && !freeze)
		{
			dimMask.SetActive(true);
			dimMask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
			
			for (int i = 0; i < holes.Count; i++)
			{
				if (holes[i].mask == null) continue;
				
				// Inactive masks are switched on just long enough to set their color, then
				// returned to the inactive state.
				if (holes[i].mask.gameObject.activeInHierarchy)
					holes[i].mask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);

				else
				{
					holes[i].mask.gameObject.SetActive(true);
					holes[i].mask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
					holes[i].mask.gameObject.SetActive(false);
				}
			}
			
			isActive = true;
		}
	}
	public void FadeOut(float alpha = 0.75f)
	{
		if (isActive && !freeze)
		{
			dimMask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
			
			for (int i = 0; i < holes.Count; i++)
			{
				if (holes[i].mask == null) continue;

				if (holes[i].mask.gameObject.activeInHierarchy)
				{
					holes[i].mask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);

					// The overlay is turned off a frame later only if no FadeIn has set isActive
					// again in the meantime. This is scheduled only when some hole mask is active;
					// otherwise the overlay stays on at alpha zero.
					StartCoroutine(CallActionDelayed(() => { if (!isActive) dimMask.SetActive(false); },
					                  0));
				}

				else
				{
					holes[i].mask.gameObject.SetActive(true);
					holes[i].mask.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
					holes[i].mask.gameObject.SetActive(false);
				}
			}
			
			isActive = false;
		}
	}

	public void Activate(GameObject maskedObject, bool square = false, 
	                     float alpha = 0.75f, float z = 0)
	{
		// Clearing isActive makes FadeIn run even when the mask is already shown, so the new alpha
		// is applied.
		isActive = false;

		AddHole(maskedObject, square, z, alpha);
		FadeIn(alpha);
	}
	
	public void InActivate(float alpha = 0.75f)
	{
		FadeOut(alpha);
		// Holes leave the list at once, so later AddHole calls create new ones, and they are
		// destroyed 0.2 seconds later. The null check skips holes that are already destroyed.
		List<TutorialMaskHole> oldHoles = new List<TutorialMaskHole>(holes);
		holes.Clear();
		StartCoroutine(CallActionDelayed(() => {
			foreach (TutorialMaskHole h in oldHoles)
				if (h != null)
					Destroy(h.gameObject);
		}, 0.2f));
	}

	private IEnumerator CallActionDelayed( System.Action action, float time ) {
		yield return new WaitForSeconds ( time );
		if ( action != null )
			action();
	}

	private void OnDestroy ()
	{
		RemoveAllHoles();
		holePrefab = null;
		isActive = false;
	}

	public void ScaleToScreen( bool force = false ) {
		if ( oldScreenWidth != Screen.width ||
		    oldScreenHeight != Screen.height || force) {
			//Scales down the dim-mask to fit the screen
			float desiredHeight = Camera.main.orthographicSize*2;
			float desiredWidth = (desiredHeight/Screen.height) * Screen.width;
			
			// The scale is reset first so the renderer bounds give the unscaled size, and the
			// overlay is enabled while they are read.
			dimMask.transform.localScale = new Vector3 (1, 1, 1);
			bool wasDisabled = false;
			if ( !dimMask.activeSelf ) {
				dimMask.SetActive(true);
				wasDisabled = true;
			}
			float wScale = desiredWidth/ dimMask.GetComponent<Renderer>().bounds.size.x;
			float hScale = desiredHeight/ dimMask.GetComponent<Renderer>().bounds.size.y;
			float scale = wScale < hScale? hScale : wScale;
			
			// Width and height are scaled separately, so the overlay is stretched to fill the view
			// exactly.
			dimMask.transform.localScale = new Vector3(wScale,hScale,1);
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
			
			if (wasDisabled)
				dimMask.SetActive(false);
		}
		
	}
}

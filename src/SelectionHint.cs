/*
 * Shows and animates marker sprites that hint at a selection shape: horizontal or vertical arrows,
 * a circle, a heart or a coat of arms. Each Set method replaces the active flags and calls
 * InitVisuals to switch sprite renderers on or off. While any flag is on, Update pulses the
 * positions, scales and alpha of all markers, and when every flag is off it does nothing.
 */
using UnityEngine;

public class SelectionHint : MonoBehaviour
{
	private bool horizontal = false;
	private bool vertical = false;
	private bool circle = false;
	private bool heart = false;
	private bool coat = false;

	/// <summary>
	/// Needs at least four entries: 0 and 1 are the horizontal arrows, 2 and 3 the vertical ones.
	/// </summary>
	public GameObject[] arrowMarkers;
	public GameObject circleMarkers;
	public GameObject heartMarkers;
	public GameObject coatOfArmsMarkers;

	private void Start()
	{
		SetDisabled();
	}

	/// <summary>
	/// Animation clock that advances only while a hint is active, so the pulse resumes where it
	/// stopped.
	/// </summary>
	private float t = 0;

	private void Update()
	{
		if (!circle && !horizontal && !vertical && !heart && !coat) 
		{
			return;
		}

		t += Time.deltaTime;
		
		Color c = Color.white;

		// off swings between 1.5 and 2.5 with a period of about 2.1 seconds, and drives both the
		// arrow distance and the marker scale (0.7 times off, so 1.05 to 1.75).
		float off = 2.0f + Mathf.Sin(t * 3.0f) * 0.5f;
		float z = 2.1f;
		arrowMarkers[0].transform.localPosition = Vector3.back * z + Vector3.left * off;
		arrowMarkers[1].transform.localPosition = Vector3.back * z + Vector3.right * off;
		arrowMarkers[2].transform.localPosition = Vector3.back * z + Vector3.down * off;
		arrowMarkers[3].transform.localPosition = Vector3.back * z + Vector3.up * off;
		circleMarkers.transform.localScale = Vector3.one * 0.7f * off;
		heartMarkers.transform.localScale = Vector3.one * 0.7f * off;
		coatOfArmsMarkers.transform.localScale = Vector3.one * 0.7f * off;

		// Alpha runs from 0.6 to 1.0, opposite to off, so markers are brightest when closest and
		// dimmest when farthest.
		c.a = 0.8f - Mathf.Sin(t * 3.0f) * 0.2f;
		for (int i = 0; i < 4; ++i)
		{
			arrowMarkers[i].GetComponent<Renderer>().material.color = c;
		}
		circleMarkers.GetComponent<Renderer>().material.color = c;
		heartMarkers.GetComponent<Renderer>().material.color = c;
		coatOfArmsMarkers.GetComponent<Renderer>().material.color = c;
	}

	/// <summary>
	/// Both arrow pairs may be on together.
	/// </summary>
	public void SetLine(bool v, bool h) 
	{ 
		horizontal = h; 
		vertical = v; 
		circle = false;
		heart = false;
		coat = false;
		InitVisuals(); 
	}

	public void SetCircle() 
	{ 
		circle = true; 
		heart = false;
		coat = false;
		horizontal = vertical = false; 
		InitVisuals(); 
	}

	public void SetHeart() 
	{ 
		circle = false; 
		heart = true; 
		coat = false;
		horizontal = vertical = false; 
		InitVisuals(); 
	}

	public void SetCoatOfArms() 
	{ 
		circle = false; 
		heart = false; 
		coat = true;
		horizontal = vertical = false; 
		InitVisuals(); 
	}

	public void SetDisabled() 
	{ 
		circle = horizontal = vertical = heart = coat = false;
		InitVisuals(); 
	}

	private void InitVisuals()
	{
		arrowMarkers[0].GetComponent<SpriteRenderer>().enabled = horizontal;
		arrowMarkers[1].GetComponent<SpriteRenderer>().enabled = horizontal; 
		arrowMarkers[2].GetComponent<SpriteRenderer>().enabled = vertical;
		arrowMarkers[3].GetComponent<SpriteRenderer>().enabled = vertical; 

		circleMarkers.GetComponent<SpriteRenderer>().enabled = circle;
		heartMarkers.GetComponent<SpriteRenderer>().enabled = heart;
		coatOfArmsMarkers.GetComponent<SpriteRenderer>().enabled = coat;
	}
}

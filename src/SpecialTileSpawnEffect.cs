/*
 * Animates two child circles, spinning them in opposite directions around the y axis and pulsing
 * their scale together. Start caches the OuterCircle and InnerCircle children, which Update then
 * changes every frame.
 */
using UnityEngine;



public class SpecialTileSpawnEffect : MonoBehaviour {

	private Transform outerCircle;
	private Transform innerCircle;

	public float scaleDelta;
	public int scaleInterval;
	private int scaleFrameTick;
	private bool expanding;

	// Use this for initialization
	void Start () {

		outerCircle = transform.Find("OuterCircle");
		innerCircle = transform.Find("InnerCircle");
		scaleFrameTick = 0;
		expanding = true;

	}

	/// <summary>
	/// Shows exactly one of the two circles, looking both up by name on each call.
	/// </summary>
	public void setOuterCircleActive(bool active){
		if (active) {
			transform.FindChild("OuterCircle").gameObject.SetActive(true);
			transform.FindChild("InnerCircle").gameObject.SetActive(false);
		} else {
			transform.FindChild("OuterCircle").gameObject.SetActive(false);
			transform.FindChild("InnerCircle").gameObject.SetActive(true);
		}

	}
	
	// Update is called once per frame
	void Update () {

		// Rotation is 1000 degrees per second, scaled by frame time.
		innerCircle.Rotate(new Vector3(0, 1, 0), Time.deltaTime *1000);
		outerCircle.Rotate(new Vector3(0, -1, 0), Time.deltaTime *1000);

		// Once scaleFrameTick reaches the interval, toggle between expanding and shrinking
		if (scaleFrameTick < scaleInterval){
			scaleFrameTick ++ ;
		}
		else {
			scaleFrameTick = 0; 
			expanding = ! expanding;
		}
		
		// Scale changes by scaleDelta per frame, not per second. With an interval of 10, the
		// circles first grow for 10 frames, and each later phase lasts 11 frames.
		if(expanding){
			outerCircle.localScale += new Vector3(scaleDelta,scaleDelta,scaleDelta);
			}
		else{
			outerCircle.localScale -= new Vector3(scaleDelta,scaleDelta,scaleDelta);
		}

		if(expanding){
			innerCircle.localScale += new Vector3(scaleDelta,scaleDelta,scaleDelta);
		}
		else{
			innerCircle.localScale -= new Vector3(scaleDelta,scaleDelta,scaleDelta);
		}

	}
}

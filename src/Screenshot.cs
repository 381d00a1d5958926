using UnityEngine;

public class Screenshot : MonoBehaviour {

	private int cnt = 1;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.S))
		{
			// Numbers are zero-padded to two digits, so 3 gives screenshot03.png. The image is
			// captured at 4x resolution.
			Application.CaptureScreenshot("screenshot" + cnt.ToString("D2") + ".png",4);
			cnt++;
		}
	}
}

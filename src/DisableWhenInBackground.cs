using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DisableWhenInBackground : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Scrolling is turned off whenever any window other than the saga menu is on top.
		if(Singleton<UIManager>.Instance.HasActiveWindow() && Singleton<UIManager>.Instance.GetCurrentWindow().GetType() != typeof(SagaMenu))
		{
			GetComponent<ScrollRect>().enabled = false;
		}
		else
		{
			GetComponent<ScrollRect>().enabled = true;
		}
	}
}

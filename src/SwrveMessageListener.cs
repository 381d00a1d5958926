/*
 * Implements the message listener by writing a tagged Unity debug log line, with the format's
 * string form, on show, showing and dismiss.
 */
using UnityEngine;
using Swrve;
using Swrve.Messaging;

internal class SwrveMessageListener : ISwrveMessageListener {
	public void OnShow(SwrveMessageFormat format) {
		Debug.Log("Swrve::OnShow: " + format.ToString());
	}
	
	public void OnShowing(SwrveMessageFormat format) {
		Debug.Log("Swrve::OnShowing: " + format.ToString());
	}
	
	public void OnDismiss(SwrveMessageFormat format) {
		Debug.Log("Swrve::OnDismiss: " + format.ToString());
	}
}

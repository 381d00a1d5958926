/*
 * Implements the push notification listener by writing a tagged Unity debug log line, with the
 * dictionary's ToString result, on notification received and on opened from push.
 */
using UnityEngine;
using System.Collections.Generic;
using Swrve;

public class SwrvePushNotificationListener : ISwrvePushNotificationListener {
    public void OnNotificationReceived(Dictionary<string,object> notificationJson) {
        Debug.Log("Swrve::OnNotificationReceived: " + notificationJson.ToString());
    }
    
    public void OnOpenedFromPushNotification(Dictionary<string,object> notificationJson) {
        Debug.Log("Swrve::OnOpenedFromPushNotification: " + notificationJson.ToString());
    }
}

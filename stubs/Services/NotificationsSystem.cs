// Plain stand-in for the native local/push notification plug-in, written for headless runs. There
// is no notification service on this machine, so nothing is registered or scheduled.
using UnityEngine;

/// <summary>
/// Notifications. Setting up finds no notification service, so no notification is ever shown.
/// </summary>
public static class NotificationsSystem
{
	public static void NotificationInit()
	{
		Debug.Log("NotificationsSystem: no notification service here; notifications are off");
	}
}

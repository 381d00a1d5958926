// Plain stand-in for the native side of the notification plug-in, written for headless runs. Of the
// native calls only the app version is asked for, and it comes from the application settings.
using UnityEngine;

/// <summary>
/// Calls into the native notification plug-in.
/// </summary>
public static class NotificationsBinding
{
	/// <summary>
	/// The installed app's version string.
	/// </summary>
	public static string Native_GetVersionString()
	{
		return Application.version;
	}
}

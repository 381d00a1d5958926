// Plain stand-in for the platform game services SDK (player sign-in and achievements), written for
// headless runs. The service is not available here, so the player is never signed in.
using UnityEngine;

/// <summary>
/// Platform sign-in and achievements. Sign-in always fails because the service is not available;
/// achievement progress is therefore never reported.
/// </summary>
public class GPGManager
{
	private static GPGManager instance;

	public static GPGManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GPGManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Whether the player is signed in.
	/// </summary>
	public bool mAuthenticated = false;

	/// <summary>
	/// Which achievements are tracked: set by the map, 0 above level 15 and -1 up to it.
	/// </summary>
	public int AchFilter = -1;

	public bool Authenticated
	{
		get { return mAuthenticated; }
	}

	/// <summary>
	/// Whether a sign-in is under way; sign-in ends at once here.
	/// </summary>
	public bool IsAuthenticating
	{
		get { return false; }
	}

	/// <summary>
	/// Whether a sign-in without asking the player may be tried; no, as the service is not available.
	/// </summary>
	public bool CanTrySilentAuthentication
	{
		get { return false; }
	}

	/// <summary>
	/// Signs the player in (asking them when interactive). The service is not available, so it fails.
	/// </summary>
	public void Authenticate(bool interactive)
	{
		mAuthenticated = false;
		Debug.Log("GPGManager: sign-in is not available here (interactive=" + interactive + ")");
	}

	public void SignOut()
	{
		mAuthenticated = false;
		Debug.Log("GPGManager: signed out");
	}

	public void UpdateLocalAchievement(UIAchievementPopup.Achievement achievement, int increment)
	{
		Debug.Log("GPGManager: achievement " + achievement + " +" + increment + " not reported (not signed in)");
	}

	public void UpdateLocalAchievement(int achievementId, int increment)
	{
		Debug.Log("GPGManager: achievement " + achievementId + " +" + increment + " not reported (not signed in)");
	}
}

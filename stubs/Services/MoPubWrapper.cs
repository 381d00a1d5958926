// Plain stand-in for the ad mediation SDK (banners, interstitials, rewarded videos), written for
// headless runs. No ad network is reachable, so no ad is ever loaded or shown.
using System;
using UnityEngine;

/// <summary>
/// Adverts by placement. No ad ever loads: interstitials and videos are never available, playing a
/// video ends at once as not watched, and banners show nothing.
/// </summary>
public class MoPubWrapper : Singleton<MoPubWrapper>
{
	/// <summary>
	/// Ad placements.
	/// </summary>
	public enum Location
	{
		MainMenu,
		StartIntro,
		GiveUp,
		FreeMoves,
		DailyReward
	}

	/// <summary>
	/// Raised when a rewarded video ends: true if it was watched and earns its reward.
	/// </summary>
	public event Action<bool> OnVideoFinished;

	/// <summary>
	/// Tells the ad networks the app was opened.
	/// </summary>
	public void ReportAplicationOpen()
	{
		Debug.Log("MoPubWrapper: no ad network here; app open not reported");
	}

	public void InitBanner(Location location)
	{
		// No banner can be loaded, so there is nothing to keep.
	}

	public void ShowBanner(Location location)
	{
		// No banner was loaded.
	}

	public void HideBanner(Location location)
	{
		// No banner is shown.
	}

	public void DestroyBanner(Location location)
	{
		// No banner exists.
	}

	/// <summary>
	/// Asks for an interstitial for this placement; none is ever loaded.
	/// </summary>
	public void InitInterstitial(Location location)
	{
		Debug.Log("MoPubWrapper: no ad network here; no interstitial for " + location);
	}

	public bool IsInterstitialAvailable(Location location)
	{
		return false;
	}

	/// <summary>
	/// Shows the loaded interstitial; as none is ever loaded, nothing is shown.
	/// </summary>
	public void ShowInterstitial(Location location)
	{
		Debug.Log("MoPubWrapper: no interstitial loaded for " + location + "; nothing shown");
	}

	/// <summary>
	/// Asks for a rewarded video for this placement; none is ever loaded.
	/// </summary>
	public void InitVideo(Location location)
	{
		Debug.Log("MoPubWrapper: no ad network here; no video for " + location);
	}

	public bool IsVideoAvailable(Location location)
	{
		return false;
	}

	/// <summary>
	/// Plays the loaded video; as none is ever loaded, it ends at once as not watched.
	/// </summary>
	public void PlayVideo(Location location)
	{
		Debug.Log("MoPubWrapper: no video loaded for " + location + "; it counts as not watched");
		if (OnVideoFinished != null)
		{
			OnVideoFinished(false);
		}
	}
}

// Plain stand-in for the second ad network SDK, which shows an interstitial before a game, written
// for headless runs. No ad network is reachable, so no interstitial is ever loaded or clicked.
using System;
using UnityEngine;

/// <summary>
/// Pre-game interstitial. None is ever loaded, so it is never shown or clicked.
/// </summary>
public class GoogleAdsHelper : Singleton<GoogleAdsHelper>
{
	/// <summary>
	/// Raised when the player clicks the pre-game interstitial; never, as none is shown.
	/// </summary>
	public Action OnPreGameInterstitialClick;

	/// <summary>
	/// Loads the interstitial shown before a game; none can be loaded.
	/// </summary>
	public void PreparePreGameInterstitial()
	{
		Debug.Log("GoogleAdsHelper: no ad network here; no pre-game interstitial");
	}
}

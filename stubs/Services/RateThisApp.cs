// Plain stand-in for the app store's "rate this app" prompt, written for headless runs. There is no
// app store here, so the prompt can never be shown.
using UnityEngine;

/// <summary>
/// App store rating prompt. With no store to send the player to, it is never shown.
/// </summary>
public class RateThisApp
{
	/// <summary>
	/// The one prompt; it exists from the first use of the class.
	/// </summary>
	public static RateThisApp instance = new RateThisApp();

	/// <summary>
	/// Whether the prompt may be shown now; never, as there is no store.
	/// </summary>
	public bool CanShowAppRater(bool force, int level = 0)
	{
		Debug.Log("RateThisApp: asked whether the rating prompt may show; no app store here, so not");
		return false;
	}

	/// <summary>
	/// Shows the prompt with these texts; with no store nothing is shown.
	/// </summary>
	public void ShowAppRater(string title, string message, string rateButton, string laterButton, string cancelButton, bool force, int level = 0)
	{
		Debug.Log("RateThisApp: no app store here; the rating prompt \"" + title + "\" is not shown");
	}
}

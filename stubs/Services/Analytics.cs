// Plain stand-in for the game's event-tracking (analytics) SDK, written for headless runs. It is
// not the SDK's code: nothing is sent anywhere; each event becomes one line in the log.
using UnityEngine;

/// <summary>
/// Event tracking. Every event is written as one log line, "Analytics: name key=value ...", and
/// events tied to a place in the game carry GlobalVars.context.
/// </summary>
public static class Analytics
{
	/// <summary>
	/// First-time-user steps through the main menu and level 1.
	/// </summary>
	public enum FTUEvent
	{
		main_menu_displayed,
		play_button_pressed,
		level_1_node_button_pressed,
		level_1_play_button_pressed,
		level_1_completed_successfully,
		level_1_continue_button_pressed
	}

	/// <summary>
	/// Fairy dust (in-game currency) earned or spent: amount is positive when earned and negative
	/// when spent.
	/// </summary>
	public static void LogEventInAppCurrencyAction(InAppPurchase.Product product, int amount, string itemId = null, string itemType = null, string source = null, int level = -1)
	{
		Write("in_app_currency_action", "product=" + product + " amount=" + amount + " item_id=" + itemId + " item_type=" + itemType
			+ " source=" + source + " level=" + level + Context());
	}

	/// <summary>
	/// A purchase paid with real money, as the store confirmed it.
	/// </summary>
	public static void LogEventPaymentAction(InAppPurchase.Product product, string transactionId, string receipt)
	{
		Write("payment_action", "product=" + product + " transaction_id=" + transactionId + " receipt_length=" + (receipt == null ? 0 : receipt.Length) + Context());
	}

	/// <summary>
	/// An advert event: with no arguments, the adverts shown when the app opens.
	/// </summary>
	public static void LogEventAddAction(string adType = null, string placement = null, string reward = null, string action = null)
	{
		Write("ad_action", "ad_type=" + adType + " placement=" + placement + " reward=" + reward + " action=" + action + Context());
	}

	/// <summary>
	/// A move from one window to another through a button.
	/// </summary>
	public static void LogEventNavigationAction(string button, string from, string to)
	{
		Write("navigation_action", "button=" + button + " from=" + from + " to=" + to);
	}

	/// <summary>
	/// A window was shown.
	/// </summary>
	public static void LogEventPageView(string page, string section, string detail)
	{
		Write("page_view", "page=" + page + " section=" + section + " detail=" + detail);
	}

	public static void LogGameActionFTUE(FTUEvent step, int level)
	{
		Write("ftue", "step=" + step + " level=" + level);
	}

	public static void LogGameActionStart()
	{
		Write("game_start", Context().TrimStart());
	}

	public static void LogGameActionFail()
	{
		Write("game_fail", Context().TrimStart());
	}

	/// <summary>
	/// The store was opened; where is "map" or "postgame".
	/// </summary>
	public static void LogGameActionStoreLaunch(string where)
	{
		Write("store_launch", "where=" + where + Context());
	}

	public static void LogGameActionCurrencyTutorial(string step)
	{
		Write("currency_tutorial", "step=" + step);
	}

	public static void LogGameActionEarnReward(string source, string type, string amount)
	{
		Write("earn_reward", "source=" + source + " type=" + type + " amount=" + amount + Context());
	}

	/// <summary>
	/// An offer (the spin wheel, a power-up) was put in front of the player.
	/// </summary>
	public static void LogOfferExtended(string offer)
	{
		Write("offer_extended", "offer=" + offer + Context());
	}

	public static void LogWheelFTUE(UserData.WheelFTUE step)
	{
		Write("wheel_ftue", "step=" + step);
	}

	public static void LogAdWheelFTUE(UserData.WheelFTUE step)
	{
		Write("ad_wheel_ftue", "step=" + step);
	}

	public static void LogGameActionDailyLogin(string days, int count)
	{
		Write("daily_login", "days=" + days + " count=" + count);
	}

	/// <summary>
	/// A prize won on the wheel unlocked by an advert.
	/// </summary>
	public static void LogGameActionAdWheel(string type, string quantity, string description, int day)
	{
		Write("ad_wheel", "type=" + type + " quantity=" + quantity + " description=" + description + " day=" + day + Context());
	}

	/// <summary>
	/// A prize won on the daily wheel.
	/// </summary>
	public static void LogGameActionSpinWheel(string type, string quantity, string description, int day)
	{
		Write("spin_wheel", "type=" + type + " quantity=" + quantity + " description=" + description + " day=" + day + Context());
	}

	public static void LogGameActionAdWheelWatchStart(int day)
	{
		Write("ad_wheel_watch_start", "day=" + day);
	}

	public static void LogGameActionAdWheelWatchClose(int day)
	{
		Write("ad_wheel_watch_close", "day=" + day);
	}

	public static void LogUserActionSignIn(string userId)
	{
		Write("sign_in", "user_id=" + userId);
	}

	private static string Context()
	{
		return " context=" + GlobalVars.context;
	}

	private static void Write(string eventName, string fields)
	{
		Debug.Log("Analytics: " + eventName + (fields.Length > 0 ? " " + fields : string.Empty));
	}
}

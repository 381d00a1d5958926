/*
 * Keeps the store's promotion entries, rebuilds them from an XML config and decides which
 * promotion, if any, to offer. RefreshPromos clears the list and turns each promo node into a
 * PromoEntry, working out its active flag from start and end times, repeating windows and purchase
 * availability. The getters only read the list, so RefreshPromos has to run before they can return
 * anything. Each getter scans the list in order and returns the first match, with gates on the
 * store tutorial, network reachability and in-app purchase state. Once-a-day display is judged
 * from PlayerPrefs keys named by each promo's localized sale title, which hold a tick count that
 * this class reads but never writes.
 */
using System;
using System.Xml;
using UnityEngine;

public class PromoManager : Singleton<PromoManager>
{
	/// <summary>
	/// Filled by RefreshPromos in XML order; every getter returns the first match, so the order of
	/// nodes in the config decides which promo wins.
	/// </summary>
	public System.Collections.Generic.List<PromoEntry> promos = new System.Collections.Generic.List<PromoEntry>();

	/// <summary>
	/// Only reached through WAS_FLASHSALE_SHOWN; nothing in this class reads or sets it.
	/// </summary>
	private bool flashSaleWasShown;

	public bool WAS_FLASHSALE_SHOWN
	{
		get
		{
			return this.flashSaleWasShown;
		}
		set
		{
			this.flashSaleWasShown = value;
		}
	}

	/// <summary>
	/// True when some active promo whose level is reached has either never been viewed or was last
	/// viewed more than 24 hours ago. Unlike GetFirstActivePromo, it skips the network, purchase
	/// and tutorial checks.
	/// </summary>
	public bool HasActivePromos()
	{
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				if (this.promos[i].active && UserData.Instance.lastLevelUnlocked >= this.promos[i].level)
				{
					if (PlayerPrefs.HasKey(this.promos[i].sale_title))
					{
						string lastView = PlayerPrefs.GetString(this.promos[i].sale_title);
						long lastViewTicks = 0L;
						// An empty stored string leaves the ticks at 0, so the elapsed time is all
						// of DateTime.Now's ticks, far over 24 hours, and the promo counts as due.
						if (lastView != string.Empty)
						{
							lastViewTicks = long.Parse(lastView);
						}
						TimeSpan sinceLastView = new TimeSpan(DateTime.Now.Ticks - lastViewTicks);
						// Example: a view stored 30 hours ago gives TotalHours 30, which is over
						// 24.0, so the promo is due; one stored 10 hours ago is skipped and the
						// loop moves on.
						if (sinceLastView.TotalHours > 24.0)
						{
							return true;
						}
					}
					else if (!PlayerPrefs.HasKey(this.promos[i].sale_title))
					{
						return true;
					}
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Uses the same view-time rule as HasActivePromos, but passing once_a_day as false drops the
	/// 24-hour gate, so the first active promo whose level is unlocked is returned.
	/// </summary>
	public PromoEntry GetFirstActivePromo(bool once_a_day = true)
	{
		// Returns null when offline, when in-app purchases are disabled, or when GetStoreTutorial1
		// is false, before looking at any promo.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return null;
		}
		if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
		{
			return null;
		}
		if (!UserData.Instance.GetStoreTutorial1())
		{
			return null;
		}
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				if (this.promos[i].active && UserData.Instance.lastLevelUnlocked >= this.promos[i].level)
				{
					if (PlayerPrefs.HasKey(this.promos[i].sale_title))
					{
						string lastView = PlayerPrefs.GetString(this.promos[i].sale_title);
						long lastViewTicks = 0L;
						if (lastView != string.Empty)
						{
							lastViewTicks = long.Parse(lastView);
						}
						TimeSpan sinceLastView = new TimeSpan(DateTime.Now.Ticks - lastViewTicks);
						if (sinceLastView.TotalHours > 24.0 || !once_a_day)
						{
							return this.promos[i];
						}
					}
					else if (!PlayerPrefs.HasKey(this.promos[i].sale_title) || !once_a_day)
					{
						return this.promos[i];
					}
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Matches on product alone and ignores the active flag and the level. The network and purchase
	/// checks apply only when IsDolarsPriced is true, so a promo priced another way is returned
	/// even offline.
	/// </summary>
	public PromoEntry GetFlashSalePromo()
	{
		if (!UserData.Instance.GetStoreTutorial1())
		{
			return null;
		}
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				if (this.promos[i].product == InAppPurchase.Product.promoFlashSale)
				{
					if (this.promos[i].IsDolarsPriced())
					{
						if (Application.internetReachability == NetworkReachability.NotReachable)
						{
							return null;
						}
						if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
						{
							return null;
						}
					}
					return this.promos[i];
				}
			}
			return null;
		}
		return null;
	}

	public PromoEntry GetFGMPromo()
	{
		if (!UserData.Instance.GetStoreTutorial1())
		{
			return null;
		}
		// Returns null once GetFGMAvailable is true, so this promo is no longer offered after that
		// point.
		if (UserData.Instance.GetFGMAvailable())
		{
			return null;
		}
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				// The level requirement is waived whenever the levels stage is anything other than
				// Default.
				if (UserData.Instance.lastLevelUnlocked >= this.promos[i].level || UserData.Instance.GetLevelsStage() != StoreCategory.Levels_Stage.Default)
				{
					if (this.promos[i].product == InAppPurchase.Product.FGM)
					{
						if (this.promos[i].IsDolarsPriced())
						{
							if (Application.internetReachability == NetworkReachability.NotReachable)
							{
								return null;
							}
							if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
							{
								return null;
							}
						}
						return this.promos[i];
					}
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Has no tutorial, level or active check; only the first ballPackage entry counts.
	/// </summary>
	public PromoEntry GetBallPromo()
	{
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				if (this.promos[i].product == InAppPurchase.Product.ballPackage)
				{
					if (this.promos[i].IsDolarsPriced())
					{
						if (Application.internetReachability == NetworkReachability.NotReachable)
						{
							return null;
						}
						if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
						{
							return null;
						}
					}
					return this.promos[i];
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Same pattern as GetBallPromo, for the first endlessPackage entry.
	/// </summary>
	public PromoEntry GetEndlessSagaPromo()
	{
		if (this.promos.Count > 0)
		{
			for (int i = 0; i < this.promos.Count; i++)
			{
				if (this.promos[i].product == InAppPurchase.Product.endlessPackage)
				{
					if (this.promos[i].IsDolarsPriced())
					{
						if (Application.internetReachability == NetworkReachability.NotReachable)
						{
							return null;
						}
						if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
						{
							return null;
						}
					}
					return this.promos[i];
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the list from scratch, so entries held elsewhere keep their old values while the
	/// list itself is replaced.
	/// </summary>
	public void RefreshPromos()
	{
		for (int i = 0; i < this.promos.Count; i++)
		{
			this.promos[i] = null;
		}
		this.promos.Clear();
		XmlDocument xmlDocument = new XmlDocument();
		// With the resolver set to null, external entities and DTDs referenced by the file are not
		// fetched.
		xmlDocument.XmlResolver = null;
		string path = OnlineContentServerManager.Instance.storeServerManager.GetFilePath(PromoConfig.FileName);
		// An empty path means there is no downloaded copy, so the config bundled under Resources
		// is used instead.
		if (path == string.Empty)
		{
			path = PromoConfig.FileLocation;
			TextAsset textAsset = Resources.Load(path) as TextAsset;
			if (textAsset == null)
			{
				// Returns with the list already cleared, so every getter then returns null.
				Debug.Log("Cannot load texts for store from file " + path);
				return;
			}
			xmlDocument.LoadXml(textAsset.text);
		}
		else
		{
			xmlDocument.Load(path);
		}
		// Only promo elements under a promos element under the store element are read; other nodes
		// are ignored.
		foreach (XmlNode storeNode in xmlDocument)
		{
			if (storeNode.Name == "store")
			{
				foreach (XmlNode sectionNode in storeNode.ChildNodes)
				{
					if (sectionNode.Name == "promos")
					{
						foreach (XmlNode promoNode in sectionNode.ChildNodes)
						{
							if (promoNode.Name == "promo")
							{
								PromoEntry promoEntry = new PromoEntry();
								// The localized title is also the PlayerPrefs key used for
								// once-a-day checks, so changing the language changes which view
								// record is found.
								promoEntry.sale_title = Locale.GetString(promoNode.Attributes.GetNamedItem("sale_title").Value);
								promoEntry.sale = Locale.GetWrappedString("SALE", 12);
								if (promoNode.Attributes.GetNamedItem("limited") != null)
								{
									promoEntry.sale_limited = Locale.GetWrappedString(promoNode.Attributes.GetNamedItem("limited").Value, 24);
								}
								else
								{
									promoEntry.sale_limited = Locale.GetWrappedString("LIMITED_TIME", 24);
								}
								promoEntry.sale_up_to = Locale.GetWrappedString("UP_TO", 12);
								// percentage, level, tab, active and sale_title are read with no
								// null check, so each promo node must carry them.
								promoEntry.percentage = int.Parse(promoNode.Attributes.GetNamedItem("percentage").Value);
								string wrappedString = Locale.GetWrappedString("SALE_PERCENTAGE", 24);
								// Example: a percentage of 40 replaces "%1" in the localized text
								// with "40%".
								wrappedString = wrappedString.Replace("%1", promoEntry.percentage + "%");
								promoEntry.sale_percentage = wrappedString;
								promoEntry.level = int.Parse(promoNode.Attributes.GetNamedItem("level").Value);
								promoEntry.sale_button = Locale.GetString("SALE_GOTO");
								promoEntry.tab = this.GetTab(promoNode.Attributes.GetNamedItem("tab").Value);
								if (promoNode.Attributes.GetNamedItem("active").Value == "true")
								{
									promoEntry.active = true;
								}
								else
								{
									promoEntry.active = false;
								}
								if (promoNode.Attributes.GetNamedItem("not_dust") != null)
								{
									if (promoNode.Attributes.GetNamedItem("not_dust").Value == "true")
									{
										promoEntry.not_dust = true;
									}
									else
									{
										promoEntry.not_dust = false;
									}
								}
								if (promoNode.Attributes.GetNamedItem("start_time") != null)
								{
									DateTime dateTime = DateTime.Parse(promoNode.Attributes.GetNamedItem("start_time").Value);
									promoEntry.start_time = dateTime.Ticks;
									DateTime now = DateTime.Now;
									// A start time still in the future turns the promo off; a
									// later step can turn it back on.
									if (now.Ticks < promoEntry.start_time)
									{
										promoEntry.active = false;
									}
								}
								if (promoNode.Attributes.GetNamedItem("end_time") != null)
								{
									DateTime dateTime2 = DateTime.Parse(promoNode.Attributes.GetNamedItem("end_time").Value);
									promoEntry.end_time = dateTime2.Ticks;
								}
								XmlNode startAttr = promoNode.Attributes.GetNamedItem("start_time");
								XmlNode repeatAttr = promoNode.Attributes.GetNamedItem("repeat_in_hours");
								XmlNode durationAttr = promoNode.Attributes.GetNamedItem("end_after_hours");
								// A repeating window is used only when start_time, repeat_in_hours
								// and end_after_hours are all present, the duration is shorter
								// than the repeat, and the first start has passed.
								if (startAttr != null && repeatAttr != null && durationAttr != null)
								{
									int repeatHours = int.Parse(repeatAttr.Value);
									int durationHours = int.Parse(durationAttr.Value);
									if (durationHours < repeatHours)
									{
										DateTime firstStart = DateTime.Parse(startAttr.Value);
										TimeSpan timeSpan = DateTime.Now - firstStart;
										if (timeSpan.Ticks >= 0L)
										{
											// Counts whole hours since the first start, with
											// minutes dropped. Example: repeat 48, duration 12,
											// and 100 hours elapsed give cycle 2, so the window
											// runs from hour 96 to hour 108.
											int cycle = (timeSpan.Days * 24 + timeSpan.Hours) / repeatHours;
											int cycleStartHours = cycle * repeatHours;
											DateTime windowStart = firstStart.AddHours((double)cycleStartHours);
											DateTime windowEnd = windowStart.AddHours((double)durationHours);
											promoEntry.start_time = windowStart.Ticks;
											promoEntry.end_time = windowEnd.Ticks;
											DateTime now2 = DateTime.Now;
											if (now2.Ticks < promoEntry.start_time)
											{
												promoEntry.active = false;
											}
											// Passes the current cycle index on to
											// PurchaseConsumer.
											PurchaseConsumer.Instance.AdjustFlashSaleTemplate(cycle);
										}
									}
								}
								// Compares the raw attribute rather than the localized title. For
								// FLASH_SALE, the active flag is then set only by whether now lies
								// strictly inside start_time and end_time, overriding the active
								// attribute.
								if (promoNode.Attributes.GetNamedItem("sale_title").Value.Equals("FLASH_SALE"))
								{
									DateTime now3 = DateTime.Now;
									long ticks = now3.Ticks;
									if (promoEntry.start_time < ticks && ticks < promoEntry.end_time)
									{
										promoEntry.active = true;
									}
									else
									{
										promoEntry.active = false;
									}
								}
								// The product is looked up only for entries still active at this
								// point. Availability from PurchaseConsumer then replaces the
								// flag, and owning FGM, the ball or the endless map clears it
								// again.
								if (promoNode.Attributes.GetNamedItem("product") != null && promoEntry.active)
								{
									promoEntry.product = InAppPurchase.Instance.GetProductForName(promoNode.Attributes.GetNamedItem("product").Value);
									promoEntry.active = PurchaseConsumer.Instance.IsAvailable(promoNode.Attributes.GetNamedItem("product").Value);
									if (promoEntry.product == InAppPurchase.Product.FGM && UserData.Instance.GetFGMAvailable())
									{
										promoEntry.active = false;
									}
									if (promoEntry.product == InAppPurchase.Product.ballPackage && UserData.Instance.BallWasUnlocked())
									{
										promoEntry.active = false;
									}
									if (promoEntry.product == InAppPurchase.Product.endlessPackage && UserData.Instance.EndlessSagaMapWasUnlocked())
									{
										promoEntry.active = false;
									}
								}
								this.promos.Add(promoEntry);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps tab names from the config to store tab indices. "time" returns 7 directly, and any
	/// unknown name falls back to the lives tab.
	/// </summary>
	public int GetTab(string tab_name)
	{
		switch (tab_name)
		{
		case "lives":
			return StoreMenu.TAB_LIVES;
		case "mice":
			return StoreMenu.TAB_MICE;
		case "wands":
			return StoreMenu.TAB_WISH_MAGIC;
		case "butterflies":
			return StoreMenu.TAB_BUTTERLY;
		case "moves":
			return StoreMenu.TAB_MOVES;
		case "time":
			return 7;
		case "bundles":
			return StoreMenu.TAB_BUNDLES;
		case "dust":
			return StoreMenu.TAB_DUST;
		}
		return StoreMenu.TAB_LIVES;
	}
}

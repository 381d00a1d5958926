/*
 * Turns store products into in-game rewards and keeps per-product store settings. A table indexed
 * by the product enum value lists what each product grants. LoadProducts overwrites those defaults
 * from a store XML file, using the path from the store server manager or else the bundled
 * resource, and then restores the two-in-one and one-time flags from PlayerPrefs, keyed by each
 * product's name. AddProductsToGame looks up the entry, grants each item through AddGameItem,
 * clears and persists the flags, refreshes the on-board powerup counts and raises OnProductsAdded.
 * The other public methods answer store queries about prices, names, doubling and availability
 * from the same table, so LoadProducts should run before them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class PurchaseConsumer
{
	/// <summary>
	/// Kinds of reward a product can grant; AddGameItem decides what each one changes, and
	/// GetGameItem maps XML item names onto these values.
	/// </summary>
	public enum GameItem
	{
		Dust,
		Live,
		Move,
		Time,
		Butterfly,
		Gus,
		Jacquelyn,
		Matilda,
		Teddy,
		Wand,
		FGM,
		Ball,
		EndlessMap
	}

	/// <summary>
	/// One reward line of a product: which item and how many units, doubled at grant time when the
	/// owning product is two-in-one.
	/// </summary>
	public class ItemCount
	{
		public GameItem item;
		public int count;
	}

	/// <summary>
	/// Store record for one product; LoadProducts fills the flags, price and name, and the
	/// PlayerPrefs loaders then adjust twoInOne and available.
	/// </summary>
	public class Product2GameItems
	{
		public InAppPurchase.Product eProduct;
		public ItemCount[] itemsCount;
		/// <summary>
		/// When true, every count is doubled on the next grant, after which the flag is cleared and
		/// saved as -1 so it stays off after a restart.
		/// </summary>
		public bool twoInOne;
		/// <summary>
		/// After a grant, SaveOneTimes writes 1 under name + "one_time" and clears available;
		/// LoadOneTimes reads that key back.
		/// </summary>
		public bool oneTime;
		/// <summary>
		/// Set only from a hide_in_store attribute equal to "yes"; when the attribute is absent,
		/// the previous value is kept.
		/// </summary>
		public bool hideInStore;
		public bool available = true;
		/// <summary>
		/// -1 means the product has no dust price; IsDustPriced counts only values above zero as
		/// priced in fairy dust.
		/// </summary>
		public int dust_price = -1;
		/// <summary>
		/// Also the PlayerPrefs key for the two-in-one and one-time flags, so it has to come from
		/// LoadProducts before those flags are loaded or saved.
		/// </summary>
		public string name = "invalid";
	}

	/// <summary>
	/// Lookups use (int)product as the index, so entries must stay in the same order as
	/// InAppPurchase.Product; AddProductsToGame and GetProductAmount check eProduct to catch a
	/// mismatch. Counts here are defaults that LoadProducts replaces for every product listed in
	/// the XML.
	/// </summary>
	public Product2GameItems[] product2GameItems =
	{
		// IAP
		new Product2GameItems{eProduct=InAppPurchase.Product.livesSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 5
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.livesMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 16
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.livesLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 27
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.livesXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 55
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.livesXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 55
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.movesSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Move,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.movesMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Move,
				count = 3
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.movesLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Move,
				count = 6
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.movesXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Move,
				count = 12
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.movesXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Move,
				count = 12
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.timeSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Time,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.timeMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Time,
				count = 4
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.timeLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Time,
				count = 7
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.timeXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Time,
				count = 28
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.butterflySmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.butterflyMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 4
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.butterflyLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 8
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.butterflyXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 16
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.butterflyXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 16
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.miceSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Gus,
				count = 2
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.miceMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Gus,
				count = 7
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.miceLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Gus,
				count = 12
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.miceXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Gus,
				count = 24
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.miceXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Gus,
				count = 24
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.dustSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Dust,
				count = 60
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.dustMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Dust,
				count = 310
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.dustLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Dust,
				count = 625
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.dustXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Dust,
				count = 1320
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.dustXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Dust,
				count = 1320
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.bundleStarter, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				// Bundles list several entries; AddProductsToGame grants them in this order and
				// stops at the first one that fails.
				item = GameItem.Live,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 2
			},
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 3
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.bundlePro, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 13
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 15
			},
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 12
			}
		}},

		new Product2GameItems{eProduct=InAppPurchase.Product.wandSmall, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Wand,
				count = 2
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.wandMedium, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Wand,
				count = 7
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.wandLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Wand,
				count = 12
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.wandXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Wand,
				count = 24
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.wandXXLarge, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Wand,
				count = 24
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promo, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.FGM, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				// Besides this entry, AddGameItem marks the FGM product unavailable and adds 60
				// dust when FGM isn't dust-priced.
				item = GameItem.FGM,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Gus,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promoDummy1, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 10
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 3
			},
			new ItemCount
			{
				item = GameItem.Gus,
				count = 3
			},
			new ItemCount
			{
				item = GameItem.Dust,
				count = 60
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promoDummy2, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 5
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Dust,
				count = 60
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promoDummy3, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 2
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Dust,
				count = 30
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promoFlashSale, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				// This entry is the 42nd in the table (index 41), the slot AdjustFlashSaleTemplate
				// overwrites with a sale template, so these counts apply only until that call.
				item = GameItem.Live,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Gus,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Dust,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.ballPackage, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Ball,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.endlessPackage, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.EndlessMap,
				count = 1
			}
		}},
		new Product2GameItems{eProduct=InAppPurchase.Product.promo2, itemsCount = new ItemCount[]
		{
			new ItemCount
			{
				item = GameItem.Live,
				count = 10
			},
			new ItemCount
			{
				item = GameItem.Move,
				count = 2
			},
			new ItemCount
			{
				item = GameItem.Butterfly,
				count = 1
			},
			new ItemCount
			{
				item = GameItem.Wand,
				count = 2
			}
		}}
	};
	private static PurchaseConsumer instance;
	private static Dictionary<string, int> cck;
	/// <summary>
	/// Item lists from the XML sale_templates section, in document order; LoadProducts replaces the
	/// list whenever it meets that section.
	/// </summary>
	protected List<ItemCount[]> sale_templates;
	/// <summary>
	/// Raised after a fully successful grant, but not while GlobalVars.restore is set.
	/// </summary>
	public Action<InAppPurchase.Product> OnProductsAdded;

	public static PurchaseConsumer Instance
	{
		get
		{
			// Created on first access; every caller then shares this one object and its product
			// table.
			if (instance == null)
			{
				instance = new PurchaseConsumer();
			}
			return instance;
		}
	}

	/// <summary>
	/// Grants a purchased product's items and returns true only if every item was granted. After
	/// granting, it persists the two-in-one and one-time flags, refreshes the powerup menu on the
	/// board and, for the promoDummy products, reschedules the dynamic sale.
	/// </summary>
	public bool AddProductsToGame(InAppPurchase.Product product)
	{
		bool result = false;
		int product_index = (int)product;
		Debug.Log("product_index = " + product_index);
		// If the enum value and the table order disagree, nothing is granted and false is
		// returned.
		if (product2GameItems[product_index].eProduct != product)
		{
			Debug.LogError("The product2GameItems structure is misaligned!");
		}
		else
		{
			result = true;
			for (int i = 0; i < product2GameItems[product_index].itemsCount.Length; i++)
			{
				int count = product2GameItems[product_index].itemsCount[i].count;
				// Example: livesSmall with twoInOne set grants 5 * 2 = 10 lives.
				if (product2GameItems[product_index].twoInOne)
				{
					count *= 2;
				}
				// The loop stops at the first failure; items granted before it stay granted, and
				// the flag saving and UI refresh below still run while result stays false.
				if (!AddGameItem(product2GameItems[product_index].itemsCount[i].item, product, count))
				{
					result = false;
					break;
				}
			}
			// Doubling applies to one grant only; clearing it here and saving every entry makes
			// the next purchase give normal counts.
			if (product2GameItems[product_index].twoInOne)
			{
				product2GameItems[product_index].twoInOne = false;
			}
			SaveTwoInOnes();
			// For a one-time product this stores its purchase and hides it from further sale.
			SaveOneTimes(product_index);
			GameObject gameObject = GameObject.Find("Board");
			if (gameObject != null)
			{
				ConnectGame component = gameObject.GetComponent<ConnectGame>();
				if (component != null)
				{
					// Only the menu matching the current screen orientation has its counts
					// refreshed.
					if (Screen.width > Screen.height)
					{
						component.boardVisuals.powerupMenuLandscape.UpdatePowerupCount();
					}
					else
					{
						component.boardVisuals.powerupMenuPortrait.UpdatePowerupCount();
					}
				}
			}
			if (product == InAppPurchase.Product.promoDummy1 || product == InAppPurchase.Product.promoDummy2 || product == InAppPurchase.Product.promoDummy3)
			{
				// Example: with lastLevelUnlocked at 40, the sale is turned off and its next level
				// is set to 39 + 25 = 64.
				int lastLevelUnlocked = UserData.Instance.lastLevelUnlocked - 1;
				UserData.Instance.SetDynamicSaleActivated(false);
				UserData.Instance.SetDynamicSaleNextLevel(lastLevelUnlocked + 25);
			}
		}
		if (result && OnProductsAdded != null && !GlobalVars.restore)
		{
			OnProductsAdded(product);
		}
		return result;
	}

	/// <summary>
	/// Each pass overwrites result, so the value is the count of the product's last entry, doubled
	/// when two-in-one; with the default table, livesSmall gives 5 and bundleStarter gives 3. A
	/// misaligned table gives 0.
	/// </summary>
	public int GetProductAmount(InAppPurchase.Product product)
	{
		int product_index = (int)product;
		int result = 0;
		if (product2GameItems[product_index].eProduct != product)
		{
			Debug.LogError("The product2GameItems structure is misaligned!");
		}
		else
		{
			for (int i = 0; i < product2GameItems[product_index].itemsCount.Length; i++)
			{
				result = product2GameItems[product_index].itemsCount[i].count;
				if (product2GameItems[product_index].twoInOne)
				{
					result *= 2;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Applies one reward to the player's data or powerup stock and returns false only for a value
	/// with no case. FGM, Ball and EndlessMap also mark the product entry unavailable.
	/// </summary>
	private bool AddGameItem(GameItem item, InAppPurchase.Product product, int count)
	{
		bool result = true;
		switch (item)
		{
		case GameItem.Dust:
			UserData.Instance.AddFairyDust(count);
			// Dust is the only item that also logs an analytics currency event with the product
			// and amount.
			Analytics.LogEventInAppCurrencyAction(product, count);
			break;
		case GameItem.Live:
			UserData.Instance.AddLives(count, true, true);
			break;
		case GameItem.Gus:
			PowerupManager.Instance.AddPowerup(Powerup.Types.Gus, count);
			break;
		case GameItem.Wand:
			PowerupManager.Instance.AddPowerup(Powerup.Types.WishMagicTile, count);
			break;
		case GameItem.Butterfly:
			PowerupManager.Instance.AddPowerup(Powerup.Types.ButterflyTile, count);
			break;
		case GameItem.Move:
			PowerupManager.Instance.AddPowerup(Powerup.Types.AddMoves, count);
			break;
		case GameItem.Time:
			PowerupManager.Instance.AddPowerup(Powerup.Types.AddTime, count);
			break;
		case GameItem.Jacquelyn:
			PowerupManager.Instance.AddPowerup(Powerup.Types.Jacqueline, count);
			break;
		case GameItem.Matilda:
			PowerupManager.Instance.AddPowerup(Powerup.Types.Matilda, count);
			break;
		case GameItem.Teddy:
			PowerupManager.Instance.AddPowerup(Powerup.Types.Teddy, count);
			break;
		case GameItem.FGM:
			// When FGM is bought for money rather than dust, the pack also includes 60 fairy dust.
			if (!IsDustPriced(InAppPurchase.Product.FGM))
			{
				UserData.Instance.AddFairyDust(60);
			}
			UserData.Instance.SetFGMAvailable(true);
			product2GameItems[(int)product].available = false;
			break;
		case GameItem.Ball:
			if (!IsDustPriced(InAppPurchase.Product.ballPackage))
			{
				UserData.Instance.AddFairyDust(60);
			}
			// The ball unlock is written while the level stage is temporarily Ball, and the
			// player's previous stage is put back afterwards.
			UserData.LevelStage levelsStage = UserData.Instance.GetLevelsStage();
			UserData.Instance.SetLevelsStage(UserData.LevelStage.Ball);
			UserData.Instance.SetBallUnlocked(true);
			UserData.Instance.SetLevelsStage(levelsStage);
			product2GameItems[(int)product].available = false;
			break;
		case GameItem.EndlessMap:
			// Same pattern as Ball: the endless map is unlocked under the EndlessSaga stage, then
			// the earlier stage is restored.
			UserData.LevelStage levelsStage2 = UserData.Instance.GetLevelsStage();
			UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
			UserData.Instance.SetEndlessSagaMapUnlocked(true);
			UserData.Instance.SetLevelsStage(levelsStage2);
			product2GameItems[(int)product].available = false;
			break;
		default:
			// Every named GameItem has a case, so this is reached only by an integer cast outside
			// the enum's range.
			Debug.LogError("Cannot consume item of type" + item);
			result = false;
			break;
		}
		return result;
	}

	/// <summary>
	/// Maps an XML item name to a GameItem. Some spellings differ from the enum ("Mouse" gives Gus,
	/// "Moves" gives Move), and Jacquelyn, Matilda and Teddy have no name here.
	/// </summary>
	public GameItem GetGameItem(string item_name)
	{
		switch (item_name)
		{
		case "Dust":
			return GameItem.Dust;
		case "Live":
			return GameItem.Live;
		case "Mouse":
			return GameItem.Gus;
		case "Wand":
			return GameItem.Wand;
		case "Butterfly":
			return GameItem.Butterfly;
		case "Moves":
			return GameItem.Move;
		case "Time":
			return GameItem.Time;
		case "FGM":
			return GameItem.FGM;
		case "Ball":
			return GameItem.Ball;
		case "EndlessMap":
			return GameItem.EndlessMap;
		default:
			// Any unrecognised name, including a misspelling in the XML, falls back to Live, so it
			// grants lives instead of raising an error.
			return GameItem.Live;
		}
	}

	/// <summary>
	/// Loads the store XML, then the saved flags. The order matters: LoadTwoInOnes and LoadOneTimes
	/// read PlayerPrefs keys built from names, and they combine the saved values with the twoInOne
	/// and oneTime values this parse just set.
	/// </summary>
	public void LoadProducts()
	{
		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the document are not fetched.
		xmlDocument.XmlResolver = null;
		string filePath = OnlineContentServerManager.Instance.storeServerManager.GetFilePath(PromoConfig.FileName);
		// An empty path falls back to the bundled resource; if that is missing too, the method
		// returns before parsing and before loading either flag set.
		if (filePath == string.Empty)
		{
			filePath = PromoConfig.FileLocation;
			TextAsset textAsset = (UnityEngine.Object)Resources.Load(filePath) as TextAsset;
			if (textAsset == null)
			{
				Debug.Log("Cannot load texts for store from file " + filePath);
				return;
			}
			xmlDocument.LoadXml(textAsset.text);
		}
		else
		{
			xmlDocument.Load(filePath);
		}
		LoadProducts(xmlDocument);
		LoadTwoInOnes();
		LoadOneTimes();
	}

	/// <summary>
	/// Replaces the flash-sale entry's items with a template chosen by wrapping the segment index,
	/// e.g. segment 5 with 3 templates picks template 2.
	/// </summary>
	public void AdjustFlashSaleTemplate(int segmentIndex)
	{
		Product2GameItems product2GameItems = this.product2GameItems[41];
		product2GameItems.itemsCount = sale_templates[segmentIndex % sale_templates.Count];
	}

	/// <summary>
	/// Walks store, then tab, then product elements, and rewrites the matching table entries, plus
	/// the sale_templates section. Products are found by their name attribute, so a product missing
	/// from the XML keeps its defaults.
	/// </summary>
	private void LoadProducts(XmlDocument doc)
	{
		try
		{
			XmlNodeList childNodes = doc.ChildNodes;
			foreach (XmlNode item in childNodes)
			{
				// Only a root element named "store" is read; other top-level nodes, such as the
				// XML declaration, are skipped.
				if (!(item.Name == "store"))
				{
					continue;
				}
				foreach (XmlNode childNode in item.ChildNodes)
				{
					if (childNode.Name == "tab")
					{
						foreach (XmlNode childNode2 in childNode.ChildNodes)
						{
							if (childNode2.Name != "product")
							{
								continue;
							}
							InAppPurchase.Product productForName = InAppPurchase.Instance.GetProductForName(childNode2.Attributes.GetNamedItem("name").Value);
							// A first pass counts the item children so the array can be sized
							// exactly before the second pass fills it.
							int num = 0;
							foreach (XmlNode childNode3 in childNode2.ChildNodes)
							{
								if (childNode3.Name == "item")
								{
									num++;
								}
							}
							// The entry is chosen by the enum value returned for the name
							// attribute, relying on the same order as the table.
							Product2GameItems product2GameItems = this.product2GameItems[(int)productForName];
							// dust_price is optional; without it, the entry keeps its current
							// price (-1 by default).
							if (childNode2.Attributes.GetNamedItem("dust_price") != null)
							{
								product2GameItems.dust_price = int.Parse(childNode2.Attributes.GetNamedItem("dust_price").Value);
							}
							// two_in_one is required: GetNamedItem returns null for a missing
							// attribute, and reading Value then throws NullReferenceException,
							// which the catch below doesn't handle.
							product2GameItems.twoInOne = (childNode2.Attributes.GetNamedItem("two_in_one").Value == "true");
							product2GameItems.name = childNode2.Attributes.GetNamedItem("name").Value;
							// Unlike hide_in_store, a missing one_time attribute resets the flag
							// to false.
							if (childNode2.Attributes.GetNamedItem("one_time") != null)
							{
								product2GameItems.oneTime = (childNode2.Attributes.GetNamedItem("one_time").Value == "true");
							}
							else
							{
								product2GameItems.oneTime = false;
							}
							if (childNode2.Attributes.GetNamedItem("hide_in_store") != null)
							{
								product2GameItems.hideInStore = (childNode2.Attributes.GetNamedItem("hide_in_store").Value == "yes");
							}
							if (product2GameItems.itemsCount != null)
							{
								product2GameItems.itemsCount = null;
							}
							// The XML list fully replaces the default rewards; a product with no
							// item children ends up with an empty array and grants nothing.
							product2GameItems.itemsCount = new ItemCount[num];
							num = 0;
							foreach (XmlNode childNode4 in childNode2.ChildNodes)
							{
								if (childNode4.Name == "item")
								{
									product2GameItems.itemsCount[num] = new ItemCount();
									product2GameItems.itemsCount[num].item = GetGameItem(childNode4.Attributes.GetNamedItem("name").Value);
									product2GameItems.itemsCount[num].count = int.Parse(childNode4.Attributes.GetNamedItem("count").Value);
									num++;
								}
							}
						}
					}
					// Reached for tab nodes too, but only a node named sale_templates continues
					// past this check.
					if (childNode.Name != "sale_templates")
					{
						continue;
					}
					sale_templates = new List<ItemCount[]>();
					for (int i = 0; i < childNode.ChildNodes.Count; i++)
					{
						XmlNode xmlNode = childNode.ChildNodes[i];
						// Each child of sale_templates is one template, and each of its children
						// is an item with name and count attributes, read by position.
						ItemCount[] array = new ItemCount[xmlNode.ChildNodes.Count];
						for (int j = 0; j < xmlNode.ChildNodes.Count; j++)
						{
							XmlNode xmlNode2 = xmlNode.ChildNodes[j];
							array[j] = new ItemCount();
							array[j].item = GetGameItem(xmlNode2.Attributes.GetNamedItem("name").Value);
							array[j].count = int.Parse(xmlNode2.Attributes.GetNamedItem("count").Value);
						}
						sale_templates.Add(array);
					}
				}
			}
		}
		catch (IndexOutOfRangeException ex)
		{
			Debug.Log(ex.Message);
		}
	}

	/// <summary>
	/// True when the product costs fairy dust, meaning its dust_price is above zero. For FGM, an
	/// active dollar-priced promo overrides the table and returns false.
	/// </summary>
	public bool IsDustPriced(InAppPurchase.Product product)
	{
		if (product == InAppPurchase.Product.FGM)
		{
			PromoEntry fGMPromo = Singleton<PromoManager>.Instance.GetFGMPromo();
			if (fGMPromo != null && fGMPromo.active && fGMPromo.IsDolarsPriced())
			{
				return false;
			}
		}
		Product2GameItems product2GameItems = this.product2GameItems[(int)product];
		return product2GameItems.dust_price > 0;
	}

	/// <summary>
	/// Returns -1 when FGM has an active dollar-priced promo; otherwise returns the table price,
	/// which is -1 when none was loaded.
	/// </summary>
	public int GetDustPrice(InAppPurchase.Product product)
	{
		if (product == InAppPurchase.Product.FGM)
		{
			PromoEntry fGMPromo = Singleton<PromoManager>.Instance.GetFGMPromo();
			if (fGMPromo != null && fGMPromo.active && fGMPromo.IsDolarsPriced())
			{
				return -1;
			}
		}
		Product2GameItems product2GameItems = this.product2GameItems[(int)product];
		return product2GameItems.dust_price;
	}

	/// <summary>
	/// Three product names get localized display strings; every other product shows its raw XML
	/// name, or "invalid" if none was loaded.
	/// </summary>
	public string GetName(InAppPurchase.Product product)
	{
		Product2GameItems product2GameItems = this.product2GameItems[(int)product];
		if (product2GameItems.name == "FGM")
		{
			return Locale.GetString("FGM_PACK", false);
		}
		if (product2GameItems.name == "bundleStarter")
		{
			return Locale.GetString("STORE_DESCRIPTION_BUNDLE_STARTER", false);
		}
		if (product2GameItems.name == "bundlePro")
		{
			return Locale.GetString("STORE_DESCRIPTION_BUNDLE_VARIETY", false);
		}
		return product2GameItems.name;
	}

	public bool IsTwoInOne(InAppPurchase.Product product)
	{
		Product2GameItems product2GameItems = this.product2GameItems[(int)product];
		return product2GameItems.twoInOne;
	}

	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so a product keeps the doubling set by the
	/// XML unless -1 was saved earlier. Example: XML true and saved -1 gives false; XML true with
	/// no saved key stays true.
	/// </summary>
	public void LoadTwoInOnes()
	{
		for (int i = 0; i < product2GameItems.Length; i++)
		{
			int @int = PlayerPrefs.GetInt(product2GameItems[i].name);
			product2GameItems[i].twoInOne = (product2GameItems[i].twoInOne && @int >= 0);
		}
	}

	/// <summary>
	/// Writes a value for every entry, 0 for still doubled and -1 for not doubled, so a consumed
	/// doubling stays off on the next load.
	/// </summary>
	public void SaveTwoInOnes()
	{
		for (int i = 0; i < product2GameItems.Length; i++)
		{
			if (product2GameItems[i].twoInOne)
			{
				PlayerPrefs.SetInt(product2GameItems[i].name, 0);
			}
			else
			{
				PlayerPrefs.SetInt(product2GameItems[i].name, -1);
			}
		}
	}

	/// <summary>
	/// A one-time product with a saved value above zero becomes unavailable. Every other entry is
	/// set available, which also resets the available = false that AddGameItem sets on products not
	/// marked one-time.
	/// </summary>
	public void LoadOneTimes()
	{
		for (int i = 0; i < product2GameItems.Length; i++)
		{
			int @int = PlayerPrefs.GetInt(product2GameItems[i].name + "one_time");
			if (product2GameItems[i].oneTime && @int > 0)
			{
				product2GameItems[i].available = false;
			}
			else
			{
				product2GameItems[i].available = true;
			}
		}
	}

	/// <summary>
	/// Has no effect for products not marked one-time; p is the table index, the same as
	/// (int)product.
	/// </summary>
	public void SaveOneTimes(int p)
	{
		if (product2GameItems[p].oneTime)
		{
			PlayerPrefs.SetInt(product2GameItems[p].name + "one_time", 1);
			product2GameItems[p].available = false;
		}
	}

	/// <summary>
	/// Matches by the loaded name, not the enum, and returns false when no entry has that name.
	/// </summary>
	public bool IsAvailable(string name)
	{
		for (int i = 0; i < product2GameItems.Length; i++)
		{
			if (product2GameItems[i].name == name)
			{
				return product2GameItems[i].available;
			}
		}
		return false;
	}
}

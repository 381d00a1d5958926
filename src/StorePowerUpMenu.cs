/*
 * Shows a pop-up store that offers the purchasable packs which restock one power-up. Awake loads
 * the per-tab product lists and the per-product popular, best-value and sale labels from the promo
 * XML. SetPowerup maps the power-up to a tab and fills the store buttons and icons in order with
 * that tab's available products. Each product is priced either in fairy dust or in the platform
 * store's currency. Update watches the player's dust and power-up count: once enough dust is held
 * it grants a pending product, and once the power-up is owned the window closes.
 */
using System;
using System.Xml;
using UnityEngine;

public class StorePowerUpMenu : UIInteractiveWindow
{
	public TextMesh titleText;
	
	/// <summary>
	/// Jagged array of product lists, whose first index is a tab constant as returned by GetTab;
	/// InitProducts fills it and SetPowerup reads it.
	/// </summary>
	private InAppPurchase.Product[][] products = null;
	/// <summary>
	/// popular, best_value and sale are indexed by the product's enum value and hold the flags and
	/// localized labels read from the promo XML; an empty string in best_value or sale means no
	/// label is shown.
	/// </summary>
	private bool[] popular= null;
	private string[] best_value= null;
	private string[] sale= null;

	/// <summary>
	/// GetProductIcon picks from this array by fixed index, up to index 6, so it needs at least
	/// seven sprites.
	/// </summary>
	public Sprite[] productIcons;

	/// <summary>
	/// Buttons and icons are paired by index, so SetPowerup fills store_icons[n] together with
	/// store_buttons[n].
	/// </summary>
	public StoreButton[] store_buttons;
	public StoreIcon[] store_icons;

	public TextMesh description_text;

	/// <summary>
	/// Count means no power-up has been chosen yet, and Update skips its dust and auto-close checks
	/// until SetPowerup sets a real type.
	/// </summary>
	public Powerup.Types powerupId = Powerup.Types.Count;

	/// <summary>
	/// When positive, this is the dust total the player is waiting to reach; Update then spends it
	/// on must_have_product, and Close resets it to 0.
	/// </summary>
	public int must_have_dust = 0;
	public InAppPurchase.Product must_have_product = InAppPurchase.Product.invalid;

	/// <summary>
	/// While true, Update returns at once, skipping both the base window update and this class's
	/// checks.
	/// </summary>
	public bool tutorial = false;

	public Sprite back_icon;

	public GameObject dustCounter;
	public GameObject dustEffect1;
	public GameObject dustEffect2;
	public GameObject dustEffect3;

	/// <summary>
	/// Products are loaded here so that SetPowerup can be called right after creation. The dim mask
	/// starts fully transparent and fades to 0.75 alpha over 0.2 seconds.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		InitProducts();
		dimMask.SetActive(true);
		dimMask.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		LeanTween.alpha(dimMask.gameObject, 0.75f, 0.2f);
	}

	/// <summary>
	/// Maps each product family to a slot of productIcons: dust 0, bundles 1, lives 2, mice 3,
	/// wands 4, butterflies 5, moves 6; any other product falls back to slot 2.
	/// </summary>
	public Sprite GetProductIcon(InAppPurchase.Product product)
	{
		switch(product)
		{
		case InAppPurchase.Product.livesSmall:
		case InAppPurchase.Product.livesMedium:
		case InAppPurchase.Product.livesLarge:
		case InAppPurchase.Product.livesXLarge:
		case InAppPurchase.Product.livesXXLarge:
			return productIcons[2];
			
		case InAppPurchase.Product.movesSmall:
		case InAppPurchase.Product.movesMedium:
		case InAppPurchase.Product.movesLarge:
		case InAppPurchase.Product.movesXLarge:
		case InAppPurchase.Product.movesXXLarge:
			return productIcons[6];
			
			
		case InAppPurchase.Product.butterflySmall:
		case InAppPurchase.Product.butterflyMedium:
		case InAppPurchase.Product.butterflyLarge:
		case InAppPurchase.Product.butterflyXLarge:
		case InAppPurchase.Product.butterflyXXLarge:
			return productIcons[5];
			
		case InAppPurchase.Product.miceSmall:
		case InAppPurchase.Product.miceMedium:
		case InAppPurchase.Product.miceLarge:
		case InAppPurchase.Product.miceXLarge:
		case InAppPurchase.Product.miceXXLarge:
			return productIcons[3];

		case InAppPurchase.Product.bundleStarter:
		case InAppPurchase.Product.bundlePro:
			return productIcons[1];

		case InAppPurchase.Product.wandSmall:
		case InAppPurchase.Product.wandMedium:
		case InAppPurchase.Product.wandLarge:
		case InAppPurchase.Product.wandXLarge:
		case InAppPurchase.Product.wandXXLarge:
			return productIcons[4];
			
		case InAppPurchase.Product.dustSmall:
		case InAppPurchase.Product.dustMedium:
		case InAppPurchase.Product.dustLarge:
		case InAppPurchase.Product.dustXLarge:
		case InAppPurchase.Product.dustXXLarge:
			return productIcons[0];
			
		default:
			return productIcons[2];
		}
	}

	/// <summary>
	/// Only butterfly and wand packs get the back sprite; every other product returns null, and
	/// that null is passed straight to SetBackSprite.
	/// </summary>
	public Sprite GetBackProductIcon(InAppPurchase.Product product)
	{

		switch(product)
		{
		case InAppPurchase.Product.butterflySmall:
		case InAppPurchase.Product.butterflyMedium:
		case InAppPurchase.Product.butterflyLarge:
		case InAppPurchase.Product.butterflyXLarge:
		case InAppPurchase.Product.butterflyXXLarge:
		case InAppPurchase.Product.wandSmall:
		case InAppPurchase.Product.wandMedium:
		case InAppPurchase.Product.wandLarge:
		case InAppPurchase.Product.wandXLarge:
		case InAppPurchase.Product.wandXXLarge:
			return back_icon;

		default:
			return null;
		}
	}

	/// <summary>
	/// Needs InitProducts to have filled the tab for this power-up. All buttons and icons are
	/// hidden first; then each available product, in tab order, takes the next unused button and
	/// icon pair, and products beyond the button count are skipped. For example, in a five-product
	/// tab whose second product is unavailable, buttons 0 to 3 get products 1, 3, 4 and 5.
	/// </summary>
	public void SetPowerup(Powerup.Types id)
	{
		powerupId = id;
		InAppPurchase.Product[] tab = products[GetPowerUpTab(powerupId)];
		description_text.text = GetPowerupDescription(powerupId);

		// Line spacing depends on the locale: 1.1 for ko_KR and ja_JP, 0.9 for any locale starting
		// with zh, and 0.7 for all others.
		if(Locale.currentLocale == "ko_KR" || Locale.currentLocale == "ja_JP")
		{
			description_text.lineSpacing = 1.1f;
		}
		else if(Locale.currentLocale.StartsWith("zh"))
		{
			
			description_text.lineSpacing = 0.9f;
		}
		else
		{
			description_text.lineSpacing = 0.7f;
		}

		for(int i = 0; i < store_buttons.Length; i++)
		{
			store_buttons[i].gameObject.SetActive(false);
			
		}
		for(int i = 0; i < store_icons.Length; i++)
		{
			store_icons[i].gameObject.SetActive(false);
		}

		int used_buttons = 0;
		for(int i = 0; i < tab.Length; i++)
		{
			InAppPurchase.Product product = tab[i];

			if(!IsAvailable(product))
			{
				continue;
			}

			if(used_buttons >= store_buttons.Length)
			{
				continue;
			}



			store_buttons[used_buttons].gameObject.SetActive (true);
			store_buttons[used_buttons].icons.Clear();
			store_buttons[used_buttons].icons.Add(store_icons[used_buttons].gameObject.transform);
			store_buttons[used_buttons].SetProduct(product);
			// Clearing store and setting powerup_store links the button to this pop-up rather than
			// to a full store menu.
			store_buttons[used_buttons].store = null;
			store_buttons[used_buttons].powerup_store = this;
			string price = GetProductPrice(product);
			store_buttons[used_buttons].SetText(price);
			// A price string longer than six characters, such as a seven-character formatted
			// price, drops the font size from 54 to 36.
			if(price.Length > 6)
			{
				store_buttons[used_buttons].buttonText.fontSize = 36;
			}
			else
			{
				store_buttons[used_buttons].buttonText.fontSize = 54;
			}
			store_buttons[used_buttons].buttonText.transform.localPosition = new Vector3(0f, 0f, -2f);
			// A sale label takes precedence, and the popular, best-value and two-in-one badges are
			// cleared. Without a sale, those three badges come from their own lookups.
			if(GetSale(product) != string.Empty)
			{
				store_buttons[used_buttons].SetSale(GetSale(product));
				store_buttons[used_buttons].SetPopular(false);
				store_buttons[used_buttons].SetValue(string.Empty);
				store_buttons[used_buttons].SetTwoInOne(false);
			}
			else
			{
				store_buttons[used_buttons].SetSale(string.Empty);
				store_buttons[used_buttons].SetPopular(IsPopular(product));
				store_buttons[used_buttons].SetValue(GetBestValue(product));
				store_buttons[used_buttons].SetTwoInOne(IsTwoInOne(product));
			}

			store_icons[used_buttons].gameObject.SetActive (true);
			store_icons[used_buttons].SetSprite(GetProductIcon(product));
			store_icons[used_buttons].SetBackSprite(GetBackProductIcon(product));
			store_icons[used_buttons].SetSale(GetSale(product));
			store_icons[used_buttons].SetTwoInOne(IsTwoInOne(product));

			store_icons[used_buttons].SetQuantity(GetProductQuantity(product));
			store_icons[used_buttons].SetBestValue(GetBestValue(product) != string.Empty);
			store_icons[used_buttons].SetSparks();

			// For dust prices, the bag's x is set to the text's local x plus the text's rendered
			// width plus 0.42, so the bag follows the length of the price. The text was set and
			// moved to x 0 just above, so the width reflects the new price.
			if(IsDustPriced(product))
			{
				store_buttons[used_buttons].dust_bag.enabled = true;
				float bag_x_pos = store_buttons[used_buttons].buttonText.transform.localPosition.x + store_buttons[used_buttons].buttonText.GetComponent<Renderer>().bounds.size.x + 0.42f;
				store_buttons[used_buttons].dust_bag.transform.localPosition = new Vector3(bag_x_pos, store_buttons[used_buttons].dust_bag.transform.localPosition.y, store_buttons[used_buttons].dust_bag.transform.localPosition.z);
				store_icons[used_buttons].SetDustScale();
			}
			else
			{
				store_buttons[used_buttons].dust_bag.enabled = false;
				store_icons[used_buttons].SetMoneyScale();
			}

			used_buttons++;
		}
	}

	public bool IsPopular(InAppPurchase.Product product)
	{
		return popular[(int)product];
	}

	public bool IsTwoInOne(InAppPurchase.Product product)
	{
		return PurchaseConsumer.Instance.IsTwoInOne(product);
	}

	public string GetBestValue(InAppPurchase.Product product)
	{
		return best_value[(int)product];
	}

	public bool IsDustPriced(InAppPurchase.Product product)
	{
		return PurchaseConsumer.Instance.IsDustPriced(product);
	}

	public string GetSale(InAppPurchase.Product product)
	{
		return sale[(int)product];
	}
	
	/// <summary>
	/// Dust-priced products show their dust cost as a plain integer, and other products show the
	/// platform store's formatted price.
	/// </summary>
	public string GetProductPrice(InAppPurchase.Product product)
	{
		if(PurchaseConsumer.Instance.IsDustPriced(product))
		{
			return PurchaseConsumer.Instance.GetDustPrice(product).ToString();
		}
		return InAppPurchase.Instance.storeInformation.getProductFormattedPrice(product);
	}

	public string GetProductName(InAppPurchase.Product product)
	{
		return InAppPurchase.Instance.storeInformation.getProductName(product);
	}

	/// <summary>
	/// A product with several items shows the sum of their counts, so items of 3 and 2 show 5; a
	/// single-item product shows its one count.
	/// </summary>
	public int GetProductQuantity(InAppPurchase.Product product)
	{
		
		if( PurchaseConsumer.Instance.product2GameItems[(int)product].itemsCount.Length > 1)
		{
			int sum = 0;
			for(int j = 0; j < PurchaseConsumer.Instance.product2GameItems[(int)product].itemsCount.Length; j++)
			{
				sum += PurchaseConsumer.Instance.product2GameItems[(int)product].itemsCount[j].count;
			}
			return sum;
		}

		return PurchaseConsumer.Instance.product2GameItems[(int)product].itemsCount[0].count;
	}

	/// <summary>
	/// A product is offered only if it is marked available. Dust-priced products need nothing more,
	/// while money-priced ones also need a non-empty store product id.
	/// </summary>
	public bool IsAvailable(InAppPurchase.Product product)
	{
		if(!PurchaseConsumer.Instance.product2GameItems[(int)product].available)
		{
			return false;
		}

		if(IsDustPriced(product))
		{
			return true;
		}
		
		String actualId = InAppPurchase.Instance.storeInformation.getProductId(product);
		if (actualId == string.Empty)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The server-downloaded promo file is used first. When its path is empty, the bundled resource
	/// is parsed instead, and if that cannot be loaded the method logs and returns with products
	/// still null. Within the root store element, it counts the tab elements to size products, then
	/// sizes each tab's list by its product elements and fills that list with the products whose
	/// ingame attribute is "true".
	/// </summary>
	private void InitProducts()
	{
		// Each table has 45 slots, indexed by product enum value.
		popular = new bool[45];
		best_value = new string[45];
		sale = new string[45];
		XmlDocument xmlDoc = new XmlDocument();

		string fileName = OnlineContentServerManager.Instance.storeServerManager.GetFilePath(
			PromoConfig.FileName);
		if(fileName == string.Empty)
		{
			fileName = PromoConfig.FileLocation;
			TextAsset xmlText = (TextAsset) Resources.Load(fileName);
			if (xmlText == null)
			{
				Debug.Log("Cannot load texts for store from file " + fileName);
				return;
			}
			xmlDoc.LoadXml(xmlText.text);
		}
		else
		{
			xmlDoc.Load(fileName);
		}
		foreach (XmlNode node in xmlDoc.ChildNodes)
		{
			if (node.Name == "store")
			{
				int i = 0;
				foreach (XmlNode texts in node.ChildNodes)
				{
					if (texts.Name == "tab")
					{
						int tab_index = GetTab(texts.Attributes.GetNamedItem("name").Value);
						i++;
					}
				}

				// There is one slot per tab element, and each tab's list is stored at the index
				// GetTab gives for its name attribute.
				products = new InAppPurchase.Product[i][];
				
				foreach (XmlNode texts in node.ChildNodes)
				{
					if (texts.Name == "tab")
					{
						int tab_index = GetTab(texts.Attributes.GetNamedItem("name").Value);
						int j = 0;
						foreach (XmlNode text in texts.ChildNodes)
						{
							if ( text.Name == "product")
							{
								j++;
							}
						}

						// A tab with no product elements stores null instead of an empty array.
						if(j > 0)
						{
							products[tab_index] = new InAppPurchase.Product[j];
						}
						else
						{
							products[tab_index] = null;
						}

						j = 0;
						foreach (XmlNode text in texts.ChildNodes)
						{
							// Only products flagged ingame="true" are stored, and for those the
							// popular, best_value and sale attributes must exist, because their
							// Value is read without a null check.
							if ( text.Name == "product" && text.Attributes.GetNamedItem("ingame") != null &&  text.Attributes.GetNamedItem("ingame").Value == "true")
							{
								InAppPurchase.Product product = InAppPurchase.Instance.GetProductForName(text.Attributes.GetNamedItem("name").Value);
								products[tab_index][j] = product;
								j++;
								popular[(int)product] = (text.Attributes.GetNamedItem("popular").Value == "true");
								best_value[(int)product] = text.Attributes.GetNamedItem("best_value").Value;
								// A numeric best_value becomes the STORE_OFFER_EXTRA text with %1
								// replaced by the number, while zero or less clears the label. A
								// non-numeric value is used as a locale key.
								int order = 0;
								if(int.TryParse(best_value[(int)product], out order))
								{
									if(order <= 0)
									{
										best_value[(int)product] = string.Empty;
									}
									else
									{
										string offer = Locale.GetString("STORE_OFFER_EXTRA");
										best_value[(int)product] = offer.Replace("%1", order.ToString());
									}
								}
								else
								{
									best_value[(int)product] = Locale.GetString(best_value[(int)product], true);
								}
								// sale follows the same rule with the same order variable: 30
								// becomes "30%", zero or less clears the label, and any other text
								// is looked up as a locale key.
								sale[(int)product] = text.Attributes.GetNamedItem("sale").Value;
								if(int.TryParse(sale[(int)product], out order))
								{
									if(order <= 0)
									{
										sale[(int)product] = string.Empty;
									}
									else
									{
										sale[(int)product] =  sale[(int)product] + "%";
									}
								}
								else
								{
									sale[(int)product] = Locale.GetString(sale[(int)product]);
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Chooses which product tab the pop-up offers: moves for AddMoves, wands and butterflies for
	/// their tiles, and the mice tab for the character and other listed power-ups. AddTime and any
	/// unlisted type use the bundles tab.
	/// </summary>
	public int GetPowerUpTab(Powerup.Types powerupId)
	{
		switch(powerupId)
		{
		case Powerup.Types.AddMoves:
			return StoreMenu.TAB_MOVES;
		case Powerup.Types.AddTime:
			return StoreMenu.TAB_BUNDLES;
		case Powerup.Types.Gus:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.Jacqueline:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.Matilda:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.Teddy:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.WishMagicTile:
			return StoreMenu.TAB_WISH_MAGIC;
		case Powerup.Types.ButterflyTile:
			return StoreMenu.TAB_BUTTERLY;
			
		case Powerup.Types.Sword:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.CoatOfArms:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.Arrows:
			return StoreMenu.TAB_MICE;
		case Powerup.Types.Pumpkin:
			return StoreMenu.TAB_MICE;
		default:
			return StoreMenu.TAB_BUNDLES;
		}
	}

	/// <summary>
	/// Text wraps at 24 characters, or at 16 for zh_CN, zh_TW and ko_KR. An unknown type logs an
	/// error and returns the literal text "null".
	/// </summary>
	public static string GetPowerupDescription(Powerup.Types type)
	{
		string description;
		int maxChars = 24;
		if(Locale.currentLocale == "zh_CN" || Locale.currentLocale == "zh_TW" || Locale.currentLocale == "ko_KR")
		{
			maxChars = 16;
		}
		switch (type)
		{
			case Powerup.Types.AddMoves:
				description = Locale.GetWrappedString("PLUS_5_MOVES_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.AddTime:
				description = Locale.GetWrappedString("PLUS_15_SECONDS_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Gus:
				description = Locale.GetWrappedString("GUS_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Jacqueline:
				description = Locale.GetWrappedString("JACQUELINE_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Matilda:
				description = Locale.GetWrappedString("MATILDA_DESCRIPTION", maxChars, true);
				break;
			case Powerup.Types.Teddy:
				description = Locale.GetWrappedString("ESAU_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.WishMagicTile:
				description = Locale.GetWrappedString("WAND_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.ButterflyTile:
				description = Locale.GetWrappedString("BUTTERFLY_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Sword:
				description = Locale.GetWrappedString("POWERUP_SWORD_DESC", maxChars);
				break;
			case Powerup.Types.CoatOfArms:
				description = Locale.GetWrappedString("COAT_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Arrows:
				description = Locale.GetWrappedString("ARROW_DESCRIPTION", maxChars);
				break;
			case Powerup.Types.Pumpkin:
				description = Locale.GetWrappedString("FGM_POWERUP_DESCRIPTION", maxChars);
				break;
			default:
				Debug.LogError("The powerup type \"" + type + "\" is not a valid one");
				description = "null";
				break;
		}

		return description;
	}

	/// <summary>
	/// Turns the tab name attribute from the promo XML into a StoreMenu tab constant.
	/// </summary>
	public int GetTab(string tab_name)
	{
		switch(tab_name)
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
		case "submenu":
			return StoreMenu.TAB_SUBMENU;
		case "bundles":
			return StoreMenu.TAB_BUNDLES;
		case "dust":
			return StoreMenu.TAB_DUST;
		default:
				//return the lives tab, so if it goes wrong we scoll over lives
			return StoreMenu.TAB_LIVES;
		}
	}

	/// <summary>
	/// Runs only when the screen size has changed since the last call. It chooses a reference width
	/// and height for the aspect ratio and scales uniformly by the smaller of the two fits, so the
	/// window fits in both directions. Landscape uses the base reference size up to a ratio of 1.4
	/// and a wider fixed size above it; portrait steps through three sizes at ratios 0.65 and 0.73.
	/// </summary>
	public override void ScaleToScreen()
	{
		if(oldScreenWidth != Screen.width || oldScreenHeight != Screen.height)
		{	
			float min_ref_width;
			float min_ref_height;
			
			if(Screen.width > Screen.height)
			{
				min_ref_width = 16.5888f;
				min_ref_height = 12.4416f;
				if((float)Screen.width / (float)Screen.height <= 1.4f)
				{
					min_ref_width = this.referenceWidth;
					min_ref_height = this.referenceHeight;
				}
			}
			else
			{
				min_ref_width = 10.368f;
				min_ref_height = this.referenceHeight;
				
				if((float)Screen.width / (float)Screen.height >= 0.65f)
				{
					min_ref_width = 11.7504f;
					min_ref_height = 15.6672f;
				}
				if((float)Screen.width / (float)Screen.height >= 0.73f)
				{
					// From a ratio of 0.73 upward, the base reference width and height are used
					// swapped.
					min_ref_width = referenceHeight;
					min_ref_height = referenceWidth;
				}
			}
			
			// For example, with an orthographic size of 5 and a 1080x1920 screen, height is 10 and
			// width is 5.625, so the width fit against 10.368 is about 0.54.
			float height = Camera.main.orthographicSize * 2.0f;
			float width = height / Screen.height * Screen.width;
			float scale_to_width = width / min_ref_width;
			float scale_to_height = height / min_ref_height;
			float scale = scale_to_width < scale_to_height ? scale_to_width : scale_to_height;
			
			this.transform.localScale = new Vector3(scale, scale, 1.0f);
			
			this.x_scale = this.transform.localScale.x;
			this.y_scale = this.transform.localScale.y;
			
			// On the very first scaling (stored size -1) with scaling animation enabled, the
			// window starts at a tenth of its size and tweens up to full size over
			// transitionInTime.
			if(oldScreenWidth == -1 && oldScreenHeight == -1 && this.scale)
			{
				this.transform.localScale = new Vector3(this.x_scale / 10.0f, this.y_scale / 10.0f, 1.0f);
				iTween.ScaleTo(gameObject, new Vector3(this.x_scale, this.y_scale, 1.0f), transitionInTime);
			}
			
			ScaleDimMask();
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
	}

	protected override void OnDestroy()
	{
		for(int i = 0; i < productIcons.Length; i++)
		{
			productIcons[i] = null;
		}
		back_icon = null;
		base.OnDestroy();
	}

	/// <summary>
	/// Each frame, once a power-up is set: if a dust target is pending and the player now holds
	/// enough dust, the pending product is granted, its dust is deducted and logged, and
	/// must_have_product is reset so the grant happens only once. The window then closes as soon as
	/// the player owns at least one of the power-up.
	/// </summary>
	protected override void Update()
	{
		if(tutorial)
		{
			return;
		}

		base.Update();
		if(powerupId != Powerup.Types.Count)
		{
			if(must_have_dust > 0)
			{
				
				int dust = UserData.Instance.GetFairyDust();
				if(dust >= must_have_dust)
				{
					if(must_have_product != InAppPurchase.Product.invalid)
					{
						PurchaseConsumer.Instance.AddProductsToGame(must_have_product);
						UserData.Instance.AddFairyDust(-1* must_have_dust);
						Analytics.LogEventInAppCurrencyAction(must_have_product, -1 * must_have_dust);
						must_have_product = InAppPurchase.Product.invalid;
					}
					// The target is cleared even when no product was pending, which ends the dust
					// check.
					must_have_dust = 0;
				}
			}

			if(PowerupManager.Instance.GetPowerupCount(powerupId) > 0)
			{
				Close();
			}
		}
	}

	/// <summary>
	/// Clearing the dust target stops Update from granting a pending product while the window is
	/// closing.
	/// </summary>
	public override void Close ()
	{
		must_have_dust = 0;
		base.Close ();
	}

	/// <summary>
	/// Builds a five-point spline. The start and end positions are each used twice so that the
	/// first and last entries act as the spline's end control points, and the middle point is the
	/// midpoint raised by 0.5 units.
	/// </summary>
	public void MoveEffect(Transform start, Transform end)
	{
		Vector3[] effect_path = new Vector3[5];
		effect_path[0] = start.position;
		effect_path[1] = start.position;
		effect_path[3] = end.position;
		effect_path[4] = end.position;
		effect_path[2] = (start.position + end.position) / 2f + Vector3.up * 0.5f;

		// Uses the first of the three effects that is inactive, and starts nothing if all three
		// are already flying. Each effect deactivates itself when its 2-second move completes.
		GameObject dust_effect = dustEffect1;
		if(dust_effect.activeInHierarchy)
		{
			dust_effect = dustEffect2;
		}
		if(dust_effect.activeInHierarchy)
		{
			dust_effect = dustEffect3;
		}

		if(dust_effect.activeInHierarchy)
		{
			return;
		}

		dust_effect.transform.position = start.transform.position;
		dust_effect.SetActive(true);
		LeanTween.moveSpline(dust_effect, effect_path, 2f).onComplete = () =>
		{
			dust_effect.SetActive(false);
		};

	}
}

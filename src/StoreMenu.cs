/*
 * Runs the in-game store window. It reads a tab and product layout from an XML config, then fills
 * the chosen tab in one of three ways: a submenu, a scrolling list of bundle cards, or a row of
 * product buttons. Dust prices, names and item counts come from PurchaseConsumer, and store prices
 * and names come from InAppPurchase. Awake must run InitStrings and InitProducts before any SetTab
 * call, because SetTab reads the per-tab and per-product arrays they build. Each frame, Update
 * tracks fairy dust, pays out a pending dust purchase, rebuilds the bundles tab when needed and
 * scrolls the bundles.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class StoreMenu : UIInteractiveWindow 
{
	/// <summary>
	/// PlayerPrefs key whose integer counter Awake raises by one each time a store window is
	/// created.
	/// </summary>
	public const string STORE_VISITS = "MoneyStoreVisits";

	/// <summary>
	/// Tab indices index the per-tab arrays (available, new_tab, main, the description and title
	/// arrays, products) and tab_buttons. GetProductIcon uses the same index for each category's
	/// sprite in productIcons, for example 6 for moves.
	/// </summary>
	public const int NR_TABS = 8;
	public const int TAB_LIVES = 2;
	public const int TAB_MOVES = 6;
	public const int TAB_MICE = 3;
	public const int TAB_SUBMENU = 7;
	public const int TAB_BUTTERLY = 5;
	public const int TAB_WISH_MAGIC = 4;
	public const int TAB_BUNDLES = 1;
	public const int TAB_DUST = 0;
	public const int NR_BUTTONS = 0;

	// submenu, for tab all products
	public const int BUTTON_MOVES = 0;
	public const int BUTTON_MICE = 1;
	public const int BUTTON_BUTTERFLIES = 2;
	public const int BUTTON_WANDS = 3;
	public const int BUTTON_HEARTS = 4;

	public TextMesh titleText;

	/// <summary>
	/// Product bought with dust from Update once dust reaches must_have_dust; invalid means there
	/// is no pending product.
	/// </summary>
	public InAppPurchase.Product must_have_product = InAppPurchase.Product.invalid;
	/// <summary>
	/// Jagged array of products, indexed first by tab constant. A null row marks the tab that
	/// SetTab shows as the submenu.
	/// </summary>
	private InAppPurchase.Product[][] products;
	/// <summary>
	/// The popular, best_value and sale arrays are indexed by (int)product and filled from the XML.
	/// best_value and sale hold display text, where an empty string means no badge.
	/// </summary>
	private bool[] popular;
	private string[] best_value;
	private string[] sale;
	public Sprite[] productIcons;
	public Sprite[] dustIcons;

	public UIDualStateButton[] tab_buttons;
	public string[] tab_descriptions;
	public string[] tab_short_descriptions; // under 32 letters to fit on store
	public string[] tab_short_titles; // under 32 letters to fit on store

	public UIButton[] submenu_buttons;
	public GameObject submenu;

	public StoreButton[] store_buttons;
	public StoreIcon[] store_icons;
	public TextMesh store_text;
	public TextMesh description_text;
	public TextMesh short_title_text;
	public TextMesh short_description_text;

	public StoreBundle[] store_bundles;
	public GameObject icons_root;
	/// <summary>
	/// Starting local positions of the bundle cards, captured in Awake. SetBundles restores them,
	/// and UpdateScroll uses entry 0 as the scroll limit.
	/// </summary>
	private List<Vector3> bundles_pos = new List<Vector3>();

	/// <summary>
	/// The available, main and new_tab arrays hold per-tab flags indexed by tab constant.
	/// InitProducts sets their defaults and the XML tab attributes may override them.
	/// </summary>
	private bool[] available;
	private bool[] main;
	private bool[] new_tab;

	private float x_tab_position;
	/// <summary>
	/// Dust target for a pending purchase. Zero or below means nothing is pending. Update clears it
	/// after paying, and Close clears it too.
	/// </summary>
	public int must_have_dust = 0;
	public bool close_on_enough_dust = false;
	/// <summary>
	/// Reset to -1 in Close.
	/// </summary>
	public int switch_tab = -1;
	public int current_tab = TAB_LIVES;
	public bool hide_tabs = false;
	/// <summary>
	/// Powerup.Types.Count serves as "no powerup". Any other value, together with
	/// close_on_enough_dust, makes Update close the store once the player owns that powerup.
	/// </summary>
	public Powerup.Types powerupId = Powerup.Types.Count;

	public GameObject dustCounter;
	public GameObject dustEffect1;
	public GameObject dustEffect2;
	public GameObject dustEffect3;

	/// <summary>
	/// Last fairy dust total seen by Update, used to detect a gain between frames.
	/// </summary>
	private int dust;
	public Sprite back_icon;

	public Camera scrollCamera;
	public bool scroll;
	private Vector3 lastTouchPos;
	/// <summary>
	/// Current vertical scroll velocity of the bundle list, which decays toward zero in
	/// UpdateScroll.
	/// </summary>
	private float deltaY = 0.0f;
	/// <summary>
	/// Scales the speed of that decay: 4 right after a touch-down, so the list stops quickly, and 1
	/// while dragging.
	/// </summary>
	private float dragSpeed = 1.0f;
	public GameObject upMask;
	public GameObject downMask;

	/// <summary>
	/// Set when SetTab shows the unavailable-purchase message, so repeated dust-tab requests do not
	/// stack messages.
	/// </summary>
	private bool showingTimedMessage = false;
	public bool tutorial = false;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake() 
	{
		base.Awake();

		// The counter is read, pre-incremented and written back, so the first visit stores 1.
		int visits = PlayerPrefs.GetInt(STORE_VISITS, 0);
		PlayerPrefs.SetInt(STORE_VISITS, ++visits);

		store_text.text = Locale.GetString("STORE");
		
		// Strings and products must be ready before anything reads tab text or the products array.
		InitStrings();
		InitProducts();
		InitTabs();

		// The dim mask starts fully transparent and inactive; HideTabs at the end of Awake turns
		// it on and fades it to 0.75 alpha.
		dimMask.GetComponent<Renderer> ().material.color = new Color (1, 1, 1, 0);
		dimMask.SetActive (false);

		// Copying each card's starting local position lets later scrolling move the cards freely
		// and still restore the layout.
		for(int i = 0; i< store_bundles.Length; i++)
		{
			bundles_pos.Add (Vector3.zero + store_bundles[i].transform.localPosition);
		}

		// The window therefore always starts in the tab-less layout, centred horizontally.
		HideTabs ();
	}

	/// <summary>
	/// Sets the tutorial.
	/// </summary>
	public void SetTutorial()
	{
		// Cancels running tweens first, so a fade-in started on open cannot override the
		// near-instant fade to zero alpha.
		tutorial = true;
		LeanTween.cancel (gameObject);
		LeanTween.alpha (gameObject, 0, 0.01f).setFrom (0f);

		// Only icons active in the hierarchy have their "Circle" child hidden. Inactive ones are
		// left untouched.
		for(int i = 0; i < store_icons.Length; i++)
		{
			if(store_icons[i].gameObject.activeInHierarchy == true)
			{
				GameObject circle = store_icons[i].gameObject.transform.Find("Circle").gameObject;
				circle.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Sets the visible.
	/// </summary>
	public void SetVisible()
	{
		// Reverses SetTutorial: fades the window in over transitionInTime and shows the "Circle"
		// child again on the active icons.
		LeanTween.alpha (gameObject, 1, transitionInTime).setFrom(0f);
		
		for(int i = 0; i < store_icons.Length; i++)
		{
			if(store_icons[i].gameObject.activeInHierarchy == true)
			{
				GameObject circle = store_icons[i].gameObject.transform.Find("Circle").gameObject;
				circle.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Switchs a tab.
	/// </summary>
	/// <param name="tab">Tab.</param>
	public void SwitchTab(int tab)
	{
		// Runs as a coroutine because the change waits for a fade-out before SetTab rebuilds the
		// content.
		StartCoroutine (ChangeTab (tab));
	}

	/// <summary>
	/// Changes the tab.
	/// </summary>
	/// <returns>The tab.</returns>
	/// <param name="tab">Tab.</param>
	private IEnumerator ChangeTab(int tab)
	{

				// Content fades out over 0.2 s, and the wait below has the same length, so SetTab
				// swaps products only once they are invisible. The same roots then fade back in
				// from zero alpha.
				Hide (icons_root);
				for (int i = 0; i< store_bundles.Length; i++)
					Hide (store_bundles [i].gameObject);
				Hide (submenu);
				Hide (store_text.gameObject);
				Hide (description_text.gameObject);

				yield return new WaitForSeconds (.2f);

				SetTab (tab);

				Show (icons_root);
				for (int i = 0; i< store_bundles.Length; i++)
					Show (store_bundles [i].gameObject);
				Show (submenu);
				Show (store_text.gameObject);
				Show (description_text.gameObject);
	}

	/// <summary>
	/// Hide the specified root.
	/// </summary>
	/// <param name="root">Root.</param>
	private void Hide(GameObject root)
	{
		// Tweens and particle control run only while this window is active in the hierarchy;
		// otherwise the call does nothing.
		if (gameObject.activeInHierarchy) {
			LeanTween.alpha (root, 0, .2f);
			// Particles are stopped and cleared as well as faded, because alpha tweens do not
			// remove live particles, which would stay visible.
			ParticleSystem[] particles = root.GetComponentsInChildren<ParticleSystem> ();
			for (int j = 0; j< particles.Length; j++) {
				particles [j].Stop ();
				particles [j].Clear ();
			}
		}
	}
	
	/// <summary>
	/// Show the specified root.
	/// </summary>
	/// <param name="root">Root.</param>
	private void Show(GameObject root)
	{
		if (gameObject.activeInHierarchy) {
			// setFrom(0) restarts the fade from transparent even if the hide tween has not
			// finished. Particle systems under the root are restarted.
			LeanTween.alpha (root, 1, .2f).setFrom (0);
			ParticleSystem[] particles = root.GetComponentsInChildren<ParticleSystem> ();
			for (int j = 0; j< particles.Length; j++) {
				particles [j].Play ();
			}
		}
	}

	/// <summary>
	/// Hides the tabs.
	/// </summary>
	public void HideTabs()
	{
		// hide_tabs is read by SetTab, ScaleToScreen and Update to pick the short-title layout,
		// centre the window and skip the dust-gain effect.
		hide_tabs = true;
		
		for (int i = 0; i< tab_buttons.Length; i++) {
			if(tab_buttons[i] != null)
			{
				tab_buttons[i].gameObject.SetActive(false);
			}
		}
		dimMask.SetActive (true);
		LeanTween.alpha (dimMask.gameObject, 0.75f, 0.2f);

		// ForceScale runs before the x position is zeroed, so the centring is applied to the
		// window at its current scale.
		ForceScale();
		transform.position = new Vector3 (0f, transform.position.y, transform.position.z);
	}
	#region Ceva
	/// <summary>
	/// Gets the product icon.
	/// </summary>
	/// <returns>The product icon.</returns>
	/// <param name="product">Product.</param>
	public Sprite GetProductIcon(InAppPurchase.Product product)
	{
		// Each category maps to the productIcons slot equal to its tab constant, for example mice
		// to 3. Dust sizes each get their own sprite from dustIcons.
		switch (product) 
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
			return dustIcons[0];
		case InAppPurchase.Product.dustMedium:
			return dustIcons[1];
		case InAppPurchase.Product.dustLarge:
			return dustIcons[2];
		case InAppPurchase.Product.dustXLarge:
			return dustIcons[3];
		case InAppPurchase.Product.dustXXLarge:
			return dustIcons[4];
		}
		// Products not listed above fall back to the lives sprite.
		return productIcons [2];
	}

	/// <summary>
	/// Gets the back product icon.
	/// </summary>
	/// <returns>The back product icon.</returns>
	/// <param name="product">Product.</param>
	public Sprite GetBackProductIcon(InAppPurchase.Product product)
	{
		// Only butterfly and wand products get a back sprite; every other product gets null, which
		// SetTab passes on to the icon.
		switch (product) 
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
		}
		return null;
	}

	/// <summary>
	/// Determines whether this instance is popular the specified product.
	/// </summary>
	/// <returns><c>true</c> if this instance is popular the specified product; otherwise, <c>false</c>.</returns>
	/// <param name="product">Product.</param>
	public bool IsPopular(InAppPurchase.Product product)
	{
		// Indexes by the enum value, so the product's value must lie below the array length of 45.
		return popular [(int)product];
	}

	/// <summary>
	/// Determines whether this instance is two in one the specified product.
	/// </summary>
	/// <returns><c>true</c> if this instance is two in one the specified product; otherwise, <c>false</c>.</returns>
	/// <param name="product">Product.</param>
	public bool IsTwoInOne(InAppPurchase.Product product)
	{
		return PurchaseConsumer.Instance.IsTwoInOne (product);
	}

	/// <summary>
	/// Determines whether this instance is dust priced the specified product.
	/// </summary>
	/// <returns><c>true</c> if this instance is dust priced the specified product; otherwise, <c>false</c>.</returns>
	/// <param name="product">Product.</param>
	public bool IsDustPriced(InAppPurchase.Product product)
	{
		return PurchaseConsumer.Instance.IsDustPriced (product);
	}

	/// <summary>
	/// Gets the sale.
	/// </summary>
	/// <returns>The sale.</returns>
	/// <param name="product">Product.</param>
	public string GetSale(InAppPurchase.Product product)
	{
		return sale [(int)product];
	}

	/// <summary>
	/// Gets the best value.
	/// </summary>
	/// <returns>The best value.</returns>
	/// <param name="product">Product.</param>
	public string GetBestValue(InAppPurchase.Product product)
	{
		return best_value [(int)product];
	}

	/// <summary>
	/// Gets the product price.
	/// </summary>
	/// <returns>The product price.</returns>
	/// <param name="product">Product.</param>
	public string GetProductPrice(InAppPurchase.Product product)
	{
		// Dust-priced products show the plain dust amount as their price text, for example "120".
		// Others show the store's formatted price.
		if (PurchaseConsumer.Instance.IsDustPriced (product))
        {
            return PurchaseConsumer.Instance.GetDustPrice(product).ToString();
        }
            
		return InAppPurchase.Instance.storeInformation.getProductFormattedPrice (product);
	}

	/// <summary>
	/// Gets the name of the product.
	/// </summary>
	/// <returns>The product name.</returns>
	/// <param name="product">Product.</param>
	public string GetProductName(InAppPurchase.Product product)
	{
		if (PurchaseConsumer.Instance.IsDustPriced (product))
			return PurchaseConsumer.Instance.GetName (product);
		
		return InAppPurchase.Instance.storeInformation.getProductName (product);
	}

	/// <summary>
	/// Gets the product quantity.
	/// </summary>
	/// <returns>The product quantity.</returns>
	/// <param name="product">Product.</param>
	public int GetProductQuantity(InAppPurchase.Product product)
	{
		// For multi-entry products, the counts of all entries are added up. For example, entries
		// of 3 and 2 give 5. Single-entry products return their only count. The product must have
		// at least one entry.
		if (PurchaseConsumer.Instance.product2GameItems [(int)product].itemsCount.Length > 1) {
			int total = 0;
			for (int i = 0; i< PurchaseConsumer.Instance.product2GameItems [(int)product].itemsCount.Length; i++) {
				total += PurchaseConsumer.Instance.product2GameItems [(int)product].itemsCount [i].count;
			}
			return total;
		} else {
			return PurchaseConsumer.Instance.product2GameItems [(int)product].itemsCount [0].count;
		}

	}

	/// <summary>
	/// Determines whether this instance is available the specified product.
	/// </summary>
	/// <returns><c>true</c> if this instance is available the specified product; otherwise, <c>false</c>.</returns>
	/// <param name="product">Product.</param>
	public bool IsAvailable(InAppPurchase.Product product)
	{
		// The FGM product passes this first block only when the user does not yet have FGM
		// available and an active promo entry exists that is not priced in dollars.
		if (product == InAppPurchase.Product.FGM)
		{
			if (UserData.Instance.GetFGMAvailable())
				return false;
			
			PromoEntry promoEntry = PromoManager.Instance.GetFGMPromo();
			if (promoEntry == null)
				return false;
			
			if(promoEntry.active == false)
				return false;
			
			if(promoEntry.IsDolarsPriced() == true)
				return false;
		}
		// Products flagged unavailable or hidden in the store are rejected before any pricing
		// check.
		if (PurchaseConsumer.Instance.product2GameItems [(int)product].available == false)
			return false;
		
		if (PurchaseConsumer.Instance.product2GameItems [(int)product].hideInStore == true)
			return false;
		
		// Dust-priced products skip the store-information checks below, so they can appear even
		// before the platform store data has loaded.
		if (IsDustPriced (product))
			return true;
		
		if (InAppPurchase.Instance.storeInformation == null)
			return false;
		
		// A real-money product needs a non-empty store product id to be shown.
		string productID = InAppPurchase.Instance.storeInformation.getProductId (product);
		if (productID == string.Empty)
			return false;

		return true;
	}

	/// <summary>
	/// Determines whether this instance is available the specified tab.
	/// </summary>
	/// <returns><c>true</c> if this instance is available the specified tab; otherwise, <c>false</c>.</returns>
	/// <param name="tab">Tab.</param>
	public bool IsAvailable(int tab)
	{
		return available [tab];
	}

	/// <summary>
	/// Determines whether this instance is new the specified tab.
	/// </summary>
	/// <returns><c>true</c> if this instance is new the specified tab; otherwise, <c>false</c>.</returns>
	/// <param name="tab">Tab.</param>
	public bool IsNew(int tab)
	{
		return new_tab [tab];
	}

	/// <summary>
	/// Determines whether this instance is main the specified tab.
	/// </summary>
	/// <returns><c>true</c> if this instance is main the specified tab; otherwise, <c>false</c>.</returns>
	/// <param name="tab">Tab.</param>
	public bool IsMain(int tab)
	{
		return main [tab];
	}

	/// <summary>
	/// Sets the tabs quantities.
	/// </summary>
	public void SetTabsQuantities()
	{
		dust = UserData.Instance.GetFairyDust();
	}

	/// <summary>
	/// Inits the tabs.
	/// </summary>
	private void InitTabs()
	{

	}

	/// <summary>
	/// Inits the products.
	/// </summary>
	private void InitProducts()
	{
		// Per-product arrays sized 45 and indexed by (int)product, so every product named in the
		// XML must have an enum value below 45.
		popular = new bool[45];
		best_value = new string[45];
		sale = new string[45];
		
		available = new bool[NR_TABS];
		new_tab = new bool[NR_TABS];
		main = new bool[NR_TABS];
		
		// Default state: every tab is available except bundles, and no tab is marked new. The XML
		// can change both.
		for(int i = 0; i< NR_TABS; i++)
		{
			if(i != TAB_BUNDLES)
			{
				available[i] = true;
			} 
			else
			{
				available[i] = false;
			}
			new_tab[i] = false;
		}
		
		XmlDocument doc = new XmlDocument();
		// A null resolver stops XmlDocument from fetching external resources referenced by the
		// file.
		doc.XmlResolver = null;
		
		// An empty path from the server manager means no downloaded config exists. The bundled
		// resource is used instead, and if it cannot be loaded the method returns with products
		// left unset.
		string path = OnlineContentServerManager.Instance.storeServerManager.GetFilePath(PromoConfig.FileName);
		if (path == string.Empty) {
			path = PromoConfig.FileLocation;
			TextAsset asset = Resources.Load (path) as TextAsset;
			if (asset == null) {
				Debug.Log ("Cannot load texts for store from file " + path);
				return;
			}
			doc.LoadXml (asset.text);
		} else {
			doc.Load (path);
		}
		
		foreach(XmlNode root in doc.ChildNodes)
		{
			if(root.Name == "store")
			{
				// First pass: counts the tab elements to size the outer products array and applies
				// the optional available, new and main flags. Each flag is true only for the exact
				// text "true".
				int nr_categories = 0;
				foreach(XmlNode node in root.ChildNodes)
				{
					if(node.Name == "tab")
					{
						// Each tab element needs a name attribute. Unknown names map to the lives
						// tab through GetTab.
						int tab = GetTab(node.Attributes.GetNamedItem("name").Value);
						if(node.Attributes.GetNamedItem("available") != null)
							available[tab] = node.Attributes.GetNamedItem("available").Value == "true";
						if(node.Attributes.GetNamedItem("new") != null)
							new_tab[tab] = node.Attributes.GetNamedItem("new").Value == "true";
						if(node.Attributes.GetNamedItem("main") != null)
							main[tab] = node.Attributes.GetNamedItem("main").Value == "true";
						nr_categories++;
					}
				}
				
				products = new InAppPurchase.Product[nr_categories][];
				
				// Second pass: for each tab, counts the product elements to size the row, then
				// fills it in document order. A tab with no products gets a null row.
				foreach(XmlNode node in root.ChildNodes)
				{
					if(node.Name == "tab")
					{
						int tab = GetTab(node.Attributes.GetNamedItem("name").Value);
						int count = 0;
						foreach(XmlNode prod in node.ChildNodes)
						{
							if(prod.Name == "product")
							{
								count ++;
							}
						}
						
						if(count > 0)
						{
							products[tab] = new InAppPurchase.Product[count];
						}
						else
						{
							products[tab] = null;
						}
						count = 0;
						
						foreach(XmlNode prod in node.ChildNodes)
						{
							if(prod.Name == "product")
							{
								// Each product element must carry name, popular, best_value and
								// sale attributes, because their values are read without null
								// checks.
								InAppPurchase.Product product = Singleton<InAppPurchase>.Instance.GetProductForName(prod.Attributes.GetNamedItem("name").Value);
								products[tab][count] = product;
								count ++;
								
								popular[(int)product] = prod.Attributes.GetNamedItem("popular").Value == "true";
								
								best_value[(int)product] = prod.Attributes.GetNamedItem("best_value").Value;
								int val = 0;
								// A numeric best_value above zero becomes the STORE_OFFER_EXTRA
								// text with %1 replaced, so "20" fills in 20. Zero or less gives
								// an empty string, meaning no badge. Non-numeric text is treated
								// as a localization key.
								if (int.TryParse(best_value[(int)product], out val))
								{
									if(val <= 0)
									{
										best_value[(int)product] = string.Empty;
									}
									else
									{
										string str = Locale.GetString("STORE_OFFER_EXTRA");
										str = str.Replace("%1", val.ToString());
										best_value[(int)product] = str;
									}
								}
								else
								{
									best_value[(int)product] = Locale.GetString(best_value[(int)product], true);
								}
								
								sale[(int)product] = prod.Attributes.GetNamedItem("sale").Value;
								// A numeric sale above zero gets a percent sign, so "30" becomes
								// "30%". Zero or less becomes empty. Non-numeric text is looked up
								// as a localization key.
								if (int.TryParse(sale[(int)product], out val))
								{
									if(val <= 0)
									{
										sale[(int)product] = string.Empty;
									}
									else
									{
										sale[(int)product] = sale[(int)product] + "%";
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
	/// Inits the strings.
	/// </summary>
	private void InitStrings()
	{
		// Long tab descriptions are always wrapped at 32. The short texts below use 32, or 16 for
		// the Chinese and Korean locales listed.
		tab_descriptions = new string[NR_TABS];
		tab_descriptions[TAB_LIVES] = Locale.GetWrappedString("STORE_DESCRIPTION_HEARTS",32);
		tab_descriptions[TAB_MOVES] = Locale.GetWrappedString("STORE_DESCRIPTION_PLUS_5_MOVES",32);
		tab_descriptions[TAB_MICE] = Locale.GetWrappedString("STORE_DESCRIPTION_MICE",32);
		tab_descriptions[TAB_SUBMENU] = Locale.GetWrappedString("POWER_UPS",32);
		tab_descriptions[TAB_BUTTERLY] = Locale.GetWrappedString("STORE_DESCRIPTION_BUTTERFLY",32);
		tab_descriptions[TAB_WISH_MAGIC] = Locale.GetWrappedString("STORE_DESCRIPTION_WAND",32);
		tab_descriptions[TAB_BUNDLES] = Locale.GetWrappedString("STORE_DESCRIPTION_BUNDLE",32);
		tab_descriptions[TAB_DUST] = Locale.GetWrappedString("STORE_DESCRIPTION_DUST",32);

		int num_lines = 32;
		if(Locale.currentLocale == "zh_CN" || Locale.currentLocale == "zh_TW" || Locale.currentLocale == "ko_KR")
		{
			num_lines = 16;
		}
		tab_short_descriptions = new string[NR_TABS];
		tab_short_descriptions[TAB_LIVES] = Locale.GetWrappedString("STORE_BUTTON_LIVES_DESCRIPTION", num_lines);
		tab_short_descriptions[TAB_MOVES] = Locale.GetWrappedString("STORE_BUTTON_MOVES_DESCRIPTION", num_lines);
		tab_short_descriptions[TAB_MICE] = Locale.GetWrappedString("STORE_BUTTON_MICE_DESCRIPTION", num_lines);
		// The submenu and bundles tabs have no short title or description, so their short-layout
		// fields show empty text.
		tab_short_descriptions[TAB_SUBMENU] = string.Empty;
		tab_short_descriptions[TAB_BUTTERLY] = Locale.GetWrappedString("STORE_BUTTON_BUTTERLY_DESCRIPTION", num_lines);
		tab_short_descriptions[TAB_WISH_MAGIC] = Locale.GetWrappedString("STORE_BUTTON_WANDS_DESCRIPTION", num_lines);
		tab_short_descriptions[TAB_BUNDLES] = string.Empty;
		tab_short_descriptions[TAB_DUST] = Locale.GetWrappedString(Locale.GetString("FAIRYDUST_ANYTHING"), num_lines);

		tab_short_titles = new string[NR_TABS];
		tab_short_titles[TAB_LIVES] = Locale.GetString("STORE_BUTTON_LIVES");
		tab_short_titles[TAB_MOVES] = Locale.GetString("STORE_BUTTON_MOVES");
		tab_short_titles[TAB_MICE] = Locale.GetString("STORE_BUTTON_MICE");
		tab_short_titles[TAB_SUBMENU] = string.Empty;
		tab_short_titles[TAB_BUTTERLY] = Locale.GetString("STORE_BUTTON_BUTTERLY");
		tab_short_titles[TAB_WISH_MAGIC] = Locale.GetString("STORE_BUTTON_WANDS");
		tab_short_titles[TAB_BUNDLES] = string.Empty;
		tab_short_titles[TAB_DUST] = Locale.GetString("STORE_FAIRYDUST");
	}

	/// <summary>
	/// Sets the submenu.
	/// </summary>
	public void SetSubmenu()
	{
		// Each submenu button opens a new store menu on its category tab. The current dustCounter
		// is handed to that menu, so its dust effects fly to the same counter.
		submenu.SetActive (true);
		
		submenu_buttons [BUTTON_MOVES].OnPress = () =>
		{
			StoreMenu store = UIManager.Instance.ShowStoreMenu(null, TAB_MOVES, false);
			if(store != null)
			{
				store.dustCounter = dustCounter;
			}
		};
		
		submenu_buttons [BUTTON_MICE].OnPress = () =>
		{
			StoreMenu store = UIManager.Instance.ShowStoreMenu(null, TAB_MICE, false);
			if(store != null)
			{
				store.dustCounter = dustCounter;
			}
		};
		
		submenu_buttons [BUTTON_BUTTERFLIES].OnPress = () =>
		{
			StoreMenu store = UIManager.Instance.ShowStoreMenu(null, TAB_BUTTERLY, false);
			if(store != null)
			{
				store.dustCounter = dustCounter;
			}
		};
		
		submenu_buttons [BUTTON_WANDS].OnPress = () =>
		{
			StoreMenu store = UIManager.Instance.ShowStoreMenu(null, TAB_WISH_MAGIC, false);
			if(store != null)
			{
				store.dustCounter = dustCounter;
			}
		};
		
		submenu_buttons [BUTTON_HEARTS].OnPress = () =>
		{
			StoreMenu store = UIManager.Instance.ShowStoreMenu(null, TAB_LIVES, false);
			if(store != null)
			{
				store.dustCounter = dustCounter;
			}
		};

		// Button captions and descriptions are reset from localized strings each time the submenu
		// is set.
		submenu_buttons [BUTTON_MOVES].gameObject.transform.Find("Text").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_MOVES");
		submenu_buttons [BUTTON_MOVES].gameObject.transform.Find("Description").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_MOVES_DESCRIPTION");
		submenu_buttons [BUTTON_MICE].gameObject.transform.Find("Text").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_MICE");
		submenu_buttons [BUTTON_MICE].gameObject.transform.Find("Description").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_MICE_DESCRIPTION");
		submenu_buttons [BUTTON_BUTTERFLIES].gameObject.transform.Find("Text").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_BUTTERLY");
		submenu_buttons [BUTTON_BUTTERFLIES].gameObject.transform.Find("Description").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_BUTTERLY_DESCRIPTION");
		submenu_buttons [BUTTON_WANDS].gameObject.transform.Find("Text").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_WANDS");
		submenu_buttons [BUTTON_WANDS].gameObject.transform.Find("Description").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_WANDS_DESCRIPTION");
		submenu_buttons [BUTTON_HEARTS].gameObject.transform.Find("Text").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_LIVES");
		submenu_buttons [BUTTON_HEARTS].gameObject.transform.Find("Description").gameObject.GetComponent<TextMesh>().text = Locale.GetString("STORE_BUTTON_LIVES_DESCRIPTION");
	}

	/// <summary>
	/// Sets a bundle.
	/// </summary>
	/// <returns><c>true</c>, if bundle was set, <c>false</c> otherwise.</returns>
	/// <param name="tab_products">Tab products.</param>
	public bool SetBundles(InAppPurchase.Product[] tab_products)
	{
		int bundle = 0;
		bool found = false;

		// Scrolling and masks are switched off first and turned on again below only when at least
		// 3 bundles are shown.
		scroll = false;
		upMask.SetActive (false);
		downMask.SetActive (false);

		int count = 0;

		for (int i = 0; i<tab_products.Length; i++)
		{
			InAppPurchase.Product product = tab_products[i];
			
			// Unavailable products are skipped without taking a card, so the available bundles
			// fill the cards in order from 0.
			if(IsAvailable(product))
			{
				store_bundles[bundle].product = product;
				store_bundles[bundle].gameObject.SetActive(true);
				store_bundles[bundle].button.SetProduct(product);
				store_bundles[bundle].button.store = this;
				string price = GetProductPrice(product);
				store_bundles[bundle].button.SetText(price);
				store_bundles[bundle].title.text = GetProductName(product);

				
				store_bundles[bundle].SetIcons(PurchaseConsumer.Instance.product2GameItems[(int)product]);
				
				store_bundles[bundle].button.buttonText.fontSize = 54;
				store_bundles[bundle].button.buttonText.gameObject.transform.localPosition = new Vector3(0, 0, -2);
				
				// A sale badge replaces the popular, best-value and two-in-one badges. Those three
				// are shown only when the product has no sale text.
				if(GetSale(product) != string.Empty)
				{
					store_bundles[bundle].button.SetSale(GetSale(product));
					store_bundles[bundle].button.SetPopular(false);
					store_bundles[bundle].button.SetValue(string.Empty);
					store_bundles[bundle].button.SetTwoInOne(false);
				}
				else
				{
					store_bundles[bundle].button.SetSale(string.Empty);
					store_bundles[bundle].button.SetPopular(IsPopular(product));
					store_bundles[bundle].button.SetValue(GetBestValue(product));
					store_bundles[bundle].button.SetTwoInOne(IsTwoInOne(product));
				}
				
				if(IsDustPriced(product))
				{
					store_bundles[bundle].button.dust_bag.enabled = true;
					store_bundles[bundle].button.fx.SetActive (true);

					// Bundle cards place the dust bag at a fixed offset of 0.97 right of the price
					// text, unlike product buttons, which use the text's rendered width.
					float dust_posx = store_bundles[bundle].button.buttonText.transform.localPosition.x + 0.55f + 0.42f;
					store_bundles[bundle].button.dust_bag.transform.localPosition = new Vector3(
						dust_posx,
						store_bundles[bundle].button.dust_bag.transform.localPosition.y,
						store_bundles[bundle].button.dust_bag.transform.localPosition.z);
				}
				else
				{
					store_bundles[bundle].button.dust_bag.enabled = false;
					store_bundles[bundle].button.fx.SetActive(false);
				}
				
				found = true;
				bundle ++;
				count ++;
			}
		}

		if (count >= 3) 
		{
			scroll = true;

			upMask.SetActive (true);
			downMask.SetActive (true);
		}

		// Without scrolling, every card, used or hidden, returns to its position from Awake,
		// undoing any earlier scroll offset.
		if (!scroll) {
			for (int i = 0; i< store_bundles.Length; i++) {
				store_bundles[i].transform.localPosition = bundles_pos[i];
			}
		}

		return found;
	}
	#endregion
	/// <summary>
	/// Sets the tab.
	/// </summary>
	/// <param name="tab">Tab.</param>
	public void SetTab(int tab)
	{
		// An unavailable tab is replaced by the lowest-numbered available tab. If none is
		// available, the requested index is kept.
		if(IsAvailable(tab) == false)
		{
			for(int i = 0; i< NR_TABS; i++)
			{
				if(IsAvailable(i))
				{
					tab = i;
					break;
				}
			}
		}
		// The dust tab needs in-app purchases enabled (except in the tutorial) and a received
		// product list. If either is missing, a timed message is shown that closes the store, and
		// the tab stays at current_tab.
		if(tab == TAB_DUST)
		{
			if(InAppPurchase.Instance.IsInAppPurchaseEnabled() == false && tutorial == false)
			{
				// While the flag is set, a repeated request returns here before any tab or content
				// state changes.
				if(showingTimedMessage)
					return;
				showingTimedMessage = true;
				UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22), 
			                                    () => { Close(); });

				tab = current_tab;
			}
			else
			{
				if (! InAppPurchase.Instance.IsProductListReceived())
				{
					if(showingTimedMessage)
						return;
					showingTimedMessage = true;
					UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), 
					                                    () => { Close(); });
					
					tab = current_tab;
				}
			}
		}

		for(int i = 0; i< tab_buttons.Length; i++)
		{
			if(IsAvailable(i) && tab_buttons[i] != null)
			{
				// The selected tab button is pressed down and moved 0.3 left of the shared
				// x_tab_position; the others are raised and put back on that x.
				if(i == tab)
				{
					tab_buttons[i].SetState(UIDualStateButton.State.Down);
					tab_buttons[i].transform.localPosition = new Vector3(x_tab_position - 0.3f, 
					                                                     tab_buttons[i].transform.localPosition.y, 
					                                                     tab_buttons[i].transform.localPosition.z);
				}
				else
				{
					if(tab_buttons[i] != null)
					{
						tab_buttons[i].SetState(UIDualStateButton.State.Up);
						tab_buttons[i].transform.localPosition = new Vector3(x_tab_position, 
						                                                     tab_buttons[i].transform.localPosition.y, 
						                                                     tab_buttons[i].transform.localPosition.z);
					}
				}
			}
		}
		
		current_tab = tab;
		InAppPurchase.Product[] tab_products = products[tab];

		// The tab-less layout shows the short title and description in place of the store title
		// and long description.
		if(hide_tabs)
		{
			store_text.gameObject.SetActive(false);
			description_text.gameObject.SetActive(false);
			
			short_description_text.gameObject.SetActive(true);
			short_title_text.gameObject.SetActive(true);
			short_description_text.text = tab_short_descriptions[tab];
			short_title_text.text = tab_short_titles[tab];
		}
		else
		{
			description_text.text = tab_descriptions[tab];
			store_text.gameObject.SetActive(true);
			description_text.gameObject.SetActive(false);
			
			short_description_text.gameObject.SetActive(false);
			short_title_text.gameObject.SetActive(false);
		}

		// Line spacing of the long description depends on locale: 1.1 for Korean and Japanese, 0.9
		// for any locale starting with "zh", and 0.7 otherwise.
		if(Locale.currentLocale == "ko_KR" || 
		   Locale.currentLocale == "ja_JP")
		{
			description_text.lineSpacing = 1.1f;
		}
		else if (Locale.currentLocale.StartsWith("zh")) 
		{
			description_text.lineSpacing = 0.9f;
		}
		else
		{
			description_text.lineSpacing = 0.7f;
		}

		// All cards, buttons, icons and the submenu are hidden first, so only what this tab fills
		// in below stays visible.
		for(int i = 0; i < store_bundles.Length; i++)
		{
			store_bundles[i].gameObject.SetActive(false);
		}
		for(int i = 0; i < store_buttons.Length; i++)
		{
			store_buttons[i].gameObject.SetActive(false);
		}
		for(int i = 0; i< store_icons.Length; i++)
		{
			store_icons[i].gameObject.SetActive(false);
		}
		submenu.SetActive (false);

		int button_slot = 0;
		bool found = false;
		bool predefined = false;
		bool bundle = false;

		// check if we have a predefined category
		if (tab_products == null) 
		{
			predefined = true;
		}
		else
		{
			for(int i = 0; i < tab_products.Length; i++)
			{
				InAppPurchase.Product product = tab_products[i];
				
				if(PurchaseConsumer.Instance.product2GameItems [(int)product].itemsCount.Length > 1)
				{
					bundle = true;
				}
			}
		}

		// predefined categories don't use IAP, we do it local
		if (predefined) 
		{
			scroll = false;
			upMask.SetActive (false);
			downMask.SetActive (false);
			SetSubmenu();
			found = true;

		} 
		// type bundle
		else if(bundle)
		{
			found = SetBundles(tab_products);
		} 
		// regular type IAP
		else
		{
			scroll = false;
			upMask.SetActive (false);
			downMask.SetActive (false);

			for(int i = 0; i < tab_products.Length; i++)
			{
				InAppPurchase.Product product = tab_products[i];
				
				// Unavailable products are skipped, so available products fill button and icon
				// slots 0, 1, 2 in order. Each button is linked to the icon in the same slot.
				if(IsAvailable(product))
				{
					store_buttons[button_slot].icons.Clear();
					store_buttons[button_slot].icons.Add(store_icons[button_slot].gameObject.transform);
					store_buttons[button_slot].gameObject.SetActive(true);
					store_buttons[button_slot].SetProduct(product);
					store_buttons[button_slot].store = this;
					string price = GetProductPrice(product);
					store_buttons[button_slot].SetText(price);
					
					// Prices longer than 6 characters get a smaller font: "12.99" (5 characters)
					// stays at 54, while "1 299,00" (8 characters) drops to 36.
					if(price.Length > 6)
					{
						store_buttons[button_slot].buttonText.fontSize = 36;
					}
					else
					{
						store_buttons[button_slot].buttonText.fontSize = 54;
					}
					
					store_buttons[button_slot].buttonText.gameObject.transform.localPosition = new Vector3(0, 0, -2);
					
					if(GetSale(product) != string.Empty)
					{
						store_buttons[button_slot].SetSale(GetSale(product));
						store_buttons[button_slot].SetPopular(false);
						store_buttons[button_slot].SetValue(string.Empty);
						store_buttons[button_slot].SetTwoInOne(false);
					}
					else
					{
						store_buttons[button_slot].SetSale(string.Empty);
						store_buttons[button_slot].SetPopular(IsPopular(product));
						store_buttons[button_slot].SetValue(GetBestValue(product));
						store_buttons[button_slot].SetTwoInOne(IsTwoInOne(product));
					}
					
					store_icons[button_slot].gameObject.SetActive(true);
					store_icons[button_slot].SetSprite(GetProductIcon(product));
					store_icons[button_slot].SetBackSprite(GetBackProductIcon(product));
					store_icons[button_slot].SetSale(GetSale(product));
					store_icons[button_slot].SetTwoInOne(IsTwoInOne(product));
					store_icons[button_slot].SetQuantity(GetProductQuantity(product));
					store_icons[button_slot].SetBestValue(GetBestValue(product) != string.Empty);
					store_icons[button_slot].SetSparks();
					if(IsDustPriced(product))
					{
						store_buttons[button_slot].dust_bag.enabled = true;
						store_buttons[button_slot].fx.SetActive (true);
						// The dust bag is placed just right of the price text: text x plus its
						// rendered width plus 0.42.
						float dust_posx = store_buttons[button_slot].buttonText.transform.localPosition.x + 
							store_buttons[button_slot].buttonText.GetComponent<Renderer> ().bounds.size.x + 0.42f;
						store_buttons[button_slot].dust_bag.transform.localPosition = new Vector3(
							dust_posx,
							store_buttons[button_slot].dust_bag.transform.localPosition.y,
							store_buttons[button_slot].dust_bag.transform.localPosition.z);

						store_icons[button_slot].SetDustScale();
					}
					else
					{
						store_buttons[button_slot].dust_bag.enabled = false;
						store_buttons[button_slot].fx.SetActive(false);
						store_icons[button_slot].SetMoneyScale();
					}
					
					found = true;
					button_slot ++;
				}
			}
		}

		// When no product could be shown, the description text shows the store-disabled message.
		if (!found) {
			description_text.text = Locale.GetWrappedString("STORE_DISABLED_TITLE", 32);
		}

		// change the fonts if needed
		Locale.SetFonts (gameObject);
	}


	/// <summary>
	/// Gets the power up tab.
	/// </summary>
	/// <returns>The power up tab.</returns>
	/// <param name="powerupId">Powerup identifier.</param>
	public int GetPowerUpTab(Powerup.Types powerupId)
	{
		// Maps a powerup to the store tab that sells it. Any type not listed goes to the bundles
		// tab.
		switch (powerupId) {
		case Powerup.Types.AddMoves:
			return TAB_MOVES;
		case Powerup.Types.Gus:
		case Powerup.Types.Jacqueline:
		case Powerup.Types.Matilda:
		case Powerup.Types.Teddy:
		case Powerup.Types.Sword:
		case Powerup.Types.CoatOfArms:
		case Powerup.Types.Arrows:
		case Powerup.Types.Pumpkin:
			return TAB_MICE;
		case Powerup.Types.WishMagicTile:
			return TAB_WISH_MAGIC;
		case Powerup.Types.ButterflyTile:
			return TAB_BUTTERLY;
		}
		return TAB_BUNDLES;
	}

	/// <summary>
	/// Gets the tab.
	/// </summary>
	/// <returns>The tab.</returns>
	/// <param name="tab_name">Tab name.</param>
	public int GetTab(string tab_name)
	{
		// Maps the tab names used in the XML config to tab constants. Unknown names fall back to
		// the lives tab.
		switch (tab_name) {
		case "lives": return TAB_LIVES;
		case "mice": return TAB_MICE;
		case "wands": return TAB_WISH_MAGIC;
		case "butterflies": return TAB_BUTTERLY;
		case "moves": return TAB_MOVES;
		case "submenu": return TAB_SUBMENU;
		case "bundles": return TAB_BUNDLES;
		case "dust": return TAB_DUST;
		}
		return TAB_LIVES;
	}

	public override void ScaleToScreen ()
	{
		// Recomputed only when the screen size changes. The camera sync at the end runs every
		// call.
		if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height) {
			float refWidth, refHeight;
			
			// Landscape wider than 1.4:1 uses the wide reference size. Portrait chooses by aspect
			// ratio, and the 0.73 check runs after the 0.65 one, so it wins for ratios of 0.73 and
			// above.
			if(Screen.width > Screen.height)
			{
				refWidth = 16.5888f;
				refHeight = 12.44160f;
				if((float)Screen.width / (float)Screen.height <= 1.4f)
				{
					refWidth = referenceWidth;
					refHeight = referenceHeight;
				}
			}
			else
			{
				refWidth = 10.368f;
				refHeight = referenceHeight;
				if((float)Screen.width / (float)Screen.height >= 0.65f)
				{
					refWidth = 11.75040f;
					refHeight = 15.66720f;
				}
				if((float)Screen.width / (float)Screen.height >= 0.73f)
				{
					refWidth = referenceHeight;
					refHeight = referenceWidth;
				}
			}
			
			float f_camHeight = Camera.main.orthographicSize * 2;
			float f_camWidth = f_camHeight/Screen.height*Screen.width;
			
			float f_ratioWidth = f_camWidth / refWidth;
			float f_ratioHeight = f_camHeight / refHeight;
			// The smaller ratio keeps the whole window on screen. For example, 1920x1080 with
			// orthographic size 5 gives a camera of 17.78 by 10. The ratios are then 17.78/16.5888
			// ≈ 1.07 and 10/12.4416 ≈ 0.80, so the scale is 0.80.
			float f_ratio = f_ratioWidth < f_ratioHeight ? f_ratioWidth : f_ratioHeight; // use the smallest value
			
			transform.localScale = new Vector3(f_ratio, f_ratio, 1);

			x_scale = transform.localScale.x;
			y_scale = transform.localScale.y;

			// Old sizes of -1 mark the first scaling. If scale is set, the window starts at one
			// tenth size and tweens up to full size.
			if(oldScreenWidth == -1 && oldScreenHeight == -1)
			{
				if(scale)
				{
					transform.localScale = new Vector3(x_scale / 10, y_scale / 10, 1);
					iTween.ScaleTo(gameObject, new Vector3(x_scale, y_scale, 1), transitionInTime);
				}
			}

			if(hide_tabs)
			{
				transform.position = new Vector3 (0f, transform.position.y, transform.position.z);
			}
			else
			{
				// With tabs shown, the window is shifted right in proportion to its scale, for
				// example x = 1.0 at scale 0.9. Without tabs it is centred.
				transform.position = new Vector3 (x_scale / 0.9f, transform.position.y, transform.position.z);
			}
			
			ScaleDimMask ();
			
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
		// The scroll camera copies the main camera's size and position so the bundle content lines
		// up with the rest of the window.
		if (scrollCamera != null) {
			scrollCamera.orthographicSize = Camera.main.orthographicSize;
			scrollCamera.transform.position = Camera.main.transform.position;
		}
	}

	protected override void OnDestroy()
	{
		// Sprite references are dropped before the base teardown.
		for(int i = 0;  i <  productIcons.Length; i ++)
		{
			productIcons[i] = null;
		}
		for(int i = 0;  i <  dustIcons.Length; i ++)
		{
			dustIcons[i] = null;
		}
		back_icon = null;

		base.OnDestroy ();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		dimMask.transform.position = new Vector3 (0, 0, dimMask.transform.position.z);

		// The dust-gain effect plays only when the dust tab exists, tabs are shown, the window is
		// on top or in the tutorial, and the gain happens outside the tutorial. In every other
		// case dust is just re-synced.
		if(IsAvailable(TAB_DUST) && !hide_tabs && (tutorial || onTop))
		{
			if(dust != UserData.Instance.GetFairyDust())
			{
				if(dust < UserData.Instance.GetFairyDust() && tutorial == false)
				{
					dust = UserData.Instance.GetFairyDust();

                    StartCoroutine(BuyStuff(gameObject, null));
				}
				else
				{
					dust = UserData.Instance.GetFairyDust();
				}
			}
		}
		else
		{
			if(dust != UserData.Instance.GetFairyDust())
			{
				dust = UserData.Instance.GetFairyDust();
			}
		}

		// Pays out a pending dust purchase once enough dust is held. For example, a target of 50
		// with dust rising from 30 to 60 grants the product, deducts 50 and leaves 10.
		if(must_have_dust > 0 && dust >= must_have_dust)
		{
			if(must_have_product != InAppPurchase.Product.invalid)
			{
				PurchaseConsumer.Instance.AddProductsToGame(must_have_product);
				UserData.Instance.AddFairyDust(-must_have_dust);
				Analytics.LogEventInAppCurrencyAction(must_have_product, -must_have_dust, null, null, null, -1);
				UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32));
				must_have_product = InAppPurchase.Product.invalid;
			}
			// The target is cleared even when no product was set, so this check fires once per
			// target.
			must_have_dust = 0;
			if(close_on_enough_dust)
			{
				Close();
			}
		}

		// If any visible bundle card shows a product that is no longer available, the bundles tab
		// is rebuilt through the faded SwitchTab path.
		if(current_tab == TAB_BUNDLES)
		{
			bool found_bad = false;
			for(int i = 0; i < store_bundles.Length; i ++)
			{
				if(store_bundles[i].gameObject.activeInHierarchy)
				{
					if(IsAvailable(store_bundles[i].product) == false)
					{
						found_bad = true;
						break;
					}
				}
			}

			if(found_bad)
			{
				SwitchTab(TAB_BUNDLES);
			}
		}

		// In the tutorial, scrolling, base window input and the powerup auto-close are all
		// skipped.
		if (tutorial)
			return;

		if(current_tab == TAB_BUNDLES)
		{
			UpdateScroll ();
		}

		base.Update ();

		// Closes the store once the awaited powerup is owned, but only when the opener asked to
		// close when enough is bought.
		if(powerupId != Powerup.Types.Count && close_on_enough_dust)
		{
			if(PowerupManager.Instance.GetPowerupCount(powerupId) > 0)
			{
				Close();
			}
		}
	}

	public override void Close ()
	{
		// Pending-purchase and auto-close state is reset before the base close, so a reused window
		// does not pay out or close on its own later.
		Analytics.LogGameActionCurrencyTutorial("4_exit_from_purchase");
		must_have_dust = 0;
		switch_tab = -1;
		close_on_enough_dust = false;
		base.Close ();
	}


	/// <summary>
	/// Updates the scroll.
	/// </summary>
	public void UpdateScroll()
	{
		if (!scroll) {
			return;
		}

		// A touch-down records the start point and sets a fast decay. Later drag events add their
		// vertical movement to the velocity and are consumed so other UI does not also react.
		UIInputEvent ev = UIInputManager.Instance.GetDownEvent ();
		if (ev != null) {
			lastTouchPos = Camera.main.ScreenToWorldPoint(ev.position);
			dragSpeed = 4.0f;
		} 
		else 
		{
			ev = UIInputManager.Instance.GetDragEvent ();
			if (ev != null) {
				Vector3 dir = Camera.main.ScreenToWorldPoint(ev.position) - lastTouchPos;
				lastTouchPos = Camera.main.ScreenToWorldPoint(ev.position);

				// Movements of 0.015 or less are ignored. Otherwise, the old velocity keeps 30%
				// weight, so deltaY 0.1 with a drag of 0.05 becomes 0.08.
				if (Mathf.Abs (dir.y) > 0.015f) {
					deltaY = deltaY * 0.3f + dir.y;
					dragSpeed = 1.0f;
				}
				UIInputManager.Instance.ConsumeEvent (ev);
			}
		}


		// Upward scroll is tried on card 1 first. If that would lift it above card 0's original y,
		// the move is cancelled; otherwise every card moves by deltaY.
		if (deltaY > 0) {
			Vector3 oldPos = Vector3.zero + store_bundles [1].transform.localPosition;
			store_bundles [1].transform.localPosition = new Vector3 (store_bundles [1].transform.localPosition.x, store_bundles [1].transform.localPosition.y + deltaY, store_bundles [1].transform.localPosition.z);
			if(store_bundles[1].transform.localPosition.y > bundles_pos[0].y)
			{
				store_bundles [1].transform.localPosition = oldPos;
			}
			else
			{
				store_bundles [1].transform.localPosition = oldPos;
				for (int i = 0; i< store_bundles.Length; i++) {
					store_bundles[i].transform.localPosition = new Vector3 (store_bundles[i].transform.localPosition.x, store_bundles[i].transform.localPosition.y + deltaY, store_bundles[i].transform.localPosition.z);
				}
			}
		}

		// Downward scroll is tried on card 0. If that would drop it below its original y, the move
		// is cancelled; otherwise every card moves.
		if (deltaY < 0) {
			Vector3 oldPos = Vector3.zero + store_bundles [0].transform.localPosition;
			store_bundles [0].transform.localPosition = new Vector3 (store_bundles [0].transform.localPosition.x, store_bundles [0].transform.localPosition.y + deltaY, store_bundles [0].transform.localPosition.z);
			if(store_bundles[0].transform.localPosition.y < bundles_pos[0].y)
			{
				store_bundles [0].transform.localPosition = oldPos;
			}
			else
			{
				store_bundles [0].transform.localPosition = oldPos;
				for (int i = 0; i< store_bundles.Length; i++) {
					store_bundles[i].transform.localPosition = new Vector3 (store_bundles[i].transform.localPosition.x, store_bundles[i].transform.localPosition.y + deltaY, store_bundles[i].transform.localPosition.z);
				}
			}
		}

		// Velocity decays toward zero each frame. At 60 fps with dragSpeed 1, t is about 0.033, so
		// deltaY loses about 3% per frame; after a touch-down, with dragSpeed 4, it loses about
		// 13%.
		deltaY = Mathf.Lerp (deltaY, 0.0f, Time.deltaTime * 2f * dragSpeed);
	}

    #region tutorial

    /// <summary>
    /// Plays a dust burst that flies from the icon toward the dust counter, using the first of the
    /// three effect objects that is not active. When all three are busy, or there is no counter,
    /// nothing plays.
    /// </summary>
    private IEnumerator BuyStuff(GameObject icon, Action<Vector3> act = null)
    {
        if (dustCounter != null)
        { 
            GameObject dust_effect = dustEffect1;
            if (dust_effect.activeInHierarchy)
            {
                dust_effect = dustEffect2;
            }
            if (dust_effect.activeInHierarchy)
            {
                dust_effect = dustEffect3;
            }

            if (!dust_effect.activeInHierarchy)
            {
                // The effect is moved 10 units toward the camera so it draws in front of the
                // store. The explosion radius follows the window's world scale.
                dust_effect.transform.position = icon.transform.position + Vector3.back * 10;
                dust_effect.SetActive(true);
                dustCounter.transform.gameObject.GetComponentInChildren<DustContainer>().updateInterval = .09f;
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().explosionRadius = 3 * transform.lossyScale.x;
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().duration = 1.5f;
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().bigMassObjectPosition = dustCounter.transform.position;
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().bigMassObjectPosition.z = dustCounter.transform.position.z;
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().Explode();
                // The callback is attached to the effect's hit-target event; AddTutorialDust uses
                // it to grant dust on arrival.
                dust_effect.transform.GetComponent<ExplodeWithGravityPull>().OnHitTarget += act;

                myTween.Instance.Activate(dust_effect, false, 4);
                AudioManager.Instance.PlaySfx(AudioManager.SoundList.dust_float);
            }
        }
        // The coroutine ends 0.5 s after starting the effect; it does not wait for the flight to
        // finish.
        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
	/// Adds the tutorial dust.
	/// </summary>
	public void AddTutorialDust()
    {
        StartCoroutine(BuyStuff(gameObject, OnAddDustEffect));
    }

    private bool dust_added = false;

    private void OnAddDustEffect(Vector3 pos)
    {
        SpawnSmallFlash(SagaMenu.fairyDustButtonPosition);
        // dust_added limits the grant of 60 dust to once per store instance, even if the
        // hit-target event fires again. The flash still plays each time.
        if(!dust_added)
        {
            UserData.Instance.AddFairyDust(60);
            dust_added = true;
        }
    }

    public Transform changeEffect;

    /// <summary>
    /// Spawns small flash.
    /// </summary>
    /// <param name="pos">Position.</param>
    private void SpawnSmallFlash(Vector3 pos)
    {
        // Each flash is a new copy of changeEffect, moved 50 units toward the camera and destroyed
        // after 2 seconds.
        GameObject flash = ((GameObject)Instantiate(changeEffect.gameObject));
        pos.z -= 50;
        flash.transform.position = pos;
        flash.SetActive(true);
        myTween.Instance.ActivateParticleSystemDirect(flash);
        AudioManager.Instance.PlaySfx(AudioManager.SoundList.tile_fall_sfx[0]);
        Destroy(flash, 2);
    }

    /// <summary>
	/// Moves the effect.
	/// </summary>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public void MoveEffect(Transform start, Transform end, bool message = false)
	{
		// Builds a five-point spline. The repeated start and end points act as end controls, so
		// the effect begins and ends exactly on the two transforms. The middle point lifts the arc
		// 0.5 above the midpoint: start (0,0) and end (2,0) give (1,0.5).
		Vector3[] path = new Vector3[5];
		path [0] = start.position;
		path [1] = start.position;
		path [3] = end.position;
		path [4] = end.position;
		path [2] = (start.position + end.position)/2 + Vector3.up * 0.5f;
		
		GameObject dust_effect = dustEffect1;
		if(dust_effect.activeInHierarchy)
		{
			dust_effect = dustEffect2;
		}
		if(dust_effect.activeInHierarchy)
		{
			dust_effect = dustEffect3;
		}
		
		// When all three effect objects are busy, nothing moves.
		if(dust_effect.activeInHierarchy)
			return;
		
		dust_effect.transform.position = start.transform.position;
		dust_effect.SetActive(true);

		// After the 2-second flight the effect is deactivated, so it can be reused, and the
		// purchase-confirm message is shown if requested.
		LeanTween.moveSpline(dust_effect, path, 2).onComplete = () =>
		{
			dust_effect.SetActive(false);
			if(message)
			{
				UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32));
			}
		};
	}
        #endregion

    public void SetLayer(string layer)
	{
		this.gameObject.layer = LayerMask.NameToLayer (layer);

		// Passing true includes inactive children, so objects shown later already sit on the new
		// layer.
		Transform[] ts = this.gameObject.GetComponentsInChildren<Transform> (true);
		foreach (Transform t in ts) 
		{
			if(t == null)
				continue;
			t.gameObject.layer = LayerMask.NameToLayer (layer);
		}
	}

}

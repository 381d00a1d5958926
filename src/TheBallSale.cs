/*
 * Sale pop-up for one promo entry: Init sets the price label, chooses between the money and dust
 * sale art and hooks up the buy button, and the static BuyProduct runs the purchase. Money-priced
 * promos go to the platform store. Dust-priced promos are paid from the player's fairy dust; when
 * the player is short, a window to buy the missing dust opens, and its callback opens the store's
 * dust tab with the promo product set as must_have_product.
 */
using UnityEngine;

public class TheBallSale : UIInteractiveWindow
{
	PromoEntry promo;

	public TextMesh sale;

	public TextMesh title;
	public TextMesh subtitle;
	public TextMesh subtitle2;
	public TextMesh description;
	public TextMesh free;

	public UITextButton buyButton;

	public GameObject sale1;
	public GameObject sale2;

	public Transform saleBanner;

	protected override void Start()
	{
		base.Start();
		
		title.text = Locale.GetString("GO_TO_BALL");
		subtitle.text = Locale.GetString("ACCESS_LEVELS");
		subtitle2.text = Locale.GetString("PLAY_BLUE_DRESS");
		
		description.text = Locale.GetWrappedString("UNLOCK_BALL", 30);

		sale.text = Locale.GetString("SALE");
		free.text = Locale.GetString("FREE_TITLE");

		Singleton<myTween>.Instance.ActivateParticleSystemDirect(gameObject, false);
		Singleton<myTween>.Instance.ActivateParticleSystem(gameObject, true, 0.4f, 0.5f);
	}

	/// <summary>
	/// Must be called after creation to set the promo. For money prices, the label comes from the
	/// store once its product list has arrived and otherwise from the promo's own sale_button text;
	/// dust prices always come from PurchaseConsumer.
	/// </summary>
	public void Init(PromoEntry p)
	{
		promo = p;
		bool dollars = p.IsDolarsPriced();

		if(InAppPurchase.Instance.IsProductListReceived())
		{
			if(dollars)
			{
				buyButton.SetText(InAppPurchase.Instance.storeInformation.getProductFormattedPrice(promo.product));
			}
			else
			{
				buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(promo.product).ToString());
			}

		}
		else
		{
			if(dollars)
			{
				buyButton.SetText(promo.sale_button);
			}
			else
			{
				buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(promo.product).ToString());
			}
		}
		promo.SetLastView();
		buyButton.OnPress += BuyProduct;

		if(dollars)
		{
			sale1.SetActive(true);
			sale2.SetActive(false);
		}
		else
		{
			sale1.SetActive(false);
			sale2.SetActive(true);			
		}
		
		// If the product list has not yet arrived, a retrieval is started, and the label set above
		// stays as the fallback text.
		if(!InAppPurchase.Instance.IsProductListReceived())
		{
			InAppPurchase.Instance.RetrieveProductList();
		}
		PurchaseConsumer.Instance.LoadProducts();

		saleBanner.gameObject.SetActive(dollars);
	}


	/// <summary>
	/// Instance handler that buys the stored promo and then closes the window whether or not the
	/// purchase went through.
	/// </summary>
	public void BuyProduct()
	{
		BuyProduct(promo);
		Close();
	}

	/// <summary>
	/// The checks run in order: no network, purchases disabled, or product list not received each
	/// show a timed message and stop.
	/// </summary>
	public static void BuyProduct(PromoEntry p)
	{
		GlobalVars.restore = false;
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32),
				null, "DimingMask", 0, duration:3f);
			return;
		}
		
		if(!InAppPurchase.Instance.IsInAppPurchaseEnabled())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22),
				null, "DimingMask", 0, duration:3f);
			return;
		}
		
		if(!InAppPurchase.Instance.IsProductListReceived())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32),
				null, "DimingMask", 0, duration:3f);
			return;
		}
		
		// A money purchase shows a waiting message for 4 seconds and hands off to the platform
		// store.
		if(p.IsDolarsPriced())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_WAITING_TEXT", 22),
				null, "Default", 0, duration:4f);
			InAppPurchase.Instance.PurchaseProduct(p.product);
		}
		else
		{
			GlobalVars.restore = false;
			
			int dustPrice = PurchaseConsumer.Instance.GetDustPrice(p.product);
			// For example, a price of 120 with 50 dust held opens the dust window for the missing
			// 70. Its callback re-runs the three checks, then opens the dust tab with the full
			// price of 120 and sets the promo product as must_have_product.
			if(dustPrice > UserData.Instance.GetFairyDust())
			{
				Singleton<UIManager>.Instance.ShowPurchaseDustWindow(dustPrice - UserData.Instance.GetFairyDust(), null, () =>
				                                                     {
					if(Application.internetReachability == NetworkReachability.NotReachable)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32),
							null, "DimingMask", 0, duration:3f);
						return;
					}
					
					if(!InAppPurchase.Instance.IsInAppPurchaseEnabled())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22),
							null, "DimingMask", 0, duration:3f);
						return;
					}
					
					if(!InAppPurchase.Instance.IsProductListReceived())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32),
							null, "DimingMask", 0, duration:3f);
						return;
					}

					StoreMenu store_menu = Singleton<UIManager>.Instance.ShowStoreMenu(null, StoreMenu.TAB_DUST, false, dustPrice);
					if(store_menu != null)
					{
						store_menu.must_have_product = p.product;
					}
				});
			}
			else
			{
				// With enough dust, the product is granted, the price is deducted and logged as a
				// negative amount, and a confirmation is shown.
				PurchaseConsumer.Instance.AddProductsToGame(p.product);
				UserData.Instance.AddFairyDust(-1 * dustPrice);
				Analytics.LogEventInAppCurrencyAction(p.product, -1 * dustPrice);
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32),
					null, "DimingMask", 0, duration:3f);
			}
		}
	}
	
	/// <summary>
	/// The size check is read before the base call, so the 15% landscape shrink happens only on an
	/// actual size change.
	/// </summary>
	public override void ScaleToScreen()
	{
		bool firstTime = oldScreenWidth != Screen.width || oldScreenHeight != Screen.height;
		base.ScaleToScreen();
		if(firstTime && Screen.width > Screen.height)
		{
			transform.localScale *= 0.85f;
		}
	}
}

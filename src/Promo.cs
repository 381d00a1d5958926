/*
 * Shows a sale promotion for a PromoEntry and buys it when the buy button is pressed. Init must be
 * called after creation: it fills the texts, picks the price label and the visual set (bag for
 * fairy-dust prices, sale graphics for real-money prices), records the view and starts loading
 * product data. The static BuyProduct checks connectivity, in-app purchase availability and the
 * product list in that order, then either starts a store purchase or spends fairy dust. Without
 * enough dust it opens the dust window for the shortfall and, from its callback, the store's dust
 * tab.
 */
using System;
using UnityEngine;

public class Promo : UIInteractiveWindow
{
	private PromoEntry promo;

	public TextMesh sale;

	public TextMesh unlock;

	public TextMesh limited;

	public TextMesh power_up;

	public TextMesh play_fgm;

	public TextMesh free_plus;

	public UITextButton buyButton;

	public GameObject bag;

	public GameObject sale1;

	public GameObject sale2;

	protected override void Start()
	{
		base.Start();
	}

	public void Init(PromoEntry p)
	{
		this.promo = p;
		this.unlock.text = this.promo.sale_title;
		this.sale.text = Locale.GetString("SALE");
		this.limited.text = Locale.GetString("LIMITED_SALE");
		this.play_fgm.text = Locale.GetWrappedString("PLAY_AS_FGM", 24, false);
		this.power_up.text = Locale.GetString("POWER_UP_CLONE");
		this.free_plus.text = Locale.GetString("FREE_TITLE");
		bool dollarPriced = p.IsDolarsPriced();
		// Price label: a real-money price shows the store's formatted price once the product list
		// has arrived and falls back to the promo's sale_button text before that; a dust price
		// always comes from PurchaseConsumer.
		if (InAppPurchase.Instance.IsProductListReceived())
		{
			if (dollarPriced)
			{
				this.buyButton.SetText(InAppPurchase.Instance.storeInformation.getProductFormattedPrice(this.promo.product));
			}
			else
			{
				this.buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(this.promo.product).ToString());
			}
		}
		else if (dollarPriced)
		{
			this.buyButton.SetText(this.promo.sale_button);
		}
		else
		{
			this.buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(this.promo.product).ToString());
		}
		this.promo.SetLastView();
		this.buyButton.OnPress += new Action(this.BuyProduct);
		if (dollarPriced)
		{
			this.bag.SetActive(false);
			this.sale1.SetActive(true);
			this.sale2.SetActive(true);
		}
		else
		{
			this.bag.SetActive(true);
			this.sale1.SetActive(false);
			this.sale2.SetActive(false);
		}
		// Requested only after the label has been set, so a label filled from the fallback stays
		// until Init runs again.
		if (!InAppPurchase.Instance.IsProductListReceived())
		{
			InAppPurchase.Instance.RetrieveProductList();
		}
		PurchaseConsumer.Instance.LoadProducts();
	}

	/// <summary>
	/// Closes the window straight after the purchase attempt, whether the purchase started, failed
	/// the checks or opened another window.
	/// </summary>
	public void BuyProduct()
	{
		Promo.BuyProduct(this.promo);
		this.Close();
	}

	public static void BuyProduct(PromoEntry p)
	{
		// Clears the shared restore flag that the options menu sets when restoring.
		GlobalVars.restore = false;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
		}
		else if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22, false), null, "DimingMask", 0, 3f);
		}
		else if (!InAppPurchase.Instance.IsProductListReceived())
		{
			// Even dust-priced promos stop here when the product list has not arrived.
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
		}
		else if (p.IsDolarsPriced())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_WAITING_TEXT", 22, false), null, "Default", 0, 4f);
			InAppPurchase.Instance.PurchaseProduct(p.product);
		}
		else
		{
			GlobalVars.restore = false;
			int price = PurchaseConsumer.Instance.GetDustPrice(p.product);
			if (price > UserData.Instance.GetFairyDust())
			{
				// Passes the shortfall, e.g. price 50 with 30 dust opens the window for 20; its
				// callback repeats the three checks before opening the store.
				Singleton<UIManager>.Instance.ShowPurchaseDustWindow(price - UserData.Instance.GetFairyDust(), null, delegate
				{
					if (Application.internetReachability == NetworkReachability.NotReachable)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
					}
					else if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22, false), null, "DimingMask", 0, 3f);
					}
					else if (!InAppPurchase.Instance.IsProductListReceived())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
					}
					else
					{
						StoreMenu storeMenu = Singleton<UIManager>.Instance.ShowStoreMenu(null, StoreMenu.TAB_DUST, false, price, true, true);
						if (storeMenu != null)
						{
							// Asks the opened dust tab to offer this promo's product.
							storeMenu.must_have_product = p.product;
						}
					}
				});
			}
			else
			{
				// Enough dust: grants the product, deducts the price, logs the spend as a negative
				// amount and shows a confirmation.
				PurchaseConsumer.Instance.AddProductsToGame(p.product);
				UserData.Instance.AddFairyDust(-price);
				Analytics.LogEventInAppCurrencyAction(p.product, -price, null, null, null, -1);
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32, false), null, "DimingMask", 0, 3f);
			}
		}
	}

	/// <summary>
	/// Same rule as the gift popup: an extra 0.85 shrink in landscape, only when the screen size
	/// differs from the stored one.
	/// </summary>
	public override void ScaleToScreen()
	{
		bool sizeChanged = this.oldScreenWidth != Screen.width || this.oldScreenHeight != Screen.height;
		base.ScaleToScreen();
		if (sizeChanged && Screen.width > Screen.height)
		{
			base.transform.localScale *= 0.85f;
		}
	}
}

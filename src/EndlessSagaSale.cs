/*
 * Offers the endless map as a promo bought either with money or with in-game dust, depending on
 * the promo's IsDolarsPriced. Start fills the fixed texts. Init must then be called with the promo
 * to set the price label, toggle the money or dust visuals and hook the buy button. The static
 * BuyProduct does the actual checks and purchase, and it works without a window instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndlessSagaSale : UIInteractiveWindow
{
    /// <summary>
    /// Set by Init and read by the instance BuyProduct, so Init has to run before the button is
    /// pressed.
    /// </summary>
    private PromoEntry promo;

    public TextMesh sale;
    public TextMesh title;
    public TextMesh subtitle;
    public TextMesh description;
    public TextMesh free;
    public UITextButton buyButton;

    public GameObject sale1;
    public GameObject sale2;

    public Transform saleBanner;

    protected override void Start()
    {
        base.Start();

        title.text = Locale.GetString("ENDLESS_MAP_TITLE");
        subtitle.text = Locale.GetString("ACCESS_LEVELS_ENDLESS");
        description.text = Locale.GetWrappedString("UNLOCK_ENDLESS", 30);
        sale.text = Locale.GetString("SALE");
        free.text = Locale.GetString("FREE_TITLE");

        Singleton<myTween>.Instance.ActivateParticleSystemDirect(gameObject, false);
        Singleton<myTween>.Instance.ActivateParticleSystem(gameObject, true, 0.4f, 0.5f);
    }

    public void Init(PromoEntry p)
    {
        promo = p;
        bool dolarsPriced = p.IsDolarsPriced();

        // Query store for new price
        if (InAppPurchase.Instance.IsProductListReceived())
        {
            // Money prices come from the store once its list has arrived, falling back to the
            // promo's own button text; dust prices always come from the local price table.
            if (dolarsPriced)
                buyButton.SetText(InAppPurchase.Instance.storeInformation.getProductFormattedPrice(promo.product));
            else
                buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(promo.product).ToString());
        }
        else
        {
            if (dolarsPriced)
                buyButton.SetText(promo.sale_button);
            else
                buyButton.SetText(PurchaseConsumer.Instance.GetDustPrice(promo.product).ToString());
        }

        // Records a view on the promo each time the window is initialised.
        promo.SetLastView();

        buyButton.OnPress += BuyProduct;

        if (dolarsPriced)
        {
            sale1.SetActive(true);
            sale2.SetActive(false);
        }
        else
        {
            sale1.SetActive(false);
            sale2.SetActive(true);
        }

        // Requests the product list if it is still missing, so that a later purchase attempt can
        // pass the list check.
        if (!InAppPurchase.Instance.IsProductListReceived())
            InAppPurchase.Instance.RetrieveProductList();

        PurchaseConsumer.Instance.LoadProducts();

        // The banner appears only for money-priced offers.
        saleBanner.gameObject.SetActive(dolarsPriced);
    }

    /// <summary>
    /// Runs the purchase flow and closes the window straight away, whatever that flow decided.
    /// </summary>
    public void BuyProduct()
    {
        BuyProduct(promo);
        Close();
    }

    /// <summary>
    /// Stops with a timed message when there is no network, in-app purchase is disabled or the
    /// product list is missing; these checks apply to dust offers too. Money offers go to the
    /// store. Dust offers are paid from the balance, or routed to buying more dust when the balance
    /// falls short.
    /// </summary>
    public static void BuyProduct(PromoEntry p)
    {
        GlobalVars.restore = false;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
            return;
        }

        if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22), null, "DimingMask", 0, 3.0f);
            return;
        }

        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
            return;
        }

        if (p.IsDolarsPriced()) // Buy with money
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_WAITING_TEXT", 22), null, "Default", 0, 4.0f);
            InAppPurchase.Instance.PurchaseProduct(p.product);
        }
        else // Use Dust
        {
            GlobalVars.restore = false;
            int price = PurchaseConsumer.Instance.GetDustPrice(p.product);
            if (price > UserData.Instance.GetFairyDust()) // Not enough dust
            {
                // Requests only the shortfall: a price of 50 with 30 dust asks for 20. The
                // callback repeats the three checks before opening the store.
                Singleton<UIManager>.Instance.ShowPurchaseDustWindow(price - UserData.Instance.GetFairyDust(), null,
                    new System.Action(delegate()
                    {
                        if (Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
                            return;
                        }

                        if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
                        {
                            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22), null, "DimingMask", 0, 3.0f);
                            return;
                        }

                        if (!InAppPurchase.Instance.IsProductListReceived())
                        {
                            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
                            return;
                        }

                        // Opens the dust tab sized to the price and tags the store menu with this
                        // promo's product.
                        var storeMenu = Singleton<UIManager>.Instance.ShowStoreMenu(null, StoreMenu.TAB_DUST, false, price, true, true);
                        if (storeMenu != null)
                            storeMenu.must_have_product = p.product;
                    }));
            }
            else
            {
                // The product is granted before the dust is deducted, and analytics records the
                // spend as a negative amount.
                PurchaseConsumer.Instance.AddProductsToGame(p.product);
                UserData.Instance.AddFairyDust(-1 * price);

                Analytics.LogEventInAppCurrencyAction(p.product, -1 * price);
                Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32), null, "DimingMask", 0, 3.0f);

            }
        }
    }

    public override void ScaleToScreen()
    {
        bool bSizeHasChanged = (oldScreenWidth != UnityEngine.Screen.width || oldScreenHeight != UnityEngine.Screen.height);

        base.ScaleToScreen();
        if (bSizeHasChanged)
        {
            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
            {
                base.transform.localScale *= 0.85f;
            }
        }
    }
}

/*
 * Shows a sale window for either a flash-sale promo or the current stage of a recurring sale.
 * GetProduct picks the product, and both Start and the purchase handler call it. Start fills the
 * texts, picks the item layout that matches the bundle size and puts a sprite and count in each
 * slot. When the store list is available, it also shows the real store price beside a higher
 * derived price. Update redraws the countdown every frame. SetItemGroup must run before the slot
 * helpers, because they index itemGroups through activeGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DynamicSale : UIInteractiveWindow
{
    public TextMesh topMessage;
    public TextMesh topMessageBis;
    public TextMesh bottomMessage;
    public TextMesh newPriceText;
    public TextMesh oldPriceText;
    public TextMesh saleText;
    public Text timerMessage;

    public Transform[] itemGroups;

    /// <summary>
    /// Lets Update fade the default button out only once when the timer reaches zero, rather than
    /// on every frame.
    /// </summary>
    bool defaultButtonActive = true;
    
    public Transform spritesContainer;

    int activeGroup = -1;

    InAppPurchase.Product GetProduct()
    {
        // The flash sale wins only when the first active promo is the flash-sale product; any
        // other promo, or none, falls through to the staged product.
        var flash = Singleton<PromoManager>.Instance.GetFirstActivePromo(true);
        if (flash != null && flash.product == InAppPurchase.Product.promoFlashSale)
        {
            return InAppPurchase.Product.promoFlashSale;
        }
        else
        {
            int stage = UserData.Instance.GetDynamicSaleStage();
            // Stage 1 maps to promoDummy1 and each later stage to the next enum value, so
            // the Product enum must keep these entries contiguous and in stage order.
            return InAppPurchase.Product.promoDummy1 + stage - 1; // Should match the order of Product and GetDynamicSaleStage.
        }
    }

    protected override void Start()
    {
        base.Start();

        var product = GetProduct();

        if (product == InAppPurchase.Product.promoFlashSale)
            topMessage.text = Locale.GetString("FLASH_SALE");
        else
            topMessage.text = Locale.GetString("STARTER_PACK_SALE");


        if (product == InAppPurchase.Product.promoFlashSale)
            topMessageBis.text = Locale.GetWrappedString("LIMITED_TIME_FLASH_SALE", 30);
        else
            topMessageBis.text = Locale.GetString("LIMITED_TIME");

        bottomMessage.text = Locale.GetWrappedString("USE_DUST_IN_STORE", 24);

        saleText.text = Locale.GetString("SALE");

        SetFXParams();

        // The product's enum value indexes product2GameItems directly, so each product needs an
        // entry at its numeric position.
        PurchaseConsumer.ItemCount[] itemsCount = PurchaseConsumer.Instance.product2GameItems[(int)product].itemsCount;
        // Only three-item and four-item bundles have a layout: group 0 and group 1 respectively.
        // The group is chosen here, before the loop, because the slot helpers read activeGroup.
        if (itemsCount.Length == 3)
        {
            SetItemGroup(0);
        }
        else if (itemsCount.Length == 4)
        {
            SetItemGroup(1);
        }

        for (int i = 0; i < itemsCount.Length; ++i)
        {
            PurchaseConsumer.ItemCount itemCount = itemsCount[i];
            // These four items share the "Mouse" template; every other item uses the template
            // whose child name equals its enum name.
            if (itemCount.item == PurchaseConsumer.GameItem.Gus ||
                itemCount.item == PurchaseConsumer.GameItem.Jacquelyn ||
                itemCount.item == PurchaseConsumer.GameItem.Matilda ||
                itemCount.item == PurchaseConsumer.GameItem.Teddy)
            {
                SetItemSprite(i, "Mouse");
            }
            else
            {
                SetItemSprite(i, itemCount.item.ToString());
            }

            SetItemTextCount(i, itemCount.count);
        }

        // Prices are filled in only once the store has sent its product list; otherwise both price
        // texts keep their scene values.
        if (InAppPurchase.Instance.IsProductListReceived())
        {            
            int saleStage = UserData.Instance.GetDynamicSaleStage();

            string formatPriceString = InAppPurchase.Instance.storeInformation.getProductFormattedPrice(product);
            string priceString = InAppPurchase.Instance.storeInformation.getProductPrice(product);

            float priceValueFloat = 0;
            float.TryParse(priceString, out priceValueFloat);
            Debug.Log("PRice: " + formatPriceString + " priceNR: " + priceString + " float: " + priceValueFloat + " Product: " + product);

            bool sustitutedComaForDot = false;

            if (formatPriceString.IndexOf(priceString) < 0)// > replace . with , in currencies that use those 
            {
                priceString = priceString.Replace('.', ',');
                sustitutedComaForDot = true;
            }
            //for fail, in GBP priceString is 1,09, but format price is £1.09, so can not replace , with . 
            bool noReplace = false;
            if (formatPriceString.IndexOf(priceString) < 0)
            {
                noReplace = true;
            }
            // newPriceText gets the actual store price, while oldPriceText below gets the larger
            // derived figure.
            newPriceText.text = formatPriceString;

            // The multiplier drops by 0.14 per stage. For example, stage 2 gives 1.46, so a price
            // of 4.99 becomes 7.2854, which is floored to 7 and printed as "7.00".
            float salePriceValue = (160.0f - (saleStage - 1) * 14.0f) / 100.0f; // 1.6 -> 1.18
            salePriceValue *= priceValueFloat;
            salePriceValue = Mathf.Floor(salePriceValue);

            string salePriceString = salePriceValue.ToString("F2");
            if (sustitutedComaForDot)// sustitute the . with , that should be the country format
            {
                salePriceString = salePriceString.Replace('.', ',');
            }

            // When the numeric price appears inside the formatted one, only that substring is
            // swapped and the currency symbol is kept, so "$4.99" becomes "$7.00". Otherwise the
            // bare number is shown.
            if (!noReplace)
            {
                formatPriceString = formatPriceString.Replace(priceString, salePriceString);
            }
            else
            {
                formatPriceString = salePriceString;
            }
            oldPriceText.text = formatPriceString;
        }

        defaultButtonActive = true;
        

        UserData.Instance.SetDynamicSaleShown();


        // Switches the window's particle systems off at once, then reactivates them through the
        // tween helper with the given timing values.
        Singleton<myTween>.Instance.ActivateParticleSystemDirect(gameObject, false);
        Singleton<myTween>.Instance.ActivateParticleSystem(gameObject, true, 0.4f, 0.5f);
    }

/// <summary>
/// Gives the same emission rate and particle cap to the back glow of every slot in the group named
/// "4Items" and to the one under "TimeInfoBottom". The chained Find calls expect each of these
/// objects to have an "fx" child that holds a "BackGlow" with a ParticleSystem.
/// </summary>
protected void SetFXParams()
{
    const float rate = 30f;
    const int maxParticles = 50;
    Transform fx4ItemsGroup = null;
    ParticleSystem coneAditive;

    for (int i = 0; i < itemGroups.Length; i++)
    {
        if (itemGroups[i].name == "4Items")
        {
            fx4ItemsGroup = itemGroups[i];
            break;
        }
    }

    for (int i = 0; i < fx4ItemsGroup.childCount; i++)
    {
        Transform backGlow = fx4ItemsGroup.GetChild(i);
        backGlow = backGlow.Find("fx");
        backGlow = backGlow.Find("BackGlow");

        coneAditive = backGlow.GetComponent<ParticleSystem>();
        coneAditive.emissionRate = rate;
        coneAditive.maxParticles = maxParticles;
    }

    Transform go = this.transform.Find("TimeInfoBottom");
    go = go.Find("fx");
    go = go.Find("BackGlow");
    coneAditive = go.GetComponent<ParticleSystem>();
    coneAditive.emissionRate = rate;
    coneAditive.maxParticles = maxParticles;
}

/// <summary>
/// Redraws the countdown from one of two sources: an active flash promo's end time in ticks, or the
/// fractional hours the user has left on the staged sale.
/// </summary>
protected override void Update()
    {
        base.Update();

        // Force update FlashSale information
        var flash = Singleton<PromoManager>.Instance.GetFlashSalePromo();
        if (flash != null && flash.active)
        {
            var currentTime = DateTime.Now.Ticks;
            // Both values are DateTime ticks, so the difference converts straight into a TimeSpan;
            // an end time in the past gives a negative span.
            var diffTicks = flash.end_time - currentTime;
            TimeSpan diff = new TimeSpan(diffTicks);

            // Any negative remainder, even a fraction of a second, shows zeros and fades the
            // default button out once.
            if (diff.TotalHours < 0)
            {
                if (defaultButtonActive)
                {
                    Singleton<myTween>.Instance.ActivateFade(defaultButton.gameObject, false, 0.0f, false);
                    defaultButtonActive = false;
                }
                timerMessage.text = "00:00:00";
            }
            else
            {
                defaultButtonActive = true;

                // Hours come from TotalHours so spans over a day are not wrapped; for example, 1
                // day 6 h 5 min 9 s shows "30:05:09".
                int hours = (int)diff.TotalHours;
                int minutes = diff.Minutes;
                int seconds = diff.Seconds;
                string timeString = hours.ToString("D2") + ":" +
                    minutes.ToString("D2") + ":" +
                    seconds.ToString("D2");

                timerMessage.text = timeString;
            }
        }
        else
        {
            float hoursRemaining = UserData.Instance.GetHoursRemainingOfDynamicSale(DateTime.Now.Ticks);
            TimeSpan timeLeft = TimeSpan.FromHours(hoursRemaining);
            
            if (timeLeft.TotalHours < 0)
            {
                if (defaultButtonActive)
                {
                    Singleton<myTween>.Instance.ActivateFade(defaultButton.gameObject, false, 0.0f, false);
                    defaultButtonActive = false;
                }
                timerMessage.text = "00:00:00";
            }
            else
            {
                defaultButtonActive = true;

                int hours = (int)timeLeft.TotalHours;
                int minutes = timeLeft.Minutes;
                int seconds = timeLeft.Seconds;
                string timeString = hours.ToString("D2") + ":" +
                    minutes.ToString("D2") + ":" +
                    seconds.ToString("D2");

                timerMessage.text = timeString;
            }
        }
    }

    /// <summary>
    /// Shows a waiting message and starts the store purchase for whatever product GetProduct
    /// resolves at press time. It then closes using the overlay setting configured for the default
    /// button.
    /// </summary>
    protected override void OnDefaultButtonPressed()
    {
        var product = GetProduct();

        Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_WAITING_TEXT", 22), null, "Default", 0, 4.0f);

        InAppPurchase.Instance.PurchaseProduct(product);

        close_overlay = close_overlay_on_default;

        StartClosing();
    }

    /// <summary>
    /// Enables only the chosen group and reactivates its particles through the tween helper; every
    /// other group has its particles stopped and is deactivated.
    /// </summary>
    private void SetItemGroup(int group)
    {
        activeGroup = group;

        for (int i = 0; i < itemGroups.Length; ++i)
        {
            bool active = i == group;
            if (active)
            {
                Singleton<myTween>.Instance.ActivateParticleSystemDirect(itemGroups[i].gameObject, false);
                Singleton<myTween>.Instance.ActivateParticleSystem(itemGroups[i].gameObject, true, 0.8f, 0.5f);
            }
            else
            {
                Singleton<myTween>.Instance.ActivateParticleSystemDirect(itemGroups[i].gameObject, false);
            }

            itemGroups[i].gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Clones the template named name from spritesContainer into slot item of the active group at
    /// 0.7 scale. It then clears the slot's own sprite so only the clone shows. If no template has
    /// that name, the slot is left as it was.
    /// </summary>
    private void SetItemSprite(int item, string name)
    {
        var itemGroup = itemGroups[activeGroup];
        var itemTransform = itemGroup.GetChild(item);
        var itemType = spritesContainer.Find(name);
        if (itemType != null)
        {
            var clone = (Transform)Transform.Instantiate(itemType);
            clone.position = itemTransform.position;
            clone.rotation = Quaternion.identity;
            clone.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            clone.parent = itemTransform;

            itemTransform.GetComponent<SpriteRenderer>().sprite = null;
        }
    }
    private void SetItemTextCount(int item, int count)
    {
        var itemGroup = itemGroups[activeGroup];
        var itemTransform = itemGroup.GetChild(item);
        var textmesh = itemTransform.GetComponentInChildren<TextMesh>();
        textmesh.text = count.ToString();
    }

    /// <summary>
    /// Applies the base scaling, then shrinks the window to 85% in landscape, but only when the
    /// screen size differed from the stored size before the base call.
    /// </summary>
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

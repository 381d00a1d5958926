/*
 * A store purchase button. A press runs the usual animated or scaled button feedback, then
 * schedules OnPress and BuyProduct, delayed by UIButton.pressDelay when an Animator drives the
 * button. BuyProduct either spends fairy dust for dust-priced products, opens the dust store when
 * the balance is short, or hands the purchase to InAppPurchase. The banner setters fill localized
 * or given text into named child banners and show or hide them.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreButton : UITextButton
{
	/// <summary>
	/// Set through SetProduct and read by BuyProduct; stays invalid until set.
	/// </summary>
	protected InAppPurchase.Product product = InAppPurchase.Product.invalid;

	public StoreMenu store = null;
	public StorePowerUpMenu powerup_store = null;
	public SpriteRenderer dust_bag = null;

	public GameObject fx = null;
	public bool fx_active = false;

	/// <summary>
	/// Filled and cleared by StoreBundle.SetIcons with the bundle's visible icon slots.
	/// </summary>
	public List<Transform> icons = new List<Transform>();

	public override void OnPressed()
	{
		// While the inherited pressing flag is set, press, down and cancel input are all ignored.
		if (pressing)
		{
			return;
		}

		// Acts only if OnDown ran first, so a release without a prior touch does nothing.
		if (down)
		{
			down = false;

			Animator animator = GetComponent<Animator>();
			
			if (animator != null)
			{
				SetAnimation(animator, false);
			}
			else
			{
				if (!pinOnPress)
				{
					// Reverses the +0.1 growth from OnDown unless the button is pinned.
					gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.y - 0.1f, 1f);
				}
				
				SetSprite(upSprite, Color.white);
			}
			
			// Restores the text colour saved in OnDown, which only the non-animated path saves.
			if (buttonText != null && animator == null) buttonText.color = oldColor;
			
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.button_sfx, false, 1f); 
			
			if (OnPress != null)
			{
				// An animated button waits pressDelay so its release animation can play before the
				// action runs.
				if (animator != null)
				{
					StartCoroutine(CallActionDelayed(OnPress, UIButton.pressDelay));
				}
				else
				{
					StartCoroutine(CallActionDelayed(OnPress, 0.0f));
				}
			}

			// BuyProduct is scheduled whether or not OnPress is set, with the same delay rule.
			if(animator != null)
			{
				StartCoroutine(CallActionDelayed(BuyProduct, UIButton.pressDelay));
			}
			else
			{
				StartCoroutine(CallActionDelayed(BuyProduct, 0.0f));
			}

		}
	}

	public override void OnDown()
	{
		if (pressing)
		{
			return;
		}		
		
		if (down == false)
		{
			down = true;

			Animator animator = GetComponent<Animator>();

			if (animator != null)
			{
				SetAnimation(animator, true);
			}
			else
			{
				if (!pinOnPress)
				{
					gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x + 0.1f, gameObject.transform.localScale.y + 0.1f, 1f);
				}
				
				// Without an Animator, the button shows its down sprite, or a gray tint if that
				// sprite is null.
				SetSprite(downSprite, Color.gray);
			}
			
			if (buttonText != null && animator == null)
			{
				oldColor = buttonText.color;
				buttonText.color = Color.white;
			}
		}
	}
	
	public override void OnCancel()
	{
		if (pressing)
		{
			return;
		}
		
		if (down)
		{
			down = false;

			Animator animator = GetComponent<Animator>();
			
			if (animator != null)
			{
				SetAnimation(animator, false);
			}
			else
			{
				if (!pinOnPress)
				{
					gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.y - 0.1f, 1f);
				}
				
				SetSprite(upSprite, Color.white);
			}
			
			if (buttonText != null && animator == null) buttonText.color = oldColor;
		}
	}
	
	/// <summary>
	/// A non-null sprite replaces the current one; otherwise the colour is applied. The
	/// SpriteRenderer on this object is used first, and an Image only when there is none.
	/// </summary>
	protected void SetSprite(Sprite s, Color c)
	{
		SpriteRenderer sprite = GetComponent<SpriteRenderer>();
		if(sprite != null)
		{
			if(s != null){
				sprite.sprite = s;
			} else {
				sprite.color = c;
			}
		}
		else 
		{
			UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
			if(image != null)
			{
				if(s != null)
				{
					image.sprite = s;
				}
				else
				{
					image.color = c;
				}
			}
		}
	}

	public void SetPopular(bool popular)
	{
		GameObject 	value = transform.Find("popular").gameObject;
		// Line breaks in the localized text become spaces so the banner shows one line.
		string icon = Locale.GetString("POPULAR", false);
		icon = icon.Replace("\n", " ");
		value.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().text = icon; 
		// Text longer than 12 characters, such as a 13-character label, drops to size 20;
		// otherwise it uses 24.
		if(icon.Length > 12){
			value.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 20;
		} else {
			value.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 24;
		}
		// The text material's shader is reassigned on every call.
		value.transform.Find("banner_text").gameObject.GetComponent<MeshRenderer>().materials[0].shader = Shader.Find("Custom/3dTextShader") ;
		value.SetActive(popular);
	}

	public void SetValue(string value)
	{
		GameObject 	banner = transform.Find("value").gameObject;
		banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().text = value; 
		if(value.Length > 12){
			banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 20;
		} else {
			banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 24;
		}
		banner.transform.Find("banner_text").gameObject.GetComponent<MeshRenderer>().materials[0].shader = Shader.Find("Custom/3dTextShader") ;
		// An empty value hides the banner. The value must not be null, because its Length is read
		// above.
		banner.SetActive(value != string.Empty);
	}
	public void SetTwoInOne(bool value)
	{
		GameObject 	value_t = transform.Find("2_in_1").gameObject;
		string icon = Locale.GetString("TWO_IN_ONE", false);
		icon = icon.Replace("\n", " ");
		value_t.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().text = icon; 
		if(icon.Length > 12){
			value_t.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 20;
		} else {
			value_t.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 24;
		}
		value_t.transform.Find("banner_text").gameObject.GetComponent<MeshRenderer>().materials[0].shader = Shader.Find("Custom/3dTextShader") ;
		value_t.SetActive(value);
	}
	public void SetSale(string value)
	{
		GameObject banner = transform.Find("sale").gameObject;
		banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().text = value; 
		if(value.Length > 12){
			banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 20;
		} else {
			banner.transform.Find("banner_text").gameObject.GetComponent<TextMesh>().fontSize = 24;
		}
		banner.transform.Find("banner_text").gameObject.GetComponent<MeshRenderer>().materials[0].shader = Shader.Find("Custom/3dTextShader") ;
		banner.SetActive(value != string.Empty);
	}

	public void SetProduct(InAppPurchase.Product p)
	{
		product = p;
	}

	public void BuyProduct()
	{
		// Cleared before every purchase attempt, whatever the product type.
		GlobalVars.restore = false;
		if (PurchaseConsumer.Instance.IsDustPriced(product))
		{
			int price = PurchaseConsumer.Instance.GetDustPrice(product);

			// Short on dust: a price of 50 with 30 in hand opens the purchase window for the
			// missing 20.
			if (price > UserData.Instance.GetFairyDust())
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32, false), null, "DimingMask", 0, 3.0f);
					return;
				}
				// The callback runs later, so connectivity, store availability and the product
				// list are checked again at that point.
				Singleton<UIManager>.Instance.ShowPurchaseDustWindow(price - UserData.Instance.GetFairyDust(), null, delegate()
				{				
					if (Application.internetReachability == NetworkReachability.NotReachable)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32, false), null, "DimingMask", 0, 3.0f);
						return;
					}
					if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22, false), null, "DimingMask", 0, 3.0f);
						return;
					}
			
					if (!InAppPurchase.Instance.IsProductListReceived())
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32, false), null, "DimingMask", 0, 3.0f);
						return;
					}
					
					// The setup delegate records the required dust and product on whichever
					// originating menu is set.
					StoreMenu newUI = Singleton<UIManager>.Instance.ShowStoreMenu(delegate()
					{
						if(powerup_store != null)
						{
							powerup_store.must_have_dust = price;
							powerup_store.must_have_product = product;
						}
						
						if(store != null)
						{
							store.must_have_dust = price;
							store.must_have_product = product;
						}
					}, StoreMenu.TAB_DUST, false, price);
					
					// The new store menu gets the originating menu's dust counter; only the
					// StoreMenu case also moves it to the "DimingMask" layer.
					if (newUI != null)
					{
						newUI.must_have_product = InAppPurchase.Product.invalid;
						if(store != null)
						{
							newUI.dustCounter = store.dustCounter; 
							newUI.SetLayer("DimingMask");
						} 
						else if(powerup_store != null)
						{
							newUI.dustCounter = powerup_store.dustCounter; 
						}
					}
				});
				return;
			}
			
			// Enough dust: the items are granted first, then the price is deducted, logged as a
			// negative amount and confirmed to the player.
			PurchaseConsumer.Instance.AddProductsToGame(product);
			UserData.Instance.AddFairyDust(-price);
			Analytics.LogEventInAppCurrencyAction(product, -price);
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("BUY_CONFIRM", 32, false), null, "DimingMask", 0, 3.0f);
		}
		else
		{
			// Products not priced in dust show a 4-second waiting message and pass to
			// InAppPurchase; the outcome is not handled here.
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_WAITING_TEXT", 22, false), null, "DimingMask", 0, 4.0f);
			InAppPurchase.Instance.PurchaseProduct(product);
		}
	}
};

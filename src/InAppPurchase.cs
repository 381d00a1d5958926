using UnityEngine;
using System.Collections;

/// <summary>
/// Основной класс для работы с внутренними покупками.
/// </summary>
public class InAppPurchase : MonoBehaviour {
	/// <summary>
	/// Информация о загруженном списке продуктов.
	/// </summary>
	protected bool productListReceived = false;
	
	/// <summary>
	/// Информация о IAP в приложении.
	/// </summary>
	public StoreInformation storeInformation = null;
	
	/// <summary>
	/// Идентификатор приложения.
	/// </summary>
	protected static string applicationId = BuildSettings.ApplicationId;
	
	/// <summary>
	/// Список дополнительных продуктов (для доната)
	/// </summary>
	protected static string[] productExtraIds = null;
	
	/// <summary>
	/// Структура для информации о покупке определённого продукта.
	/// </summary>
	public class PurchaseInfo {
		/// <summary>
		/// Постфикс идентификатора продукта.
		/// </summary>
		public string sProductId;
		
		/// <summary>
		/// Флаг потребления продукта.
		/// </summary>
		public bool bIsConsumable;
		
		/// <summary>
		/// Перечисление продуктов.
		/// </summary>
		public Product eProduct;
		
		/// <summary>
		/// Стоимость продукта по умолчанию.
		/// </summary>
		public string defaultPrice;
	}
	
	/// <summary>
	/// Перечисление продуктов.
	/// </summary>
	public enum Product {
		livesSmall = 0,			// Сердечки
		
		livesMedium,

		livesLarge,

		livesXLarge,

		livesXXLarge,



		movesSmall,				// Ходы

		movesMedium,

		movesLarge,

		movesXLarge,

		movesXXLarge,



		timeSmall,				// Время

		timeMedium,

		timeLarge,

		timeXLarge,



		butterflySmall,			// Мотылёк

		butterflyMedium,

		butterflyLarge,

		butterflyXLarge,

		butterflyXXLarge,



		miceSmall,				// Мышки

		miceMedium,

		miceLarge,

		miceXLarge,

		miceXXLarge,



		dustSmall,				// Пыль

		dustMedium,

		dustLarge,

		dustXLarge,

		dustXXLarge,



		bundleStarter,			// Бандлы

		bundlePro,



		wandSmall,				// Волшебная палочка

		wandMedium,

		wandLarge,

		wandXLarge,

		wandXXLarge,



		promo,					// Промо

		FGM,					// Fairy God Mother

		promoDummy1,			// Dummy 1

		promoDummy2,			// Dummy 2

		promoDummy3,			// Dummy 3

		promoFlashSale,			//flash sale

		ballPackage,

		endlessPackage,

		promo2,

		invalid					// Неверный продукт
	}

	/// <summary>
	/// Массив информации о продукте.
	/// Структура: Идентификатор продукта, является ли продукт удаляемым, перечисление продуктов, стоимость продукта по умолчанию.
	/// </summary>
	public static PurchaseInfo[] purchaseInfo = { 
		// --- Hearts --- //
		new PurchaseInfo { sProductId = "lives.small" ,bIsConsumable=true, eProduct = Product.livesSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "lives.medium" ,bIsConsumable=true, eProduct = Product.livesMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "lives.large" ,bIsConsumable=true, eProduct = Product.livesLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "lives.xlarge" ,bIsConsumable=true, eProduct = Product.livesXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "lives.xxlarge" ,bIsConsumable=true, eProduct = Product.livesXXLarge,defaultPrice="4.99"}, // 4.99
		
		// --- Moves --- //
		new PurchaseInfo { sProductId = "moves.small" ,bIsConsumable=true, eProduct = Product.movesSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "moves.medium" ,bIsConsumable=true, eProduct = Product.movesMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "moves.large1" ,bIsConsumable=true, eProduct = Product.movesLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "moves.xlarge" ,bIsConsumable=true, eProduct = Product.movesXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "moves.xxlarge" ,bIsConsumable=true, eProduct = Product.movesXXLarge,defaultPrice="4.99"}, // 4.99

		// --- Time --- //
		new PurchaseInfo { sProductId = "time.xmall" ,bIsConsumable=true, eProduct = Product.timeSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "time.medium" ,bIsConsumable=true, eProduct = Product.timeMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "time.large" ,bIsConsumable=true, eProduct = Product.timeLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "time.xlarge" ,bIsConsumable=true, eProduct = Product.timeXLarge,defaultPrice="4.99"}, // 4.99
	
		// --- Butterfly --- //
		new PurchaseInfo { sProductId = "butterfly.small" ,bIsConsumable=true, eProduct = Product.butterflySmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "butterfly.medium" ,bIsConsumable=true, eProduct = Product.butterflyMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "butterfly.large" ,bIsConsumable=true, eProduct = Product.butterflyLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "butterfly.xlarge" ,bIsConsumable=true, eProduct = Product.butterflyXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "butterfly.xxlarge" ,bIsConsumable=true, eProduct = Product.butterflyXXLarge,defaultPrice="4.99"}, // 4.99
		
		// --- Mice --- //
		new PurchaseInfo { sProductId = "mice.small" ,bIsConsumable=true, eProduct = Product.miceSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "mice.medium" ,bIsConsumable=true, eProduct = Product.miceMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "mice.large" ,bIsConsumable=true, eProduct = Product.miceLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "mice.xlarge" ,bIsConsumable=true, eProduct = Product.miceXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "mice.xxlarge" ,bIsConsumable=true, eProduct = Product.miceXXLarge,defaultPrice="4.99"}, // 4.99
		
		// --- Fairy dust --- //
		new PurchaseInfo { sProductId = "dust.small" ,bIsConsumable=true, eProduct = Product.dustSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "dust.medium" ,bIsConsumable=true, eProduct = Product.dustMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "dust.large" ,bIsConsumable=true, eProduct = Product.dustLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "dust.xlarge" ,bIsConsumable=true, eProduct = Product.dustXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "dust.xxlarge" ,bIsConsumable=true, eProduct = Product.dustXXLarge,defaultPrice="4.99"}, // 4.99

		// --- Bundles --- //
		new PurchaseInfo { sProductId = "bundle.starter" ,bIsConsumable=true, eProduct = Product.bundleStarter,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "bundle.pro" ,bIsConsumable=true, eProduct = Product.bundlePro,defaultPrice="9.99"},
		
		// --- Wand --- //
		new PurchaseInfo { sProductId = "fairydust.small" ,bIsConsumable=true, eProduct = Product.wandSmall,defaultPrice="0.99"},
		new PurchaseInfo { sProductId = "fairydust.large" ,bIsConsumable=true, eProduct = Product.wandMedium,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "fairydust.xlarge" ,bIsConsumable=true, eProduct = Product.wandLarge,defaultPrice="2.99"},
		new PurchaseInfo { sProductId = "fairydust.xxlarge" ,bIsConsumable=true, eProduct = Product.wandXLarge,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "fairydust.xxxlarge" ,bIsConsumable=true, eProduct = Product.wandXXLarge,defaultPrice="4.99"}, // 4.99
		
		// --- Promo --- //
		new PurchaseInfo { sProductId = "promo" ,bIsConsumable=true, eProduct = Product.promo,defaultPrice="1.99"},
		// --- FGM --- //
		new PurchaseInfo { sProductId = "fairygodmother" ,bIsConsumable=false, eProduct = Product.FGM,defaultPrice="4.99"},

		// --- Donate --- //
		new PurchaseInfo { sProductId = "dynamic1" ,bIsConsumable=true, eProduct = Product.promoDummy1,defaultPrice="4.99"},
		new PurchaseInfo { sProductId = "dynamic2" ,bIsConsumable=true, eProduct = Product.promoDummy2,defaultPrice="1.99"},
		new PurchaseInfo { sProductId = "dynamic3" ,bIsConsumable=true, eProduct = Product.promoDummy3,defaultPrice="0.99"},
		
		// --- Flash sale --- //
		new PurchaseInfo { sProductId = "promoflashsale" ,bIsConsumable=true, eProduct = Product.promoFlashSale,defaultPrice="6.99"}, 
		new PurchaseInfo { sProductId = "theball" ,bIsConsumable=false, eProduct = Product.ballPackage,defaultPrice="2.99"}, 
		new PurchaseInfo { sProductId = "endlessMap" ,bIsConsumable=false, eProduct = Product.endlessPackage,defaultPrice="2.99"}, 
		new PurchaseInfo { sProductId = "promo2" ,bIsConsumable=true, eProduct = Product.promo2,defaultPrice="2.99"} 
	};

	public virtual void CancelNoRestoreCoroutine()
	{
	}
	
	/// <summary>
	/// Ссылка на текущий экземпляр.
	/// </summary>
	public static InAppPurchase Instance
	{
		get {
			// see if we already have a instance of this object or not.  
			if ( instance == null ) 
			{	
				// Check if there's a InAppPurchase object in the scene
				GameObject getObject = GameObject.Find("InAppPurchase");
				
				// Adding the base component triggers Awake, which swaps in the Android subclass
				// and assigns instance; this getter then returns that subclass rather than the
				// component just added. If no object named "InAppPurchase" exists in the scene,
				// Find returns null and AddComponent throws.
				getObject.AddComponent<InAppPurchase>();				
				DontDestroyOnLoad(getObject);
			}

			return instance;
		}		
	}
	protected static InAppPurchase instance;
	
	/// <summary>
	/// Вызывается системой. Проверяет дубликаты, присоединяет дочерний класс
	/// для работы с маркетом устройства (если вызван из основного класса).
	/// </summary>
	protected virtual void Awake()
	{
		// A second InAppPurchase arriving after the singleton exists destroys its whole
		// GameObject, not only the component, so nothing else should live on that object.
		if ( instance != null )
		{
			Destroy(gameObject);
		}
		else if ( GetType() == typeof(InAppPurchase) ) 
		{
			// A plain InAppPurchase component replaces itself with the Android subclass; the new
			// component runs its own Awake and reaches the else branch, which sets the instance.
			InAppPurchaseAndroid script = gameObject.AddComponent<InAppPurchaseAndroid>();
			Destroy(this);
		}
		else
		{
			// Products are loaded into the consumer before the store list is requested, so grants
			// coming back from the store find the consumer ready.
			instance = this;
			DontDestroyOnLoad(gameObject);
			
			PurchaseConsumer.Instance.LoadProducts();
				
			RetrieveProductList();
		}
	}
	
	/// <summary>
	/// Построить дефолтную информацию о покупках.
	/// </summary>
	protected void BuildDefaultIAP()
	{	
		storeInformation = new StoreInformation();
		
		// Defaults are built from the static table so the store UI has names and prices before, or
		// without, a server product list; name and description both fall back to the raw id
		// suffix.
		storeInformation.productInformation = new StoreInformation.ProductInformation[purchaseInfo.Length];
		
		for ( int i = 0; i < purchaseInfo.Length; ++i )
		{
			StoreInformation.ProductInformation productInfo = new StoreInformation.ProductInformation();
			
			productInfo.eProduct = purchaseInfo[i].eProduct;
			productInfo.sProductId = purchaseInfo[i].sProductId;
			productInfo.sProductName = purchaseInfo[i].sProductId;
			productInfo.sProductDesc = purchaseInfo[i].sProductId;
			// Fallback prices are always shown in US dollars, for example "0.99" becomes "$0.99"
			// with code USD.
			productInfo.sProductFormattedPrice = "$"+purchaseInfo[i].defaultPrice;
			productInfo.sPrice = purchaseInfo[i].defaultPrice;
			productInfo.sCurrencySymbol = "$";
			productInfo.sCurrencyCode = "USD";
			productInfo.sCountryCode = "en_US";
			
			storeInformation.productInformation[i] = productInfo;
		}
	}
	
	/// <summary>
	/// Получить продукт по его идентификатору.
	/// </summary>
	/// <param name="storeProductId">string Идентификатор продукта.</param>
	/// <returns>Перечисление продуктов</returns>
	public Product GetProductForId(string storeProductId) {
		Product p = Product.invalid;
		int num = (int)Product.invalid;
		
		// The loop stops at Product.invalid, which equals the number of real products and the
		// length of purchaseInfo; each step rebuilds the full id through GetProductId, so a
		// misaligned entry yields null and never matches.
		for ( int i = 0; i < num; ++i )
		{
			if ( GetProductId(purchaseInfo[i].eProduct) == storeProductId )
			{
				p = purchaseInfo[i].eProduct;
				break;
			}
		}
		
		// An id that matches no entry, including null or empty input, falls through as
		// Product.invalid and is only logged; callers must check for invalid themselves.
		if ( p == Product.invalid )
		{
			Debug.Log("Invalid product: "+storeProductId);
		}
		
		return p;
	}
	
	/// <summary>
	/// Получить продукт по имени.
	/// </summary>
	/// <param name="product_name">string Имя продукта</param>
	/// <returns></returns>
	public Product GetProductForName(string product_name)
	{
		// These names mirror the enum member names, except that "promoflashsale" and "ball" differ
		// from promoFlashSale and ballPackage; timeSmall through timeXLarge have four sizes,
		// matching the enum.
		switch (product_name)
		{
            case "livesSmall":
                return Product.livesSmall;
            case "livesMedium":
                return Product.livesMedium;
            case "livesLarge":
                return Product.livesLarge;
            case "livesXLarge":
                return Product.livesXLarge;
            case "livesXXLarge":
                return Product.livesXXLarge;

            case "miceSmall":
                return Product.miceSmall;
            case "miceMedium":
                return Product.miceMedium;
            case "miceLarge":
                return Product.miceLarge;
            case "miceXLarge":
                return Product.miceXLarge;
            case "miceXXLarge":
                return Product.miceXXLarge;

            case "wandSmall":
                return Product.wandSmall;
            case "wandMedium":
                return Product.wandMedium;
            case "wandLarge":
                return Product.wandLarge;
            case "wandXLarge":
                return Product.wandXLarge;
            case "wandXXLarge":
                return Product.wandXXLarge;

            case "butterflySmall":
                return Product.butterflySmall;
            case "butterflyMedium":
                return Product.butterflyMedium;
            case "butterflyLarge":
                return Product.butterflyLarge;
            case "butterflyXLarge":
                return Product.butterflyXLarge;
            case "butterflyXXLarge":
                return Product.butterflyXXLarge;

            case "movesSmall":
                return Product.movesSmall;
            case "movesMedium":
                return Product.movesMedium;
            case "movesLarge":
                return Product.movesLarge;
            case "movesXLarge":
                return Product.movesXLarge;
            case "movesXXLarge":
                return Product.movesXXLarge;

            case "timeSmall":
                return Product.timeSmall;
            case "timeMedium":
                return Product.timeMedium;
            case "timeLarge":
                return Product.timeLarge;
            case "timeXLarge":
                return Product.timeXLarge;

            case "dustSmall":
                return Product.dustSmall;
            case "dustMedium":
                return Product.dustMedium;
            case "dustLarge":
                return Product.dustLarge;
            case "dustXLarge":
                return Product.dustXLarge;
            case "dustXXLarge":
                return Product.dustXXLarge;
                
            case "FGM":
                return Product.FGM;
                
            case "bundleStarter":
                return Product.bundleStarter;
            case "bundlePro":
                return Product.bundlePro;
                
            case "promo":
                return Product.promo;
                
            case "promoDummy1":
                return Product.promoDummy1;
            case "promoDummy2":
                return Product.promoDummy2;
            case "promoDummy3":
                return Product.promoDummy3;
                
            case "promoflashsale":
                return Product.promoFlashSale;
            case "ball":
                return Product.ballPackage;
            case "endlessMap":
                return Product.endlessPackage;
            case "promo2":
                return Product.promo2;
        }
		// Any unknown name, including null or empty, maps to Product.invalid.
		return Product.invalid;
	}
	
	/// <summary>
	/// Получить полный идентификатор продукта из маппинга.
	/// </summary>
	/// <param name="product">Перечисление продуктов.</param>
	/// <returns>Строка полного идентификатора продукта.</returns>
	public virtual string GetProductId(Product product) {
		// The array is indexed by the enum's integer value, so each purchaseInfo entry must sit at
		// the position equal to its eProduct; adding or reordering an enum member without moving
		// its entry here makes this check fail and returns null.
		if ( purchaseInfo[(int)product].eProduct == product )
		{
			// The store id is the application id with the table suffix appended directly, with no
			// separator added here; for "lives.small" the result is applicationId followed by
			// "lives.small".
			return applicationId+purchaseInfo[(int)product].sProductId;
		}
		
		Debug.LogError("The product structures are misaligned! Check the purchaseInfo declaration!");
		
		return null;
	}
	
	/// <summary>
	/// Получить аналитический идентификатор о найденном продукте.
	/// </summary>
	/// <param name="product">Перечисление продуктов.</param>
	/// <returns>Строка аналитического идентификатора продукта.</returns>
	public virtual string GetProductAnaliticsId(Product product) {
		// Analytics ids group mice under "powerup" and dust under "fairymagic"; products with no
		// case here, such as time, promos and packages, get an empty string.
		switch ( product ) {
		case Product.livesSmall:
			return "hearts_small";
		case Product.livesMedium:
			return "hearts_medium";
		case Product.livesLarge:
			return "hearts_large";
		case Product.livesXLarge:
			return "hearts_xlarge";
		case Product.livesXXLarge:
			return "hearts_xxlarge";
		
		// --- Moves --- //
		case Product.movesSmall:
			return "moves_small";
		case Product.movesMedium:
			return "moves_medium";
		case Product.movesLarge:
			return "moves_large";
		case Product.movesXLarge:
			return "moves_xlarge";
		case Product.movesXXLarge:
			return "moves_xxlarge";
		
		case Product.butterflySmall:
			return "butterfly_small";
		case Product.butterflyMedium:
			return "butterfly_medium";
		case Product.butterflyLarge:
			return "butterfly_large";
		case Product.butterflyXLarge:
			return "butterfly_xlarge";
		case Product.butterflyXXLarge:
			return "butterfly_xxlarge";
		
		case Product.miceSmall:
			return "powerup_small";
		case Product.miceMedium:
			return "powerup_medium";
		case Product.miceLarge:
			return "powerup_large";
		case Product.miceXLarge:
			return "powerup_xlarge";
		case Product.miceXXLarge:
			return "powerup_xxlarge";
		
		case Product.wandSmall:
			return "wand_small";
		case Product.wandMedium:
			return "wand_medium";
		case Product.wandLarge:
			return "wand_large";
		case Product.wandXLarge:
			return "wand_xlarge";
		case Product.wandXXLarge:
			return "wand_xxlarge";
		
		case Product.dustSmall:
			return "fairymagic_small";
		case Product.dustMedium:
			return "fairymagic_medium";
		case Product.dustLarge:
			return "fairymagic_large";
		case Product.dustXLarge:
			return "fairymagic_xlarge";
		case Product.dustXXLarge:
			return "fairymagic_xxlarge";
		
		case Product.FGM:
			return "FGM";
		
		case Product.bundleStarter:
			return "bundle_starter";
		case Product.bundlePro:
			return "bundle_pro";
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Получить аналитический тип о найденном продукте.
	/// </summary>
	/// <param name="product">Перечисление продуктов.</param>
	/// <returns>Строка аналитического тип продукта.</returns>
	public virtual string GetProductAnaliticsType(Product product)
	{
		// The type is the analytics id without its size suffix; bundles, time and promo products
		// have no case and get an empty string.
		switch ( product )
		{
		// --- Hearts --- //
		case Product.livesSmall:
			return "hearts";
		case Product.livesMedium:
			return "hearts";
		case Product.livesLarge:
			return "hearts";
		case Product.livesXLarge:
			return "hearts";
		case Product.livesXXLarge:
			return "hearts";
		
		// --- Moves --- //
		case Product.movesSmall:
			return "moves";
		case Product.movesMedium:
			return "moves";
		case Product.movesLarge:
			return "moves";
		case Product.movesXLarge:
			return "moves";
		case Product.movesXXLarge:
			return "moves";
		
		case Product.butterflySmall:
			return "butterfly";
		case Product.butterflyMedium:
			return "butterfly";
		case Product.butterflyLarge:
			return "butterfly";
		case Product.butterflyXLarge:
			return "butterfly";
		case Product.butterflyXXLarge:
			return "butterfly";
		
		case Product.miceSmall:
			return "powerup";
		case Product.miceMedium:
			return "powerup";
		case Product.miceLarge:
			return "powerup";
		case Product.miceXLarge:
			return "powerup";
		case Product.miceXXLarge:
			return "powerup";
		
		case Product.wandSmall:
			return "wand";
		case Product.wandMedium:
			return "wand";
		case Product.wandLarge:
			return "wand";
		case Product.wandXLarge:
			return "wand";
		case Product.wandXXLarge:
			return "wand";
		
		case Product.dustSmall:
			return "fairymagic";
		case Product.dustMedium:
			return "fairymagic";
		case Product.dustLarge:
			return "fairymagic";
		case Product.dustXLarge:
			return "fairymagic";
		case Product.dustXXLarge:
			return "fairymagic";
		
		case Product.FGM:
			return "FGM";
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Получить массив идентификаторов продуктов.
	/// </summary>
	/// <returns>Массив строк с данной информацией.</returns>
	public string[] GetProductIds()
	{
		string[] ids = new string[purchaseInfo.Length];
		
		for ( int i = 0; i < purchaseInfo.Length; ++i )
		{
			// Casting the index to Product relies on the same alignment as GetProductId, so any
			// misaligned entry leaves a null in the returned array rather than throwing.
			ids[i] = GetProductId((Product)i);
		}
		
		return ids;
	}
	
	/// <summary>
	/// Узнать, удаляемый ли данный продукт.
	/// </summary>
	/// <param name="product">Перечисление продуктов.</param>
	/// <returns>Возвращаемая информация о том удаляемый ли продукт.</returns>
	public virtual bool IsConsumable(Product product)
	{
		// A misaligned entry reports the product as not consumable instead of raising an error,
		// which would keep its transaction from being treated as consumable.
		if ( purchaseInfo[(int)product].eProduct == product )
		{
			// Mappings are aligned
			return purchaseInfo[(int)product].bIsConsumable;
		}
		
		return false;
	}
	
	/// <summary>
	/// Проверить, был ли подключен класс платформы, был ли загружен список продуктов.
	/// </summary>
	/// <returns></returns>
	public virtual bool IsProductListReceived()
	{
		return productListReceived;
	}
	
	/// <summary>
	/// Покупка отключена.
	/// </summary>
	public virtual void PurchaseDisabled()
	{		
		// The second argument to GetWrappedString is passed as 24 for every timed store message in
		// this class.
		Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 24));
	}
	
	/// <summary>
	/// Покупка была неудачной.
	/// </summary>
	public virtual void PurchaseFailed(Product product)
	{
				
		Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 24));
	}

	/// <summary>
	/// Отмена покупки
	/// </summary>
	public virtual void PurchaseCancelled(Product product)
	{		
		// The cancel message is deferred by one second through ShowPurchaseMessageDelayed rather
		// than shown at once.
		StartCoroutine(ShowPurchaseMessageDelayed("TRANSACTION_CANCELED"));
	}

	/// <summary>
	/// Show purchase message with delay (coroutine).
	/// </summary>
	/// <param name="text">A locale item key</param>
	/// <returns>IEnumerator</returns>
	private IEnumerator ShowPurchaseMessageDelayed(string text)
	{
		yield return new WaitForSeconds(1);

		// The message is shown with the "DimingMask" mask name and -100 as its last argument,
		// unlike the other timed messages in this class.
		Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString(text), null, "DimingMask", -100);
	}
	
	/// <summary>
	/// Покупка была успешной!
	/// </summary>
	/// <param name="product">Перечисление продуктов.</param>
	/// <param name="transactionId">Идентификатор транзакции.</param>
	/// <param name="encodedTransactionReceipt">Код транзакиции.</param>
	/// <param name="redeem">Флаг активации лицензионного ключа.</param>
	/// <param name="log_action">Флаг логгирования транзакции для аналитики.</param>
	public virtual void PurchaseSuccessful(Product product, string transactionId, string encodedTransactionReceipt, bool redeem = false, bool log_action = true)
	{
		// Redeemed items get a modal dialog naming the product; restores and normal purchases only
		// get a timed message. In every branch the product is still granted below.
		if ( redeem )
		{
			string buffer = Locale.GetString("IAP_REDEEM");
			
			// "%1" in the localized IAP_REDEEM text is replaced with the product's store name
			// before wrapping.
			buffer = buffer.Replace("%1", storeInformation.getProductName(product));
			buffer = Locale.WrappString(buffer);
			
			MessageBoxOK dialog = Singleton<UIManager>.Instance.ShowWindow<MessageBoxOK>(delegate { });
			dialog.SetTitle(Locale.GetString("CONGRATULATIONS"));
			// The close button is hidden so the dialog is dismissed only through its OK button.
			dialog.closeButton.gameObject.SetActive(false);
			dialog.SetButtonText(Locale.GetString("BUTTON_OK"));
			dialog.SetMessage(Locale.GetWrappedString(buffer));
		}
		else if ( GlobalVars.restore )
		{
			// A successful restore stops the pending "no purchases" message so it does not appear
			// after items were restored.
			StopCoroutine("NoPurchasesCoroutine");
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("RESTORE_SUCCESS_TEXT", 24));
		}
		else
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("STORE_PURCHASED_TEXT", 24));
		}

		// Items are granted before analytics logging, so a failure in logging cannot withhold the
		// purchase.
		AddProductSilent(product, transactionId);

		if ( log_action )
		{
			Analytics.LogEventPaymentAction(product, transactionId, encodedTransactionReceipt);
		}
	}

	public virtual void AddProductSilent(Product product, string transactionId)
	{
		// The transaction is consumed only when the consumer reports that the items were added;
		// otherwise it stays open with the store.
		if ( PurchaseConsumer.Instance.AddProductsToGame(product) )
		{
			Debug.Log("consuming transaction");
			ConsumeTransaction(transactionId);
		}
	}
	
	/// <summary>
	/// Успешно были возвращены ранее купленные продукты.
	/// </summary>
	public virtual void RestorePurchasesSuccess()
	{
		// Platform specific functionality goes here!		
	}
	
	/// <summary>
	/// Получение прошлых покупок было не успешно.
	/// </summary>
	public virtual void RestorePurchasesFail() {
	}
	
	public virtual void RestorePurchasesNone() {
	}
	
	/// <summary>
	/// Проверка на доступность внутриигровых покупок.
	/// </summary>
	/// <returns>Возвращает true IAP доступны, иначе false.</returns>
	public virtual bool IsInAppPurchaseEnabled()
	{
		// The base class reports purchases as disabled; only a platform subclass can enable them.
		return false;
	}
		
	/**************************** Platform Overrides *******************************
	 * The methods below are virtual and should be overridden with the platform
	 * specific implementation. For example, the Android modules
	 * should provide implementations below that are platform specific.
	 * Also, the base class for each platform should contain the 
	 * platform specific references needed.
	***/	

	/// <summary>
	/// Получить с сервера список продуктов (для Android это сервер Google Play).
	/// </summary>
	public virtual void RetrieveProductList()
	{
		
	}

	/// <summary>
	/// Произвести оплату продукта (для Android это сервер Google Play).
	/// </summary>
	public virtual void PurchaseProduct(Product product)
	{
	}

	/// <summary>
	/// Потребить транзакцию
	/// </summary>
	public virtual void ConsumeTransaction(string transactionId)
	{
	}

	/// <summary>
	/// Получить список ранее купленных продуктов (для Android это сервер Google Play).
	/// </summary>
	public virtual void RestorePurchases()
	{
	}
	
	/// <summary>
	/// Активация лицензионного ключа (в Google Play ничего не делает).
	/// </summary>
	public virtual void RedeemIAPs()
	{		
	}
	
	/// <summary>
	/// Проверка делал ли пользователь раньше покупки.
	/// </summary>
	/// <returns>Возвращает истину в случае совершения пользователем хотя бы одной покупки, иначе ложь.</returns>
	public virtual bool HasMadeTransactions()
	{
		return false;
	}
	
	private IEnumerator NoPurchasesCoroutine()
	{
		// The "no purchases" message appears five seconds after this starts unless a successful
		// restore stops it by name first.
		yield return new WaitForSeconds(5);
		
		Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("RESTORE_NO_PURCHASES", 24));
	}
}

/*
 * Purchase confirmation window: SetProduct fills the title from the product's group, a localized
 * confirm prompt and the product's fairy-dust price from PurchaseConsumer.
 */
using UnityEngine;

public class PurchaseItem : UIInteractiveWindow
{
	public TextMesh titleText;

	public TextMesh sureText;

	public TextMesh priceText;

	public void SetProduct(InAppPurchase.Product product)
	{
		this.titleText.text = this.GetProductString(product);
		this.sureText.text = Locale.GetWrappedString("PURCHASE_CONFIRM", 24, false);
		this.priceText.text = PurchaseConsumer.Instance.GetDustPrice(product).ToString();
	}

	/// <summary>
	/// Maps each Product value to a localized, wrapped title for its group; every size of one kind
	/// shares a string. Lives, moves, butterflies, mice, wands and dust each have five sizes, time
	/// has four and bundles two; mice use the PURCHASE_POWERUPS key. Any other value returns an
	/// empty string, so the title shows nothing.
	/// </summary>
	public string GetProductString(InAppPurchase.Product product)
	{
		switch (product)
		{
		case InAppPurchase.Product.livesSmall:
		case InAppPurchase.Product.livesMedium:
		case InAppPurchase.Product.livesLarge:
		case InAppPurchase.Product.livesXLarge:
		case InAppPurchase.Product.livesXXLarge:
			return Locale.GetWrappedString("PURCHASE_HEARTS", 16, false);
		case InAppPurchase.Product.movesSmall:
		case InAppPurchase.Product.movesMedium:
		case InAppPurchase.Product.movesLarge:
		case InAppPurchase.Product.movesXLarge:
		case InAppPurchase.Product.movesXXLarge:
			return Locale.GetWrappedString("PURCHASE_MOVES", 16, false);
		case InAppPurchase.Product.timeSmall:
		case InAppPurchase.Product.timeMedium:
		case InAppPurchase.Product.timeLarge:
		case InAppPurchase.Product.timeXLarge:
			return Locale.GetWrappedString("PURCHASE_TIME", 16, false);
		case InAppPurchase.Product.butterflySmall:
		case InAppPurchase.Product.butterflyMedium:
		case InAppPurchase.Product.butterflyLarge:
		case InAppPurchase.Product.butterflyXLarge:
		case InAppPurchase.Product.butterflyXXLarge:
			return Locale.GetWrappedString("PURCHASE_BUTTERFLIES", 16, false);
		case InAppPurchase.Product.miceSmall:
		case InAppPurchase.Product.miceMedium:
		case InAppPurchase.Product.miceLarge:
		case InAppPurchase.Product.miceXLarge:
		case InAppPurchase.Product.miceXXLarge:
			return Locale.GetWrappedString("PURCHASE_POWERUPS", 16, false);
		case InAppPurchase.Product.bundleStarter:
		case InAppPurchase.Product.bundlePro:
			return Locale.GetWrappedString("PURCHASE_PACK", 16, false);
		case InAppPurchase.Product.wandSmall:
		case InAppPurchase.Product.wandMedium:
		case InAppPurchase.Product.wandLarge:
		case InAppPurchase.Product.wandXLarge:
		case InAppPurchase.Product.wandXXLarge:
			return Locale.GetWrappedString("PURCHASE_WANDS", 16, false);
		case InAppPurchase.Product.dustSmall:
		case InAppPurchase.Product.dustMedium:
		case InAppPurchase.Product.dustLarge:
		case InAppPurchase.Product.dustXLarge:
		case InAppPurchase.Product.dustXXLarge:
			return Locale.GetWrappedString("PURCHASE_DUST", 16, false);
		default:
			return string.Empty;
		}
	}
}

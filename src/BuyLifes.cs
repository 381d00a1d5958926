using UnityEngine;

/// <summary>
/// The lives shop opened from the map's lives button. Its store buttons sell the lives packs,
/// smallest first, each for its dust price or, without one, for money; dustCounter is the map's
/// fairy-dust button, which the shop shows the balance on.
/// </summary>
public class BuyLifes : UIInteractiveWindow
{
	public GameObject dustCounter;
	public StoreButton[] store_buttons;

	protected override void Start()
	{
		base.Start();

		for(int i = 0; i < store_buttons.Length; i++)
		{
			InAppPurchase.Product product = InAppPurchase.Product.livesSmall + i;
			store_buttons[i].SetProduct(product);
			if(PurchaseConsumer.Instance.IsDustPriced(product))
			{
				store_buttons[i].SetText(PurchaseConsumer.Instance.GetDustPrice(product).ToString());
			}
			else
			{
				store_buttons[i].SetText(InAppPurchase.Instance.storeInformation.getProductFormattedPrice(product));
			}
		}
	}
}

/*
 * Fills a store bundle's icon slots from a product's item list. Each slot gets its quantity text,
 * an item sprite and an optional "back" child, and is added to button.icons. One or two items are
 * then re-centred, and slots left over are hidden.
 */
using UnityEngine;

public class StoreBundle : MonoBehaviour
{
	public StoreButton button = null;
	public TextMesh title = null;
	public GameObject[] icons = null;
	public Sprite[] item_icons = null;
	public InAppPurchase.Product product = InAppPurchase.Product.invalid;

	/// <summary>
	/// Maps an item to a sprite in item_icons. Live, Move, Time and Butterfly index at their enum
	/// value minus one. The four companions share index 4, Wand uses 5 and FGM uses 6, so the array
	/// needs at least 7 entries. Any other item gets null.
	/// </summary>
	public Sprite GetItemIcon(PurchaseConsumer.GameItem item)
	{
		switch(item)
		{
		case PurchaseConsumer.GameItem.Live:
		case PurchaseConsumer.GameItem.Move:
		case PurchaseConsumer.GameItem.Time:
		case PurchaseConsumer.GameItem.Butterfly:
			return item_icons[(int)item-1];
		case PurchaseConsumer.GameItem.Gus:
		case PurchaseConsumer.GameItem.Jacquelyn:
		case PurchaseConsumer.GameItem.Matilda:
		case PurchaseConsumer.GameItem.Teddy:
			return item_icons[4];
		case PurchaseConsumer.GameItem.Wand:
			return item_icons[5];//icon_star_item;
		case PurchaseConsumer.GameItem.FGM:
			return item_icons[6];//icon_fairy_dust_item;
		}

		return null;
	}

	
	/// <summary>
	/// Only Butterfly and Wand show the "back" child behind their icon.
	/// </summary>
	public bool HasItemBackIcon(PurchaseConsumer.GameItem item)	
	{		
		switch(item)		
		{		
			case PurchaseConsumer.GameItem.Butterfly:		
			case PurchaseConsumer.GameItem.Wand:		
				return true;				
		}		
		return false;		
	}	

	public void SetIcons(PurchaseConsumer.Product2GameItems product)
	{
		int i = 0;
		int items = 0;
		button.icons.Clear();

		// Positions are reset on every call because the centring below moves them, and that would
		// otherwise add up over repeated calls.
		icons[0].transform.localPosition = new Vector3(-2.06f, -1.6f, -0.6f);	
		icons[1].transform.localPosition = new Vector3(-0.06f, -1.6f, -0.6f);

		// Items beyond the number of slots are skipped, so items counts only the slots actually
		// filled.
		for(i = 0; i < product.itemsCount.Length; i++)
		{
			if(i < icons.Length)
			{
				icons[i].gameObject.SetActive(true);
				TextMesh quantity = icons[i].transform.Find("quantity").gameObject.GetComponent<TextMesh>();
				quantity.text = product.itemsCount[i].count.ToString();

				icons[i].GetComponent<SpriteRenderer>().sprite = GetItemIcon(product.itemsCount[i].item);
			
				icons[i].transform.Find("back").gameObject.SetActive(HasItemBackIcon(product.itemsCount[i].item));

				button.icons.Add(icons[i].gameObject.transform);
				items++;
			}	
		}
	
		if(items == 1)
		{
			// A single item moves to the second slot's x, which is -0.06.
			icons[0].transform.localPosition = new Vector3(icons[1].transform.localPosition.x, icons[0].transform.localPosition.y, icons[0].transform.localPosition.z);
		}
		
		if(items == 2)
		{
			// With two items, slot 0 moves to (-2.06 + -0.06)/2 = -1.06. Slot 1 moves halfway
			// toward slot 2's current x, which is never reset here, so at least three slots are
			// needed.
			icons[0].transform.localPosition = new Vector3((icons[0].transform.localPosition.x + icons[1].transform.localPosition.x)/2, icons[0].transform.localPosition.y, icons[0].transform.localPosition.z);
			icons[1].transform.localPosition = new Vector3((icons[1].transform.localPosition.x + icons[2].transform.localPosition.x)/2, icons[1].transform.localPosition.y, icons[1].transform.localPosition.z);
		}


		// Continues from the item count to hide the unused slots; it does nothing when there are
		// as many items as slots or more.
		for(; i < icons.Length; i++)
		{
			icons[i].gameObject.SetActive(false);
		}
	}

	public void OnDestroy ()
	{
		// Drops the sprite references when the bundle is destroyed.
		for (int i = 0; i < item_icons.Length; ++i) 
		{
			item_icons[i] = null;	
		}
	
	}
}

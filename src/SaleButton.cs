/*
 * Changes only the sprite, on the first child SpriteRenderer or else on its own Image; the colour
 * is ignored and a null sprite leaves it unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaleButton : UIButton 
{
	protected override void SetSpriteColor(Sprite s, Color c)
	{
		SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
		if(sprite != null)
		{
			if(s != null){
				sprite.sprite = s;
			}
			return;
		}
		Image image = GetComponent<Image>();
		if(image != null)
		{
			if(s != null){
				image.sprite = s;
			}
		}
	}

	void Update()
	{
	}

}

/*
 * Sets the button sprite on a child SpriteRenderer, or else on an Image; the color is ignored and
 * a null sprite changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessButton : UIButton {

	override protected void SetSpriteColor(Sprite s, Color c)
	{
		SpriteRenderer sprite_renderer = GetComponentInChildren<SpriteRenderer>();

		if(sprite_renderer != null)
		{
			if(s != null)
				sprite_renderer.sprite = s;
		}
		else
		{
			Image image = this.GetComponent<Image>();
			if(image != null && s != null)
			{
				image.sprite = s;
			}
		}
	}

	void Update()
	{
	}

}

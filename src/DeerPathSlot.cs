/*
 * A path cell whose sprite is chosen from a numeric type and oriented by flag bits.
 */
using UnityEngine;

public class DeerPathSlot : NormalSlot
{
	public int index;
	public SpriteRenderer pathSpriteRenderer;
	public Sprite lineSprite, cornerSprite, endSprite;
	public SpriteRenderer treeSpriteRenderer;
	
	public void SetSprite(uint type, uint flags)
	{
		if (type == 48u)
			pathSpriteRenderer.sprite = lineSprite;
		else if (type == 47u)
			pathSpriteRenderer.sprite = cornerSprite;
		else
		{
			// Any type other than 48 or 47 gets the end sprite and shows the tree.
			pathSpriteRenderer.sprite = endSprite;
			treeSpriteRenderer.enabled = true;
		}
		
		bool flip_h = (flags & 0x80) != 0;
		bool flip_v = (flags & 0x40) != 0;
		bool swap = (flags & 0x20) != 0;
		var scaled_transform = pathSpriteRenderer.transform;
		float x_scale = flip_h ? -1 : 1;
		float y_scale = flip_v ? -1 : 1;
		if (swap)
		{
			// For example, flags 0xA0 set flip_h and swap, giving a 90° turn with an x scale of -1
			// and a y scale of -1.
			scaled_transform.Rotate(Vector3.forward, 90);
			y_scale *= -1;
		}
		scaled_transform.localScale = new Vector3(x_scale, y_scale, 1);
	}
}

/*
 * A slot hidden behind a front sprite that takes count hits. Each Brake lowers count and shows
 * frontSprites[count - 1]. At zero the slot is marked broken, its front is hidden and the attached
 * fragment is told.
 */
using UnityEngine;


public class HidingSlot : NormalSlot
{
	public int count = 3;
	public SpriteRenderer frontSprite;
	public bool broken;
	public DressFragment fragment;
    public Sprite[] frontSprites;
	
	public override void Fade()
	{
		base.Fade();
		if (frontSprite != null) frontSprite.color = slotFadeColor;
	}
	
	public override void UnFade()
	{
		base.UnFade();
		if (frontSprite != null) frontSprite.color = Color.white;
	}    
	
	public void Brake()
	{
		count--;
		
		UpdateSprite();
		
		if (count == 0)
		{
			broken = true;
			
			if (frontSprite != null) frontSprite.enabled = false;
			
			if (fragment != null)
			{
				fragment.OnSlotBroken(this);
			}
		}
	}

	public void UpdateSprite()
	{
		if(count > 0)
			frontSprite.sprite = frontSprites[count - 1];
	}
}

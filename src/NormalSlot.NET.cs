/*
 * Base board slot. Highlight swaps its grid sprite between the lit and normal versions, Fade dims
 * its own sprite, and an optional arrow sprite bobs up and down each frame.
 */
using UnityEngine;

public class NormalSlot : BoardObject
{
	public SpriteRenderer gridSprite;
	public Sprite normalGridSprite;
	public Sprite litGridSprite;
	/// <summary>
	/// Cached in Start, so Fade does nothing before Start has run.
	/// </summary>
	SpriteRenderer mainSprite;

	public const float ARROW_SPEED = 1;
	public SpriteRenderer arrowSprite;
	protected bool arrow_down = false;

	protected static Color slotFadeColor = new Color(0.5f, 0.5f, 0.5f, 1);	

    protected override void Start ()
	{
		base.Start();
		mainSprite = GetComponent<SpriteRenderer>();
	}

	public void Highlight(bool lit)
	{
		if (gridSprite != null)
		{
			gridSprite.sprite = lit ? litGridSprite : normalGridSprite;
		}
	}
	
	public override void Fade()
    {
	    if (mainSprite != null)
		{
		    mainSprite.color = slotFadeColor;
		}
	}
	
	void Update()
	{
		// The arrow moves at ARROW_SPEED units per second between y -0.75 and -0.6. At each end it
		// snaps to the bound and flips arrow_down.
		if(arrowSprite != null && arrowSprite.enabled)
		{
			if (arrow_down == true) 
			{
				arrowSprite.transform.localPosition+= new Vector3(0.0f, ARROW_SPEED * Time.deltaTime, 0.0f);
				
				if(arrowSprite.transform.localPosition.y >= -0.6f)
				{
					arrowSprite.transform.localPosition = new Vector3(0.0f, -0.6f, -2.7f);
					arrow_down = false;
				}
			}
			else
			{
				arrowSprite.transform.localPosition-= new Vector3(0.0f, ARROW_SPEED * Time.deltaTime, 0.0f);
								
				if(arrowSprite.transform.localPosition.y <= -0.75)
				{
					arrowSprite.transform.localPosition = new Vector3(0.0f, -0.75f, -2.7f);;
					arrow_down = true;
				}
			}
		}
	}

}

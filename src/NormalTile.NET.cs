/*
 * Standard colored tile. Awake caches an optional child named glow, and UpdateSprite shows the
 * glow and the butterfly overlay while the tile is selected. TriggerDestroy breaks any breakable
 * or hiding slot beneath before removing the tile. A silent destroy removes it at once; otherwise
 * a pooled explosion tinted with the tile color plays first. FinalDestruction adds the score when
 * instantScore is set, notifies the board and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class NormalTile : BaseTile
{
    /// <summary>
    /// NonSerialized keeps these fixed values out of the inspector, so prefabs cannot override
    /// them.
    /// </summary>
    [System.NonSerialized]
    public Color[] colors = new Color[]
    {
        new Color(1.0f, 1.0f, 0.0f, 1.0f),//yellow
        new Color(1.0f, 1.0f, 1.0f, 1.0f),//white
        new Color(1.0f, 0.0f, 0.0f, 1.0f),//red
        new Color(1.0f, 0.0f, 1.0f, 1.0f),//purple
        new Color(0.0f, 1.0f, 0.0f, 1.0f),//green
        new Color(0.0f, 0.0f, 1.0f, 1.0f), //blue
    };	
	
    protected SpriteRenderer glowSprite;

    public GameObject whiteSprite;

    protected override void Awake()
    {
        base.Awake();

        Transform childTransform = transform.FindChild("glow");
        if (childTransform != null) glowSprite = childTransform.GetComponent<SpriteRenderer>();
    }

    public override void UpdateSprite()
    {
        if (gameObject == null) return;
        if (glowSprite != null) glowSprite.enabled = isSelected;
        if (selectedButterfly != null)
        {
            selectedButterfly.GetComponent<SpriteRenderer>().enabled = isSelected;
            selectedButterfly.GetComponent<Animator>().enabled = isSelected;
            selectedButterfly.GetComponent<Animator>().SetTrigger("flap");
        }
    }

    public override void TriggerDestroy(bool silent = false)
    {
        if (!canBeDestroyed || isBeingDestroyed) return;
        // Set first, so any later call, including one made while the slots below react, returns at
        // the guard above.
        isBeingDestroyed = true;
		
		NormalSlot slot = board.SlotAt(GridPos);
		if (slot != null && slot is BreakableSlot) 
		{
			BreakableSlot bslot = slot as BreakableSlot;
			bslot.Break();			
		}	
		
		if (slot!= null && slot is HidingSlot)
        {
			HidingSlot hidingSlot = slot as HidingSlot;
			hidingSlot.Brake();
		}
			
		if (silent)
		{
		    FinalDestruction();
		}
		else
		{
		    StartCoroutine(NormalDestruction());
		}
    }

    protected IEnumerator NormalDestruction()
    {
        // z -2 is the same depth LinkSlot uses for its break effect.
        Vector3 pos = new Vector3(transform.position.x, transform.position.y, -2);
        GameObject eff = ObjectPoolManager.Instance.Spawn(PoolId.NormalTileExplosion,
            pos, Quaternion.identity);

        TileBreakColors clrs = eff.GetComponent<TileBreakColors>();
        clrs.StartEffect(TileColor);

        FinalDestruction();
        yield return null;
    }

    public override void FinalDestruction()
    {
        if (instantScore) baseBoard.AddTileScore(tileScore);
        baseBoard.OnBoardObjectDestroyed(this);
        Destroy(gameObject);
    }

    public override void UpdateTileVisuals()
    {

    }
}

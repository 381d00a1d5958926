using UnityEngine;
using System.Collections;

/// ///////////////////////////////////////////////////////////
/// TrappedTile
/// This is a tile with any number of traps applied, and it
/// must be destroyed the number of times equal to the number
/// of traps before it spawns a NormalTile
/// ///////////////////////////////////////////////////////////

public class TrappedTile : NormalTile 
{
	public Sprite[] trapSprites;						// Sprites for each # of traps
	public Sprite[] trapRemoveSprites;					// Sprites for removing # traps
	public SpriteRenderer trapMask;						// Sprite renderer to use when showing an active # of traps
	public SpriteRenderer trapRemoveMask;				// Sprite renderer to use when showing trap removal animations
	public int trapCount = 3;							// Number of traps on this tile. Each one must be removed to clear the tile
	public float removeAnimTime = 0.6f;					// Trap removal anim time
	public bool spawnTile = true;						// Should a new tile be spawned, or should this trapped tile just be removed

	protected override void Awake()
	{
		base.Awake();
	}

	public override void UpdateSprite()
	{
		base.UpdateSprite();
		if(trapCount > 0)
		{
			// Indexed by count minus one. Three traps use trapSprites[2], so the array needs at
			// least trapCount entries.
			trapMask.sprite = trapSprites[trapCount - 1];
		}
	}

	// Each time it is destroyed, a trap is removed. If there are 0 traps left, then it is actually removed and replaced by a regular tile
	public override void TriggerDestroy(bool silent = false)
	{
		// Zero means DelayedDestroy is already pending, so further hits are ignored.
		if(trapCount == 0)
		{
			return;			// Dont do anything if the tile is in a delayed destroy anim
		}
		
		// Play a trap remove animation
		trapRemoveMask.sprite = trapRemoveSprites[trapCount-1]; 
		trapRemoveMask.enabled = true;
		trapRemoveMask.GetComponent<Renderer>().material.color = Color.white;
		LeanTween.rotateZ(trapRemoveMask.gameObject, 180, removeAnimTime);
		LeanTween.alpha(trapRemoveMask.gameObject, 0, removeAnimTime);
		
		// Remove a trap
		trapCount--;
		
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.tarnished_tile_layer_sfx, false, 1f);

		// If there are 0 traps left, play death anim, and spawn the normal tile
		if(trapCount == 0)
		{
			trapMask.enabled = false;
			if(spawnTile)
			{
				// The replacement is spawned in the same cell while this object stays up for
				// removeAnimTime to finish its animation.
				baseBoard.SpawnTile<NormalTile>(GridPos.row, GridPos.col, TileColor, true);
			}
			StartCoroutine(DelayedDestroy());
		}
		else
		{
			trapMask.sprite = trapSprites[trapCount - 1];			// Update the sprite to display the right amount of traps left
		}
	}
	// Handles the delayed tile destroy anim
	private IEnumerator DelayedDestroy()
	{
		if(instantScore)
		{
			baseBoard.AddTileScore(tileScore);
		}
		// The board is told at once, before the wait, so it does not wait on the animation.
		baseBoard.OnBoardObjectDestroyed(this);
		yield return new WaitForSeconds(removeAnimTime);
		FinalDestruction();
	}
	
	// Do the final tile destruction
	public override void FinalDestruction()
	{
		Destroy(this.gameObject);
	}

	// Disable butterfly detaching
	public override GameObject DetachButterfly()
	{
		return null;
	}
}

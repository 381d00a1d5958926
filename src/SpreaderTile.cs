using UnityEngine;
using System;
using System.Collections.Generic;

/// ////////////////////////////////////////////////////////////
/// SpreaderTile
/// It will spread onto one of its adjacent tiles or the space
/// next to it. A new spreader tile slides onto that spot, and
/// if there is already a tile there then that tile will be
/// destroyed and replaced by the spreader tile.
/// ////////////////////////////////////////////////////////////
	
public class SpreaderTile : NormalTile
{
	protected BaseTile targetTile;					// Tile that will be eaten and replaced
	public GameObject spawnEffect;					// Effect to play when a new tile is spawned
	public GameObject DestructionEffect;			// Effect to play when the tile is destroyed
	public float slideTime = 0.4f;					// Seconds to move to new space

	public override void UpdateSprite()
	{
		// Nothing to do here (just use the default sprite for the color)
	}

	// Returns true if this tile can spread
	public bool CanSpread(bool canSpreadOnWishMagic)
	{
		// Check adjacent tiles that can be spread onto, or empty spaces
		GridCoord[] neighbours = new GridCoord[4];
		neighbours[0] = new GridCoord(GridPos.row - 1, GridPos.col);
		neighbours[1] = new GridCoord(GridPos.row + 1, GridPos.col);
		neighbours[2] = new GridCoord(GridPos.row, GridPos.col - 1);
		neighbours[3] = new GridCoord(GridPos.row, GridPos.col + 1);

		foreach(GridCoord nei in neighbours)
		{
			BaseTile tile = board.TileAt(nei);
			// Exact type compare, not "is": subclasses of NormalTile, including spreaders, trapped
			// tiles and wheels, are never spread onto.
			if(tile != null && (tile.GetType() == typeof(NormalTile) || tile.GetType() == typeof(BlinkingTile)))
			{
				if(tile.attachedEffect == null || canSpreadOnWishMagic)
				{
					return true;
				}
			}
			// A null tile counts only where a slot exists, so cells off the board or without a
			// slot are skipped.
			if(board.SlotAt(nei) != null && tile == null)
			{
				return true;
			}
		}

		return false;
	}

	// Choose an adjacent tile or space to spread onto
	public void Spread(bool canSpreadOnWishMagic)
	{
		// Locked here and unlocked only in EatTargetTile on the spawned tile, after its slide.
		// Call only after CanSpread returned true with the same flag, or the random pick below
		// indexes an empty list.
		baseBoard.Lock();

		// Collect adjacent tiles that can be spread onto, and empty spaces
		GridCoord[] neighbours = new GridCoord[4];
		neighbours[0] = new GridCoord(GridPos.row - 1, GridPos.col);
		neighbours[1] = new GridCoord(GridPos.row + 1, GridPos.col);
		neighbours[2] = new GridCoord(GridPos.row, GridPos.col - 1);
		neighbours[3] = new GridCoord(GridPos.row, GridPos.col + 1);

		List<GridCoord> availableTile = new List<GridCoord>(4);

		foreach(GridCoord nei in neighbours)
		{
			BaseTile tile = board.TileAt(nei);
			if(tile != null && (tile.GetType() == typeof(NormalTile) || tile.GetType() == typeof(BlinkingTile)))
			{
				if(tile.attachedEffect == null || canSpreadOnWishMagic)
				{
					availableTile.Add(nei);
					continue;
				}
			}
			if(board.SlotAt(nei) != null && tile == null)
			{
				availableTile.Add(nei);
			}
		}
		
		// Choose random tile
		GridCoord rndCoord = availableTile[UnityEngine.Random.Range(0, availableTile.Count)];
		// Read before spawning so the tile to eat is kept. It is null when the chosen cell was an
		// empty slot.
		BaseTile rndTile = board.TileAt(rndCoord);
		
		// Spawn tile in middle of spreader
		SpreaderTile spreader = baseBoard.SpawnTile<SpreaderTile>(rndCoord.row, rndCoord.col, TileColors.None, true);
		spreader.targetTile = rndTile;
		// Starts at this spreader's position so the new tile appears to slide out of it.
		spreader.transform.position = this.transform.position;
		spreader.SlideToTile(rndCoord);

	}

	// Slide towards given tile. When arriving consume the tile
	public void SlideToTile(GridCoord pos)
	{
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.paw_tile_spread_sfx, false, 1f);
		Vector3 destination = board.SlotAt(pos).transform.position;
		// Eating waits for the tween to finish, so the board stays locked for slideTime (0.4 s by
		// default).
		LeanTween.move(gameObject, destination, slideTime).setEase(LeanTweenType.easeInElastic).setOnComplete(() => {
			EatTargetTile();
		});
	}

	// Eat the target tile, takes over the spot on the board, and destroy target
	public void EatTargetTile()
	{
		// The cell is written only now, so during the slide the target tile still holds it.
		board[GridPos] = this;			// Update board to reflect the new spot
		if(targetTile != null)
		{
			if(targetTile.attachedEffect != null)
			{
				(targetTile.attachedEffect as LineDestroyEffect).ReturnToObjectPool();
			}
			
			Destroy(targetTile.gameObject);
		}
		targetTile = null;
		if(spawnEffect != null)
		{
			Vector3 pos = new Vector3(transform.position.x, transform.position.y, -2f);
			GameObject effect = Instantiate(spawnEffect, pos, Quaternion.identity) as GameObject;
			Destroy(effect, 0.5f);			// Destroy the effect since it doesnt get cleaned up automatically
		}
		baseBoard.OnBoardObjectSpawned(this, false);
		baseBoard.cinderellaCharacter.PlayAnim("scared");
		baseBoard.Unlock();
	}

	public override void TriggerDestroy(bool silent = false)
	{
		// Repeat calls return here, so the sound and effect play once.
		if(isBeingDestroyed)
		{
			return;			// Already being handled
		}
		isBeingDestroyed = true;

		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.paw_tile_removed_sfx, false, 1f);
		
		// Spawn destruction effect
		if(DestructionEffect != null && silent != true)
		{
			Vector3 pos = new Vector3(transform.position.x, transform.position.y, -2f);
			GameObject effect = Instantiate(DestructionEffect, pos, Quaternion.identity) as GameObject;
			Destroy(effect, 0.5f);			// Destroy the effect since it doesnt get cleaned up automatically
		}
		
		// Destroy
		FinalDestruction();
	}

}

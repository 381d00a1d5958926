/*
 * Clears tiles along its row, its column or both when triggered, spreading outward from the
 * effect's own grid cell. Trigger starts two DestroyLine coroutines per enabled axis, one for each
 * direction. It locks the board once for each coroutine and counts them in lockCount; each
 * coroutine unlocks once and decrements the count, and the last to finish returns the object to
 * its pool. Preview and EffectPreview walk the same lines to highlight slots without breaking
 * anything. The horizontal and vertical flags choose which lines are processed and which particle
 * emitters InitVisuals turns on.
 */
using System;
using System.Collections;
using UnityEngine;

// Tile Effect for line destroy tiles.
public class LineDestroyEffect : TileEffect
{
	public bool horizontal;
	public bool vertical;
	/// <summary>
	/// Only read as an alternative to having both axes set, to choose the larger Coach value (10
	/// instead of 5).
	/// </summary>
	public bool cross;
	
	public ParticleSystem[] butterflies;
	public ParticleSystem[] starParticles;

	/// <summary>
	/// Guards Trigger against running twice; it is cleared only in ReturnToObjectPool.
	/// </summary>
	[NonSerialized]
	public bool isTriggered = false;

	/// <summary>
	/// Number of DestroyLine coroutines still running: Trigger adds 2 per axis, and each coroutine
	/// subtracts 1 at its end.
	/// </summary>
	public int lockCount = 0;

	/// <summary>
	/// Seconds the trail spends per cell, so a full 8-cell line takes about 8 × 0.05 = 0.4 seconds.
	/// </summary>
	public float effectDelayEachTile = 0.05f;
	
	
	/// <summary>
	/// Parameter order is vertical first, then horizontal; the emitters are updated at once.
	/// </summary>
	public void SetDirections(bool v, bool h)
	{
		horizontal = h;
		vertical = v;
		
		InitVisuals();
		
	}

	protected override void Awake()
	{
		base.Awake();
		
		InitVisuals();
	}

	protected override void Start()
	{
		base.Start();
	}
	
	public void SetVisible(bool vis)
	{
		// Hiding needs at least 8 butterfly and 4 star systems; showing again re-applies the
		// current directions rather than the earlier emission state.
		if(!vis)
		{
			for(int i=0; i<4; i++)
			{
				butterflies[i].enableEmission = false;
				starParticles[i].enableEmission = false;
			}

			for(int i=4; i<8; i++)
			{
				butterflies[i].enableEmission = false;
			}
		}
		else
		{
			InitVisuals();
		}
	}

	public void SetRandomDir()
	{
		// Range(0, 2) on ints returns 0 or 1, giving an even chance of a purely horizontal or a
		// purely vertical line.
		if (UnityEngine.Random.Range(0, 2) == 0) {
			SetDirections (false, true);
				} else {
					SetDirections (true, false);
				}
	}

	protected void InitVisuals()
	{

			// Butterflies 0, 1, 4 and 5 and stars 0 and 1 follow the horizontal flag, the rest
			// follow the vertical one, so clearing both flags stops all emission.
			butterflies[0].enableEmission = horizontal;
			butterflies[1].enableEmission = horizontal;

			butterflies[2].enableEmission = vertical;
			butterflies[3].enableEmission = vertical;

			butterflies[4].enableEmission = horizontal;
			butterflies[5].enableEmission = horizontal;

			butterflies[6].enableEmission = vertical;
			butterflies[7].enableEmission = vertical;

			starParticles[0].enableEmission = horizontal;
			starParticles[1].enableEmission = horizontal;
			starParticles[2].enableEmission = vertical;
			starParticles[3].enableEmission = vertical;


	}
	
	public void Signal()
	{
	}
	
	public override void Prepare()
	{
	}

	/// <summary>
	/// The other effect is not read; combining always gives lines in both axes.
	/// </summary>
	public void Combine(LineDestroyEffect other)
	{
		SetDirections (true, true);
	}

	
	public override void Trigger()
	{

		// Without this guard, a second trigger while lines are still running would start another
		// set of coroutines and locks.
		if (isTriggered)
			return;

		isTriggered = true;
		
		Prepare();

		BaseTile t = board.TileAt(GridPos);
		// A Coach on the effect's own cell loses 10 connections for both axes and 5 for one;
		// DestroyLine skips Coach damage on this cell, so it is hit only here.
		if(t != null && t is Coach) 
		{
			if(this.horizontal && this.vertical)
				(t as Coach).SubstractConnections(10);
			else
				(t as Coach).SubstractConnections(5);
		}

		if(horizontal)
		{
			// Two locks per axis, one for each coroutine started below, matched by the single
			// Unlock each DestroyLine performs.
			baseBoard.Lock();
			baseBoard.Lock();

			lockCount += 2;
			StartCoroutine(DestroyLine(0, 1));
			StartCoroutine(DestroyLine(0, -1));
		}
		if(vertical)
		{
			baseBoard.Lock();
			baseBoard.Lock();
			
			lockCount += 2;
			StartCoroutine(DestroyLine(1, 0));
			StartCoroutine(DestroyLine(-1, 0));
		}
		
		if(horizontal && vertical)
			baseBoard.AddWishMagicScore(2);
		else
			baseBoard.AddWishMagicScore(1);
	}

	public void StopPreview()
	{

	}
	
	public void Preview()
	{
		if(horizontal)
		{
			EffectPreview(0, 1);
			EffectPreview(0, -1);
		}
		if(vertical)
		{
			EffectPreview(1, 0);
			EffectPreview(-1, 0);
		}
	}

	protected void EffectPreview(int dr, int dc)
	{
		int row = GridPos.row;
		int col = GridPos.col;
		
		// Walk length is the larger board dimension plus one; for example, 9 columns and 7 active
		// rows give 10 cells, counting the start cell.
		int max = (board.Cols > board.ActiveRows) ? board.Cols+1 : board.ActiveRows+1;
		
		int r = row;
		int c = col;
		int i=0;
		while(i < max)
		{
			// The walk stops at the board edge; cells with no slot are skipped, but the walk goes
			// on past them.
			if(!board.ValidTilePos(r, c))
				break;
			
			NormalSlot s = board.SlotAt(r, c);
			if(s != null)
			{
				s.Highlight(true);

				BaseTile t = board.TileAt(r, c);
				if(t != null)
				{
					if(t.canBeDestroyed)
					{
						t.UnFade();
						
						t.ShowButterfly();
					}

					if(t is Coach)
					{
						if((horizontal && vertical) || cross)
							(t as Coach).TempLDEBonus(10);
						else
							(t as Coach).TempLDEBonus(5);
					}

					// A tile that blocks line destroyers is still previewed, then ends the walk.
					if(!t.canLineDestroyerPassThrough)
						break;
				}
			}
			
			r += dr;
			c += dc;
			i++;
		}
	}

	/// <summary>
	/// Follows the same walk as EffectPreview to end each Coach's temporary bonus, stopping at the
	/// same blocking tile.
	/// </summary>
	protected void HideEffectPreview(int dr, int dc)
	{
		int row = GridPos.row;
		int col = GridPos.col;
		
		int max = (board.Cols > board.ActiveRows) ? board.Cols+1 : board.ActiveRows+1;
		
		int r = row;
		int c = col;
		int i=0;
		while(i < max)
		{
			if(!board.ValidTilePos(r, c))
				break;
			
			NormalSlot s = board.SlotAt(r, c);
			if(s != null)
			{
				BaseTile t = board.TileAt(r, c);
				if(t != null)
				{
					if(t is Coach)
						(t as Coach).EndTempLDEBonus();
					
					if(!t.canLineDestroyerPassThrough)
						break;
				}
			}
			
			r += dr;
			c += dc;
			i++;
		}
	}
	
	protected IEnumerator DestroyLine(int dr, int dc)
	{
		// Waits at least one frame, then until no tiles are teleporting, so the line runs over
		// settled positions.
		do
		{
			yield return null;
		} while(baseBoard.AreTilesTeleporting());
	
		SetVisible(false);
		
		Quaternion rot = Quaternion.identity;
		
		
		GameObject trailEffect = SpawnMainDestroyEffect(rot, 8.0f);

		
		int row = GridPos.row;
		int col = GridPos.col;
		
		// Fixed reach of 8 cells per direction, counting the start cell, whatever the board size.
		int max = 8;
		
		int r = row;
		int c = col;
		

		
		baseBoard.CheckSpreadableSlot(r, c);
		
		for(int i = 0; i < max; i++)
		{
			
			Vector3 newTrailPos = (Vector3)ScreenPosition(r, c) + Vector3.back;
			// The trail is tweened to this cell only when the cell behind it along this direction
			// is a valid tile position.
			if (board.ValidTilePos(r-dr, c-dc))
			{		
					LeanTween.moveLocal(trailEffect, newTrailPos, effectDelayEachTile);
			}

			BaseTile t = board.TileAt(r, c);
			if(t != null)
			{
				if(t.canBeDestroyed)
				{

					//this tile has an attached LDE, trigger that effect as well!
					if(t.attachedEffect != null)
					{
						// The attached effect is queued with the tile's color and cleared from the
						// tile before it is broken.
						baseBoard.AddEffectToTrigger(t.attachedEffect, t.TileColor);
						t.attachedEffect = null;
					}

					// Exact type check, so subclasses of ColorBombTile do not receive this
					// effect's color.
					if(t.GetType() == typeof(ColorBombTile))
					{
						(t as ColorBombTile).targetColor = this.tileColor;
					}



						baseBoard.BreakTile(t);
						baseBoard.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);

				}

				
				if(t is ReflectiveTile)
				{
					if(r != row || c != col)	//dont's get recurring reflect loops!
						(t as ReflectiveTile).Reflect(this.tileColor);
				}
				
				if(t is Coach)
				{
					if(r != row || c != col)	
					{
						if((horizontal && vertical) || cross)
							(t as Coach).SubstractConnections(10);
						else
							(t as Coach).SubstractConnections(5);
					}
				}


				if(t is WheelTile)
				{
					(t as WheelTile).Activate();
				}
				
				if(!t.canLineDestroyerPassThrough)
				{
					// Waits out the remaining cells' time so a blocked line ends when a full one
					// would; for example, blocked at i = 3 it waits 5 × 0.05 = 0.25 s and then
					// stops.
					yield return new WaitForSeconds(effectDelayEachTile * (max-i) );
					break;
				}
			}
			
			r += dr;
			c += dc;

			yield return new WaitForSeconds(effectDelayEachTile);
		}
		
		// Releases one of the locks taken in Trigger.
		baseBoard.Unlock();
		
		// Clearing both flags switches off all emitters through InitVisuals.
		SetDirections(false, false);
		
		yield return new WaitForSeconds(0.5f);
		ObjectPoolManager.Instance.Destroy(PoolId.LineDestroyerEffect, trailEffect);
		
		lockCount--;
	
		// Only the coroutine that brings the count to zero clears spread_slots and pools the
		// object; earlier ones just count down.
		if(lockCount == 0)
		{
			baseBoard.spread_slots = false;
			ReturnToObjectPool();
		}
	}
	
	public void ReturnToObjectPool()
	{
		// Reset so a reused pooled instance can trigger again.
		isTriggered = false;
		
		SetDirections(false, false);
		
		ObjectPoolManager.Instance.Destroy(PoolId.LineDestroyer, gameObject);
	}

	protected GameObject SpawnMainDestroyEffect(Quaternion rot, float numtiles)
	{
		// The trail is spawned at this effect's position and then moved cell by cell in
		// DestroyLine.
		Vector2 pos = transform.position + Vector3.back;
		GameObject o = ObjectPoolManager.Instance.Spawn(PoolId.LineDestroyerEffect, pos, rot, true);
		
		return o;
	}
}

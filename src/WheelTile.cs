using UnityEngine;
using System;
using System.Collections;

/// ///////////////////////////////////////////////////////////
/// WheelTile
/// When triggered, must shift in the correct direction.
/// Can not be destroyed until it stops at the end of the line
/// ie. if moving right it can not be destroyed until it reaches
/// the last column
/// ///////////////////////////////////////////////////////////

public class WheelTile : NormalTile 
{
	public bool left;				// Should the wheel tile be moving left?
	public bool activated;			// Should the wheel tile start moving? Only happens when a match is made on this tile
	private bool direction_set;		// Have moved yet?
	public ParticleSystem effect;	// Roller particle effect to play when moving
	public float effectDelayEachTile = 0.2f;
	
	// Wheels can only be destroyed in a special way
	public override void TriggerDestroy(bool silent = false)
	{
	}
	
	// Get the end of the line for this particular wheel
	// So, if it is a left tile, then it is the breakable tile closest to col 0 in the same row
	private GridCoord GetDestination()
	{
		// If no breakable tile is found, the destination stays on the wheel and Move breaks
		// nothing.
		GridCoord dest = new GridCoord(this.GridPos);		 // Set destination to be at the wheel, then update it to the farthest breakable tile
		int row = this.GridPos.row;
		if(left)
		{
			// Scans from the board edge inward, so the farthest breakable tile wins. A wheel at
			// col 5 with breakable tiles at cols 1 and 3 stops at col 1.
			for(int col = 0; col < this.GridPos.col; col++)
			{
				BaseTile t = board.TileAt(row, col);
				if(t != null && CanBreakTile(t))
				{
					dest = new GridCoord(row, col);
					break;
				}
			}
		}
		else
		{
			// Same for the right side, scanning from the last column back toward the wheel.
			for(int col = board.Cols - 1; col > this.GridPos.col; col--)
			{
				BaseTile t = board.TileAt(row, col);
				if(t != null && CanBreakTile(t))
				{
					dest = new GridCoord(row, col);
					break;
				}
			}
		}
		return dest;
	}

	// Returns true if ok to break
	public bool CanBreakTile(BaseTile t)
	{
		if(t == null)
		{
			return false;
		}

		Type type = t.GetType();
		
		if(type == typeof(AmberTile))
		{
			return false;
		}
		
		if(type == typeof(BlockerBreakTile))
		{
			BlockerBreakTile bb = t as BlockerBreakTile;
			// Breakable only on its last hit point.
			if(bb.hitPoints > 1)
			{
				return false;
			}
			return true;
		}
		
		if(type == typeof(CindyTile))
		{
			return false;
		}

		if(type == typeof(Coach))
		{
			return false;
		}

		if(type == typeof(DeerTile))
		{
			return false;
		}

		if(type == typeof(GoalTile))
		{
			return false;
		}

		if(type == typeof(PrinceTile))
		{
			return false;
		}

		if(type == typeof(PumpkinTile))
		{
			PumpkinTile p = t as PumpkinTile;
			// Breakable only from level max_level - 1 upward.
			if(p.level < p.max_level -1) 
			{
				return false;
			}
			return true;
		}

		if(t is ReflectiveTile)
		{
			return false;
		}

		if(type == typeof(SpiderTile))
		{
			return false;
		}

		if(type == typeof(TrappedTile))
		{
			TrappedTile tt = t as TrappedTile;
			// Breakable only with one trap left.
			if(tt.trapCount > 1)
			{
				return false;
			}
			return true;
		}
		
		if(type == typeof(WheelTile))
		{
			return false;
		}

		// Exact type compare (mirrors aside), so any type not listed, including subclasses of
		// listed types, counts as breakable.
		return true;
	}

	// Break a tile
	public void BreakTile(BaseTile t)
	{
		if(t == null)
		{
			return;
		}

		Type type = t.GetType();
		
		// Unlike CanBreakTile, no hit point, level or trap check happens here. Those tiles go to
		// the board as they are.
		if(type == typeof(AmberTile))
		{
			return;
		}

		if(type == typeof(CindyTile))
		{
			return;
		}
		
		if(type == typeof(Coach))
		{
			return;
		}
		
		if(type == typeof(DeerTile))
		{
			return;
		}
		
		if(type == typeof(GoalTile))
		{
			return;
		}
		
		if(type == typeof(PrinceTile))
		{
			return;
		}

		if(t is ReflectiveTile)
		{
			return;
		}
		
		if(type == typeof(SpiderTile))
		{
			return;
		}
		
		if(type == typeof(WheelTile))
		{
			return;
		}

		baseBoard.BreakTile(t, false, false, false, true, false, true);
		baseBoard.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);
	}
	
	// Sets the inital direction depending on which direction has any breakable tiles
	private void SetInitialDirection()
	{
		if(!direction_set)
		{
			// Left wins when both neighbours are breakable. If neither is, left keeps its current
			// value.
			if(board.ValidTilePos(GridPos.row, GridPos.col -1))
			{
				BaseTile t = board.TileAt(GridPos.row, GridPos.col - 1);
				if(t != null)
				{
					if(CanBreakTile(t))
					{
						left = true;
					}
				}
			}

			if(!left)
			{
				if(board.ValidTilePos(GridPos.row, GridPos.col + 1))
				{
					BaseTile t = board.TileAt(GridPos.row, GridPos.col + 1);
					if(t != null)
					{
						if(CanBreakTile(t))
						{
							left = false;
						}
					}
				}
			}

			// Set once. After this, the direction changes only through the flip at the end of
			// Move.
			direction_set = true;
		}
	}

	// Start moving, but dont break any tiles yet because animations will show at the same time as matches
	public void Activate()
	{
		activated = true;
	}

	// Slide all tiles in the direction until you find one that cannot be broken
	public void StartMoving()
	{
		if(!direction_set)
		{
			SetInitialDirection();
		}
		
		if(activated)
		{
			baseBoard.Lock();
			StartCoroutine(Move());
		}
	}
	
	// Slide along in the direction, breaking tiles that can be broken, and then update the position of the wheel
	private IEnumerator Move()
	{
		Animator anim = GetComponent<Animator>();
		if(anim != null)
		{
			anim.enabled = true;
		}
		if(effect != null)
		{
			effect.gameObject.SetActive(true);
			effect.Play();
		}
		GridCoord dest = GetDestination();
		int row = this.GridPos.row;
		int col = this.GridPos.col;
		if(left)
		{
			col = this.GridPos.col - 1;
			while(col >= dest.col)
			{
				// Offset by -1 in z from the cell position while rolling.
				Vector3 newWheelPos = (Vector3)ScreenPosition(row, col) + Vector3.back;
				LeanTween.moveLocal(this.gameObject, newWheelPos, effectDelayEachTile);
				BaseTile t = board.TileAt(row, col);
				BreakTile(t);
				// Each cell takes effectDelayEachTile, so rolling 4 cells at 0.2 s takes about 0.8
				// s.
				yield return new WaitForSeconds(effectDelayEachTile);
				col--;
			}
		}
		else
		{
			col = this.GridPos.col + 1; 
			while(col <= dest.col)
			{
				Vector3 newWheelPos = (Vector3)ScreenPosition(row, col) + Vector3.back;
				LeanTween.moveLocal(this.gameObject, newWheelPos, effectDelayEachTile);
				BaseTile t = board.TileAt(row, col);
				BreakTile(t);
				yield return new WaitForSeconds(effectDelayEachTile);
				col++;
			}
		}
		// The board moves the wheel only after the whole roll. The old cell is cleared first, so a
		// zero-length roll puts it back in the same cell.
		board[this.GridPos.row, this.GridPos.col] = null;
		GridPos = dest;
		board[this.GridPos] = this;
		yield return new WaitForSeconds(0.01f);
		if(anim != null)
		{
			anim.enabled = false;
		}
		if(effect != null)
		{
			effect.gameObject.SetActive(false);
		}
		activated = false;
		// Reverses after every roll, so the next activation rolls back the other way.
		left = !left;

		baseBoard.Unlock();
	}

}

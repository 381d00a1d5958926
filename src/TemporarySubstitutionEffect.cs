/*
 * Temporarily recolors NormalTiles along its row, its column or both to the effect's own color,
 * and can restore them later. SubstituteTiles walks outward from the effect's cell and replaces
 * each differently colored NormalTile with a new one of tileColor, recording the position and
 * original color in substitutions. RevertTiles uses those records to respawn the original colors.
 * Trigger and Prepare do nothing, so the swap happens only through these two calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TemporarySubstitutionEffect : TileEffect
{
	/// <summary>
	/// Record of one replaced tile: where it was and its color before substitution.
	/// </summary>
	public class Substitution
	{
		public GridCoord pos;
		public TileColors color;
	}

	public bool horizontal;
	public bool vertical;

	private List<Substitution> substitutions = new List<Substitution>();

	

	public void SetDirections(bool v, bool h)
	{
		horizontal = h;
		vertical = v;
	}
	
	public void SetRandomDir()
	{
		
		if (UnityEngine.Random.Range(0, 2) == 0) {
			SetDirections (false, true);
				} else {
					SetDirections (true, false);
				}
	}

	public override void Prepare()
	{
	}
	
	public override void Trigger()
	{
	}

	public void SubstituteTiles()
	{
		if(horizontal)
		{
			Substitute(0, 1);
			Substitute(0, -1);
		}
		
		if(vertical)
		{
			Substitute(1, 0);
			Substitute(-1, 0);
		}

	}

	public void RevertTiles()
	{
		// Restores in reverse order of recording. Whatever tile now sits at each position is
		// replaced by a NormalTile of the recorded color, and its attached effect is kept.
		for(int i = substitutions.Count - 1; i >= 0; --i)
		{
			BaseTile t = board.TileAt(substitutions[i].pos);
			if(t != null)
			{
				TileEffect attachedEffect = t.attachedEffect;
				UnityEngine.GameObject.Destroy(t.gameObject);
				BaseTile newTile = baseBoard.SpawnTile<NormalTile>(substitutions[i].pos.row, substitutions[i].pos.col, substitutions[i].color, true);
				newTile.attachedEffect = attachedEffect;
			}
		}
		substitutions.Clear();
	}

	private void Substitute(int dr, int dc)
	{
		int row = GridPos.row;
		int col = GridPos.col;

		// Reach is the larger board dimension plus one, counting the start cell.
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
					// Exact type match. Any other tile type, an empty slot or a missing slot ends
					// the walk in this direction, while NormalTiles that already match are passed
					// over.
					if(t.GetType() == typeof(NormalTile))
					{
						if(t.TileColor != tileColor)
						{
							Substitution sub = new Substitution();
							sub.pos = t.GridPos;
							sub.color = t.TileColor;

							// The attached effect is carried from the destroyed tile to its
							// replacement.
							TileEffect effect = t.attachedEffect;
							UnityEngine.GameObject.Destroy(t.gameObject);
							BaseTile newTile = baseBoard.SpawnTile<NormalTile>(sub.pos.row, sub.pos.col, tileColor, true);
							newTile.attachedEffect = effect;

							substitutions.Add(sub);
						}
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			else
			{
				break;
			}
			
			r += dr;
			c += dc;

			i++;
		}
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
				s.Highlight(true);
				
				BaseTile t = board.TileAt(r, c);
				
				if(t != null)
				{
					// Unlike Substitute, the preview emphasizes tiles already of tileColor; a
					// blocking cell has its highlight removed before the walk stops.
					if(t.GetType() == typeof(NormalTile))
					{
						if(t.TileColor == tileColor)
						{
							t.UnFade();
							
							t.ShowButterfly();
						}
					}
					else
					{
						s.Highlight(false);
						break;
					}
				}
				else
				{
					s.Highlight(false);
					break;
				}
			}
			else
			{
				break;
			}
			
			r += dr;
			c += dc;
			i++;
		}	
	}

	
	/// <summary>
	/// Records are dropped without reverting, so RevertTiles has to run first for the original
	/// colors to come back.
	/// </summary>
	public void ReturnToObjectPool()
	{
		SetDirections(false, false);
		
		substitutions.Clear();
		
		ObjectPoolManager.Instance.Destroy(PoolId.TemporarySubstitutionEffect, gameObject);
	}
}

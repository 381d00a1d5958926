/*
 * Runs a powerup that repaints the eight tiles around a chosen coloured tile in that tile's
 * colour. UpdatePowerup accepts a tile only when it has a colour and its exact type is not Coach,
 * highlights the centre and its normal and trapped neighbours, then starts UpdateMathilda. That
 * coroutine swaps the trail effects and replaces each normal, mystery or trapped neighbour with a
 * new tile of the same type in the centre's colour. It then breaks every colour slot on the board
 * whose colour matches its tile, and calls Finished(true).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Mathilda : UIPowerup
{
	public GameObject mathildaPrefab;
	
	void Awake()
	{
	}
	protected override void OnActivate()
	{
		base.OnActivate();
		Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
	}
	
	public override bool ActivateIcon (bool activate)
	{
		if (disableInput)
			return false;
		
		if(activate)
		{
			if(!down)
				gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x+0.1f, gameObject.transform.localScale.x+0.1f, 1f);

			down = true;

			GameObject outline = transform.Find("PoweupGlow").gameObject;
			GameObject outline2 = transform.Find("PoweupGlow1").gameObject;
			outline.SetActive(true);	
			outline2.SetActive(true);	

			closeIcon.gameObject.SetActive(false);
		}
		else
		{
			if(down)
				gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x-0.1f, gameObject.transform.localScale.x-0.1f, 1f);

			down = false;

			GameObject outline = transform.Find("PoweupGlow").gameObject;
			GameObject outline2 = transform.Find("PoweupGlow1").gameObject;
			outline.SetActive(false);	
			outline2.SetActive(false);	

			closeIcon.gameObject.SetActive(false);
		}


		Animator anim = GetComponentInChildren<Animator>();
		if (anim != null)
		{
			anim.SetBool("Start_Power_Up", activate);
			anim.SetBool("End_Power_Up", !activate);
		}
		else
		{
			base.ActivateIcon(activate);
		}
		
		return true;
	}
	public override void UpdatePowerup()
	{
		if (inputDone)
			return;
		BaseTile tile = gameLogic.GetValidPowerupTile();
		
		if (tile != null)
		{
			// Uncoloured tiles and exact Coach tiles are ignored and leave inputDone unset, so a
			// later call can still accept another tile.
			if (tile.TileColor!=TileColors.None)
			{
				if (tile.GetType()!=typeof(Coach))
				{
					tile.Selected = true;
					GridCoord coord = tile.GridPos;
					for (int row=coord.row-1; row<=coord.row+1; row++)
					{
						for (int col=coord.col-1; col<=coord.col+1; col ++)
						{
							BaseTile t = gameLogic.board.TileAt (row, col);
														
							// Exact type checks: subclasses of NormalTile or TrappedTile are not
							// highlighted, and neither are mystery tiles, which are still
							// repainted later.
							if (t!=null)
								if ((t.GetType()==typeof(NormalTile)||t.GetType()==typeof(TrappedTile)))
									t.Selected = true;
						}
					}
					inputDone = true;
					Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.power_up_matilda_sfx);
					GameObject mathilda = Instantiate(mathildaPrefab, tile.transform.position + Vector3.back * 5f, Quaternion.identity) as GameObject;
					ActionStarted();
					StartCoroutine(UpdateMathilda(mathilda, tile));
				}
			}
		}
	}
	
	protected IEnumerator UpdateMathilda(GameObject mathilda, BaseTile t)
	{
		GameObject icon = transform.Find("MouseIconMatilda/matilda").gameObject;
		// The icon shrinks to 0.84 * 0.6 = 0.504 and returns to 0.84 at the end.
		LeanTween.scale(icon, Vector3.one*0.84f*0.6f, 0.3f);		
		
		List<GridCoord> coordsToChange = new List<GridCoord>(8);
		GridCoord coord = t.GridPos;
		// Ring order starts at (row, col+1) and goes round the centre cell by cell, so the 0.15 s
		// stagger below sweeps around it over 8 * 0.15 = 1.2 seconds.
		coordsToChange.Add(new GridCoord(coord.row,   coord.col+1));
		coordsToChange.Add(new GridCoord(coord.row-1, coord.col+1));
		coordsToChange.Add(new GridCoord(coord.row-1, coord.col  ));
		coordsToChange.Add(new GridCoord(coord.row-1, coord.col-1));
		coordsToChange.Add(new GridCoord(coord.row,   coord.col-1));
		coordsToChange.Add(new GridCoord(coord.row+1, coord.col-1));
		coordsToChange.Add(new GridCoord(coord.row+1, coord.col));
		coordsToChange.Add(new GridCoord(coord.row+1, coord.col+1));
		
		yield return new WaitForSeconds(0.05f);
		// Children named MouseStartTrail play during arrival and departure; all other particle
		// children play only while tiles are being repainted.
		ParticleSystem[] trails = mathilda.GetComponentsInChildren<ParticleSystem>();
		if (trails != null)
		{
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i].gameObject.name == "MouseStartTrail")
                {
                    trails[i].gameObject.SetActive(true);
                    trails[i].Play();
                }
                else
                {
                    trails[i].gameObject.SetActive(false);
                }
            }
        }
		yield return new WaitForSeconds(0.8f);
		if (trails != null)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i].gameObject.name == "MouseStartTrail")
                {
                    trails[i].gameObject.SetActive(false);
                }
                else
                {
                    trails[i].gameObject.SetActive(true);
                    trails[i].Play();
                }
            }
        }
		for (int i=0; i<8; i++)
		{
			coord = coordsToChange[i];
			BaseTile tile = gameLogic.board.TileAt (coord.row, coord.col);
			// The three checks use exact types, so at most one replaces a given tile. The old
			// tile's attachedEffect is moved onto the new tile before the old GameObject is
			// destroyed.
			if (tile!=null && tile.GetType()==typeof(NormalTile))
			{
				TileEffect eff = tile.attachedEffect;
				BaseTile newTile = gameLogic.SpawnTile< NormalTile>(tile.GridPos.row, tile.GridPos.col, t.TileColor, true);
				newTile.attachedEffect = eff;
				Destroy(tile.gameObject);
			}
			if (tile!=null && tile.GetType()==typeof(MysteryTile))
			{
				TileEffect eff = tile.attachedEffect;
				BaseTile newTile = gameLogic.SpawnTile< MysteryTile>(tile.GridPos.row, tile.GridPos.col, t.TileColor, true);
				newTile.attachedEffect = eff;
				Destroy(tile.gameObject);
			}
			if (tile!=null && tile.GetType()==typeof(TrappedTile))
			{
				TileEffect eff = tile.attachedEffect;
				TrappedTile newTile = gameLogic.SpawnTile< TrappedTile>(tile.GridPos.row, tile.GridPos.col, t.TileColor, true);
				// Trapped tiles keep their trap count, and the sprite is refreshed to show it.
				newTile.trapCount = (tile as TrappedTile).trapCount;
				newTile.UpdateSprite ();
				newTile.attachedEffect = eff;
				Destroy(tile.gameObject);
			}

			yield return new WaitForSeconds(0.15f);
		}
		
		// Runs over all tiles, not just the ring: any colour slot whose colour equals the tile
		// standing on it is broken, including matches that existed before.
		gameLogic.board.RunOnAllTiles(tt=>{
			ColorSlot s = gameLogic.board.SlotAt(tt.GridPos) as ColorSlot;
			if (s != null && s.TileColor == tt.TileColor)
				s.Break();
		}, false);
		
		if (trails != null)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i].gameObject.name == "MouseStartTrail")
                {
                    trails[i].gameObject.SetActive(true);
                    trails[i].Play();
                }
                else
                {
                    trails[i].gameObject.SetActive(false);
                }
            }
        }
		yield return new WaitForSeconds(0.8f);

		Destroy(mathilda);
		// Only the centre tile's highlight is cleared here.
		if (t != null)
			t.Selected = false;
		
		LeanTween.scale(icon, Vector3.one*0.84f, 0.3f);		
		Finished(true);
	}
	/// <summary>
	/// Starts the icon at the shrunken 0.504 size and tweens it back to 0.84.
	/// </summary>
	public override void SwitchIcon ()
    {
		GameObject icon = transform.Find ("MouseIconMatilda/matilda").gameObject;
		icon.transform.localScale = Vector3.one*0.84f * 0.6f;
		LeanTween.scale (icon, Vector3.one*0.84f, 0.3f);
	}
}

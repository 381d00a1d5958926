/*
 * Runs a powerup that hits the 3x3 block of the board around a tile reported by the game logic.
 * ActivateIcon switches the icon's pressed look. UpdatePowerup marks the block, spawns the effect
 * object, calls ActionStarted and starts UpdateGus, which applies the hits on a timed sequence and
 * then calls Finished(true). The inherited inputDone flag keeps one activation from starting the
 * sequence twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gus : UIPowerup
{
	public GameObject gusPrefab;
	public GameObject puffPrefab;
	
	void Awake()
	{
	}
	protected override void OnActivate()
	{
		base.OnActivate();
		Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
	}
	
	/// <summary>
	/// Returns false with no change while input is disabled. The down flag keeps the 0.1 size step
	/// from stacking: activating twice grows a 1.0 icon to 1.1 only once, and deactivating brings
	/// it back to 1.0. Both axes are set from localScale.x.
	/// </summary>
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

		// With an Animator child, the two opposite bools drive the icon; without one, the base
		// class handles the visual change.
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
			inputDone = true;
			tile.Selected = true;
			GridCoord coord = tile.GridPos;
			// Visits the nine cells from row-1 to row+1 and col-1 to col+1, centre included; only
			// destroyable tiles get highlighted.
			for (int row=coord.row-1; row<=coord.row+1; row++)
			{
				for (int col=coord.col-1; col<=coord.col+1; col ++)
				{
					BaseTile t = gameLogic.board.TileAt (row, col);
					if (t != null)
						if(t.canBeDestroyed)
						t.Selected = true;
				}
			}
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.power_up_gus_sfx);
			GameObject gus = Instantiate(gusPrefab, tile.transform.position + Vector3.back * 5f, Quaternion.identity) as GameObject;
			ActionStarted();
			StartCoroutine(UpdateGus(gus, tile));
		}
	}
	
	protected IEnumerator UpdateGus(GameObject gus, BaseTile t)
	{
		GameObject icon = transform.Find("MouseIconGus/gus").gameObject;
		iTween.ScaleTo(icon, Vector3.one * 0.6f, 0.3f);		

		yield return new WaitForSeconds(0.05f);
		ParticleSystem trail = gus.GetComponentInChildren<ParticleSystem>();
		if (trail != null)
		{
			trail.Play();
		}
		yield return new WaitForSeconds(0.4f);
		GameObject so = Instantiate(puffPrefab, new Vector3(gus.transform.position.x, gus.transform.position.y, gus.transform.position.z), Quaternion.identity) as GameObject;
		
		GridCoord coord = t.GridPos;
		// Slot spreading is checked on the centre tile before the block is hit, and spread_slots
		// is cleared once the loop ends.
		gameLogic.CheckSpreadableSlot(t);
		for (int row=coord.row-1; row<=coord.row+1; row++)
		{
			for (int col=coord.col-1; col<=coord.col+1; col ++)
			{
				BaseTile tile = gameLogic.board.TileAt (row, col);
				if (tile != null)
				{
					if (tile is PumpkinTile)
					{
						((PumpkinTile)tile).Puff();
						tile.Selected = false;
					}
					else
					if (tile is Coach)
					{
						((Coach)tile).SubstractConnections (1);
						tile.Selected = false;
					}
					else
					{
						// Blocker and trapped tiles get their counters set to 1 and lose their
						// highlight, then still fall through to the break check below.
						if (tile is BlockerBreakTile)
						{
							(tile as BlockerBreakTile).hitPoints = 1;
							tile.Selected = false;
						}
						if (tile is TrappedTile)
						{
							(tile as TrappedTile).trapCount = 1;
							tile.Selected = false;
						}

						if (tile.canBeDestroyed || tile is SpiderTile || tile is ReflectiveTile)
						{
							// Only the last flag differs between calls, and it is true just for
							// reflective tiles.
							gameLogic.BreakTile (tile, false, false, false, true, false, tile is ReflectiveTile);
						}
					}
				}
			}
		}
		gameLogic.spread_slots = false;
		// The effect and puff objects stay for 2.75 seconds before cleanup and Finished(true).
		yield return new WaitForSeconds(2.75f);
		Destroy(so);
		Destroy(gus);
		LeanTween.scale(icon, Vector3.one, 0.3f);		
		Finished(true);
	}

	public override void SwitchIcon ()
    {
		GameObject icon = transform.Find ("MouseIconGus/gus").gameObject;
		icon.transform.localScale = Vector3.one * 0.6f;
		LeanTween.scale (icon, Vector3.one, 0.3f);
	}
}

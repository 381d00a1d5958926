/*
 * Runs a powerup that sweeps one board column, hitting its tiles one after another. UpdatePowerup
 * takes a valid tile from the game logic, calls ActionStarted and starts the sweep on that tile's
 * column. SpawnJacqueline gathers the column into tilesToBreak, highlights it, spawns the effect
 * object and starts two coroutines that run side by side: UpdateJacqueline moves the object, hits
 * each gathered tile and calls Finished(true), while UpdateJacquelineWave only times a wave
 * sprite. OnActivate clears firstSelection and tilesToBreak so each use starts empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Jacqueline : UIPowerup
{
	public GameObject jacquelinePrefab;
	
	protected BaseTile firstSelection;
	protected List<BaseTile> tilesToBreak = new List<BaseTile>();
	/// <summary>
	/// Seconds waited before each tile in the sweep is hit.
	/// </summary>
	protected float moveDelay = 0.2f;
	
	void Awake()
	{

	}
	protected override void OnActivate ()
	{
		base.OnActivate();
		Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
		firstSelection = null;
		tilesToBreak.Clear();
	}
	/// <summary>
	/// Same as the other powerup icons: false while input is disabled, otherwise the down flag
	/// keeps the 0.1 scale step from stacking, and true is returned.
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
	/// <summary>
	/// True only for two distinct tiles at most one row and one column apart, diagonals included:
	/// (3,4) and (4,5) pass, (3,4) and (3,6) fail.
	/// </summary>
	protected bool AdjacentTiles(BaseTile a, BaseTile b)
	{
		if (a == null || b == null || a == b)
			return false;

		int r1 = a.GridPos.row;
		int c1 = a.GridPos.col;
		int r2 = b.GridPos.row;
		int c2 = b.GridPos.col;
		if (Mathf.Abs (c1-c2) > 1)
		{
			return false;
		}
		if (Mathf.Abs (r1-r2) > 1)
		{
			return false;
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
			ActionStarted();

			// Always requests the column sweep; the horizontal branch is not taken from here.
			SpawnJacqueline(tile.GridPos, false);

			firstSelection = tile;
			inputDone = true;
		}
	}
	
	protected void SpawnJacqueline(GridCoord pos, bool horizontal)
	{
		if (horizontal)
		{
			for (int i=0; i<gameLogic.board.Cols; i++)
			{
				BaseTile tile = gameLogic.board.TileAt (pos.row, i);
				if (tile != null)
				{
					tilesToBreak.Add (tile);
					tile.Selected = true;
				}
			}
		}
		else
		{
			// Rows run from the last active row down to StartActiveRows: with StartActiveRows 2
			// and ActiveRows 9, rows 10 through 2 are read, so tilesToBreak[0] is the row-10 tile.
			int r=gameLogic.board.StartActiveRows + gameLogic.board.ActiveRows - 1;
			for (int i=r; i >= gameLogic.board.StartActiveRows; i--)			
			{
				BaseTile tile = gameLogic.board.TileAt (i, pos.col);
				if (tile != null)
				{
					tilesToBreak.Add (tile);
					tile.Selected = true;
				}
			}
		}

		// At least one tile must have been gathered for this index. Vector3.back * -3 is three
		// units forward along z, plus one unit down.
		Vector3 finalPos = tilesToBreak[0].transform.position + Vector3.back * -3f + Vector3.down * 1f;
		// The prefab spawns at finalPos; initialPos is passed to the coroutine.
		Vector3 initialPos = tilesToBreak[tilesToBreak.Count-1].transform.position + Vector3.back * 7f + Vector3.up * 3f;
		GameObject jacqueline = Instantiate(jacquelinePrefab, finalPos, Quaternion.identity) as GameObject;

		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.power_up_jacqueline_sfx);

		StartCoroutine(UpdateJacqueline(jacqueline, initialPos));	

		StartCoroutine(UpdateJacquelineWave(jacqueline));
	}
	
	protected IEnumerator UpdateJacqueline(GameObject jacqueline, Vector3 initialPos)
	{
		GameObject icon = transform.Find("MouseIconJaclyn/jacqueline").gameObject;
		LeanTween.scale(icon, Vector3.one * 0.6f, 0.3f);		

		// The object moves four units along Vector3.back once its trail starts, and moves back by
		// the same amount after the last hit.
		Vector3 newPos = jacqueline.transform.position + Vector3.back * 4f;

		yield return new WaitForSeconds(0.05f);

		ParticleSystem trail = jacqueline.GetComponentInChildren<ParticleSystem>();
		if (trail != null)
		{
			trail.Play();
		}
		yield return new WaitForSeconds(0.25f);
		
		LeanTween.move(jacqueline, newPos, 0.2f);

		// The first hit lands 0.05 + 0.25 + 1.3 + 0.2 = 1.8 seconds after start, and each further
		// tile adds moveDelay, so a nine-tile column finishes its hits at 3.4 seconds.
		yield return new WaitForSeconds(1.3f);

		for (int i=0; i<tilesToBreak.Count; i++)
		{
			if (tilesToBreak[i] != null)
			{
				BaseTile t = tilesToBreak[i];
				yield return new WaitForSeconds(moveDelay);
				if (t is PumpkinTile)
				{
					((PumpkinTile)t).Puff();
				}
				else
				if (t is Coach)
				{
					((Coach)t).SubstractConnections (1);
				}
				else
				{
					// Counters are forced to 1 before the break check. Pumpkins and coaches skip
					// that check and take their own single hit.
					if (t is BlockerBreakTile)
					{
						(t as BlockerBreakTile).hitPoints = 1;
					}
					if (t is TrappedTile)
					{
						(t as TrappedTile).trapCount = 1;
					}

					if (t.canBeDestroyed || t is SpiderTile || t is ReflectiveTile)
					{
						gameLogic.BreakTile (t, false, false, false, true, false, t is ReflectiveTile);
					}
				}

				// spawn score text
				if (t != null)
				{
					gameLogic.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);	
				}
			}
		}
		newPos = jacqueline.transform.position - Vector3.back * 4f;
		LeanTween.move(jacqueline, newPos, 0.2f);

		yield return new WaitForSeconds(0.4f);
		// The list is shared with SpawnJacqueline, so it is cleared only after the last hit.
		tilesToBreak.Clear();
		Destroy(jacqueline);
		LeanTween.scale(icon, Vector3.one, 0.3f);		
		Finished(true);
	}
	
	protected IEnumerator UpdateJacquelineWave(GameObject jacqueline)
	{
		GameObject wave = jacqueline.transform.Find("jacqueline/Bip001/WaveSprite").gameObject;

		wave.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
		// Two seconds in, the wave fades in and plays its particles for 0.6 seconds, then fades
		// out and its particle object is switched off.
		yield return new WaitForSeconds(2f);
		LeanTween.alpha(wave, 1f, 0.3f);
		wave.GetComponentInChildren<ParticleSystem>().Play();
		yield return new WaitForSeconds(0.6f);
		LeanTween.alpha(wave, 0f, 0.3f);
		wave.GetComponentInChildren<ParticleSystem>().Stop();

		wave.GetComponentInChildren<ParticleSystem>().gameObject.SetActive(false);
	}

	public override void SwitchIcon ()
    {
		GameObject icon = transform.Find ("MouseIconJaclyn/jacqueline").gameObject;
		icon.transform.localScale = Vector3.one * 0.6f;
		LeanTween.scale (icon, Vector3.one, 0.3f);
	}
}

/*
 * Pumpkin tile that grows one level each time it is hit and shrinks when DeflatePumpkin finds it
 * was not hit, playing an animator state for each change. TriggerDestroy and Puff raise the level
 * and set touched; DeflatePumpkin reads and clears touched and skips its first call after spawn.
 * At max_level the pumpkin cannot move, and once StartPumpkin locks the board, UpdatePumpkin makes
 * it explode before unlocking. Explode clears tiles in eight directions through DestroyLine and
 * ExplodeTile, plays the puff in Jump, then breaks its slot and destroys itself.
 */
using System.Collections;
using UnityEngine;
using Mp.Pvp;
using UnifiedLeaderboardEnums;

public class PumpkinTile : NormalTile
{
	/// <summary>
	/// When set, the next DeflatePumpkin call only clears it, so a fresh pumpkin is not shrunk on
	/// its first pass.
	/// </summary>
	public bool just_spawned = false;

	/// <summary>
	/// Kept within min_level..max_level by every method that changes it; at max_level UpdatePumpkin
	/// explodes the pumpkin.
	/// </summary>
	public int level = 1;
	public int max_level = 5;
	public int min_level = 1;
	public int start_level = 3;
	public float start_scale = 1.0f;

	public GameObject puffPrefab;

	public Animator pumpkin;

	/// <summary>
	/// Set by TriggerDestroy and Puff and cleared at the end of each DeflatePumpkin, so a hit
	/// between two calls spares one shrink.
	/// </summary>
	public bool touched = false;
	bool exploded = false;

	/// <summary>
	/// Last state name asked for; null when the change has no animation.
	/// </summary>
	public string anim_state;

	/// <summary>
	/// A null name leaves the animator on its current state; otherwise the state for level l in the
	/// given direction is played.
	/// </summary>
	public void ShowLevel(int l, bool up)
	{

		if (up) {
			anim_state = GetUpAnimatonStateName (l);
		} else {
			anim_state = GetDownAnimatonStateName (l);
		}

		if (anim_state != null) {
			pumpkin.Play (anim_state);
		}
	}

	/// <summary>
	/// Only levels 2 to 5 have a grow state; 1 and any other value give null.
	/// </summary>
	public string GetUpAnimatonStateName(int l)
	{
		switch (l) {
		case 1:
			return null;
		case 2:
			return "dovleac1_2";
		case 3:
			return "dovleac2_3";
		case 4:
			return "dovleac_3_4";
		case 5:
			return "dovleac_4_5";
		default:
			return null;
		}
	}

	/// <summary>
	/// Only levels 1 to 3 have a shrink state, so shrinking into 4 plays nothing.
	/// </summary>
	public string GetDownAnimatonStateName(int l)
	{
		switch (l) {
		case 1:
			return "dovleac2_1";
		case 2:
			return "dovleac_3_2";
		case 3:
			return "dovleac4_3";
		case 4:
			return null;
		case 5:
			return null;
		default:
			return null;
		}
	}
		
	public void DeflatePumpkin () {

		if (just_spawned) {
			// do nothing
			just_spawned = false;
		}
		else if (!touched) { 	
			level--;
		
			// At min_level the decrement is undone, so a level-1 pumpkin stays at 1 and replays
			// its level-1 shrink state.
			if (level < min_level) {
				level = min_level;
			}

			ShowLevel (level, false);

			// The shrink sound plays only for a level strictly between the bounds: 3 to 2 plays
			// it, 2 to 1 does not.
			if (level < max_level && level > min_level) {
				Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.pumpkin_shrink, false, 1f);
			}
		}

		touched = false;
	}

	public void StartPumpkin () {
		// The board stays locked until UpdatePumpkin unlocks it, after any explosion has finished.
		baseBoard.Lock ();
		StartCoroutine (UpdatePumpkin ());
	}

	public IEnumerator UpdatePumpkin () {
		bool at_max = (level == max_level);

		if (at_max) {
			yield return StartCoroutine (Explode ());
		}

		baseBoard.Unlock ();
	}

	/// <summary>
	/// A hit grows the pumpkin instead of destroying it; silent is not used. Reaching max_level
	/// clamps the level, stops it moving and skips the grow sound on that last step.
	/// </summary>
	public override void TriggerDestroy (bool silent = false)
	{	
		touched = true;

		level++;
		
		if (level >= max_level) {
			level = max_level;
			canBeMoved = false;
		}

		if (level < max_level) {
			Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.pumpkin_grow, false, 1f);
		}

		ShowLevel (level, true);
	}

	public void Puff () {
		touched = true;

		// Not awaited, so Puff returns before the pumpkin reaches max_level.
		StartCoroutine (MaxInflate ());
	}

	/// <summary>
	/// Shows every intermediate level in order, 0.01 s apart: from 2 it shows 3, 4 and 5, with
	/// sound for 3 and 4 only.
	/// </summary>
	public IEnumerator MaxInflate () {
		while (level < max_level) {
			level++;

			if (level < max_level) {
				Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.pumpkin_grow, false, 1f);
			}

			ShowLevel (level, true);

			yield return new WaitForSeconds (0.01f);
		}

		canBeMoved = false;
	}

	public void HideNumber () {
	}

	public IEnumerator Explode () {
		exploded = true;

		// baseBoard must be a ConnectGame or the cast throws. The loop below waits until the
		// current state has played once and no transition runs.
		yield return StartCoroutine (((ConnectGame)baseBoard).WaitForStableBoard ());

		while ((pumpkin.GetCurrentAnimatorStateInfo (0).normalizedTime < 1) || pumpkin.IsInTransition (0)) {
			yield return new WaitForSeconds (0.01f);
		}

		Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.pumpkin_sequence, false, 1f);

		yield return new WaitForSeconds (0.5f);

		// Restarts the state from time 0 on the default layer at normal speed.
		pumpkin.Play ("dovleac_5_6", -1, 0f);
		pumpkin.speed = 1f;

		// Shifts the pumpkin 0.3 along negative z; AbsorbTile aims at the depth it had before this
		// shift.
		transform.position += Vector3.back * 0.3f;

		float wait_time = 0.30f;

		// Orthogonal lines reach two cells out and diagonals, fired 0.3 s later, one cell; none of
		// these coroutines is awaited.
		StartCoroutine (DestroyLine (0, 1, 2));
		StartCoroutine (DestroyLine (0, -1, 2));
		StartCoroutine (DestroyLine (1, 0, 2));
		StartCoroutine (DestroyLine (-1, 0, 2));

		yield return new WaitForSeconds (wait_time);

		StartCoroutine (DestroyLine (1, 1, 1));
		StartCoroutine (DestroyLine (1, -1, 1));
		StartCoroutine (DestroyLine (-1, 1, 1));
		StartCoroutine (DestroyLine (-1, -1, 1));

		yield return new WaitForSeconds (0.8f);

		yield return StartCoroutine (Jump ());

		// The flag stops a second destruction; the slot under the pumpkin is broken before
		// FinalDestruction.
		if (!isBeingDestroyed) {
			isBeingDestroyed = true;

			NormalSlot s = board.SlotAt (GridPos);
			if (s != null) {
				if (s is BreakableSlot) {
					BreakableSlot b = s as BreakableSlot;
					b.Break ();
				}

				if (s is HidingSlot) {
					HidingSlot b = s as HidingSlot;
					b.Brake ();
				}
			}

			FinalDestruction ();
		}
	}

	/// <summary>
	/// Handles one tile reached by a blast line. An attached effect is handed to the board with the
	/// tile's colour and detached. Wheels and reflectors that cannot be destroyed are activated or
	/// reflect blue.
	/// </summary>
	public void ExplodeTile (BaseTile t, int dr, int dc, int max)
	{
		if (t != null) {
			if (t.canBeDestroyed) {
				if (t.attachedEffect != null) {
					baseBoard.AddEffectToTrigger (t.attachedEffect, t.TileColor);
					t.attachedEffect = null;
				}

				// Only exact NormalTile instances are absorbed; max here is the step index from
				// DestroyLine, used by AbsorbTile for its flight time.
				if (t.GetType () == typeof(NormalTile)) {
					baseBoard.BreakTile (t, false, false, false, false, false, false);
					StartCoroutine (AbsorbTile ((NormalTile)t, dr, dc, max));
				} else if (t is Coach) {
					((Coach)t).SubstractConnections (1);
				} else {
					baseBoard.BreakTile (t, false, false, false, true, false, true);

					baseBoard.SpawnTileScoreText (t.transform.position, t.tileScore, t.tileScoreColor);
				}
			} else if (t is WheelTile) {
				((WheelTile)t).Activate ();
			} else if (t is ReflectiveTile) {
				((ReflectiveTile)t).Reflect (TileColors.Blue);
			}
		}
	}

	protected IEnumerator AbsorbTile (NormalTile t, int dr, int dc, int max)
	{	
		// Tiles with a white sprite flash white and hide their own sprite before flying.
		if (t.whiteSprite != null) {
			t.shineMask.gameObject.SetActive (false);
			t.whiteSprite.SetActive (true);
			LeanTween.alpha (t.whiteSprite, 0.8f, 0.2f).setFrom (0);
			yield return new WaitForSeconds (0.3f);

			t.GetComponent<SpriteRenderer> ().enabled = false;

			yield return new WaitForSeconds (0.1f);
		}

		float factor = 0.5f;
		// Diagonal tiles arc 0.5 up at the midpoint; tiles on a row or column fly straight.
		if (dr == 0 || dc == 0) {
			factor = 0f;
		}

		float time = 0.3f;
		// A tile two steps out takes 0.6 s, an adjacent one 0.3 s.
		if (max > 1) {
			time = 0.6f;
		}

		// Path: the tile position twice, the raised midpoint, then the target twice.
		Vector3[] path = new Vector3[5];

		path [0] = t.gameObject.transform.position;
		path [1] = t.gameObject.transform.position;
		path [3] = gameObject.transform.position - Vector3.back * 0.3f;
		path [4] = gameObject.transform.position - Vector3.back * 0.3f;

		path [2] = (t.gameObject.transform.position + gameObject.transform.position - Vector3.back * 0.3f) / 2f + Vector3.up * factor;

		LeanTween.moveSpline (t.gameObject, path, time);

		LeanTween.alpha (t.gameObject, 0.2f, time);
		// Grows to 1.5 over the first half and shrinks to zero over the second while fading to 0.2
		// alpha.
		LeanTween.scale (t.gameObject, Vector3.one * 1.5f, time / 2f);

		yield return new WaitForSeconds (time / 2f);

		LeanTween.scale (t.gameObject, Vector3.zero, time / 2f);

		yield return new WaitForSeconds (time / 2f);

		// Destroyed silently once it has shrunk into the pumpkin.
		t.TriggerDestroy (true);
	}

	/// <summary>
	/// Walks from the pumpkin's cell in steps of (dr, dc) over max+1 cells, skipping its own cell.
	/// Empty cells are passed over; a tile that line destroyers cannot pass through ends the walk.
	/// </summary>
	protected IEnumerator DestroyLine (int dr, int dc, int max)
	{
		int row = GridPos.row;
		int col = GridPos.col;

		int r = row;
		int c = col;

		for (int i = 0; i <= max; i++) {
			BaseTile t = board.TileAt (r, c);
			if (t != null && t != this) {
				ExplodeTile (t, dr, dc, i);

				if (!t.canLineDestroyerPassThrough) {
					break;
				}
			}

			r = r + dr;
			c = c + dc;

			// Staggers the hits outward 0.05 s per cell.
			yield return new WaitForSeconds (0.05f);
		}

		yield return new WaitForSeconds (0.5f);
	}

	protected GameObject SpawnMainDestroyEffect ()
	{
		// Storing the sum in a Vector2 discards its z component.
		Vector2 newPos = transform.position + Vector3.back;
		GameObject go = ObjectPoolManager.Instance.Spawn (PoolId.LineDestroyerEffect, newPos, Quaternion.identity, true);
		return go;
	}

	public override void HideButterfly () {

	}

	/// <summary>
	/// Puff particles are parented to the pumpkin; score text follows after 0.3 s, 1 s in total.
	/// </summary>
	public IEnumerator Jump () {
		GameObject go = Instantiate (puffPrefab, transform.position + Vector3.back * 5f, Quaternion.identity) as GameObject;
		go.transform.parent = transform;
		go.GetComponent<ParticleSystem>().Play ();

		yield return new WaitForSeconds (0.3f);

		baseBoard.SpawnTileScoreText (transform.position, tileScore, Color.yellow);

		yield return new WaitForSeconds (0.7f);
	}
}

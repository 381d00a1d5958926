/*
 * Spider tile with a countdown label showing max_level - level + 1 turns left. StartSpider locks
 * the board and UpdateSpider unlocks it after either raising the level or, at max_level, turning
 * adjacent plain tiles into webs and jumping onto a plain tile, which wraps the level to
 * min_level. Blinking starts when one turn is left and stops on wrap or after webs spawn. On the
 * last active row the spider is removed rather than falling.
 */
using System;
using System.Collections;
using UnityEngine;
using Mp.Pvp;
using UnifiedLeaderboardEnums;

public class SpiderTile : NormalTile
{
	/// <summary>
	/// Set at the end of Jump; while true StartSpider does nothing.
	/// </summary>
	public bool jumped = false;
	/// <summary>
	/// Makes the next UpdateLevel only clear this flag, so a new spider skips one count.
	/// </summary>
	public bool just_spawned = false;

	/// <summary>
	/// trapCount given to each TrappedTile that SpawnWebs creates.
	/// </summary>
	public int webs = 2;
	public int level = 1;
	public int max_level = 5;
	public int min_level = 1;
	public float moveDuration = 0.1f;

	/// <summary>
	/// ShowLevel needs at least three entries: index 2 for levels 1-2, 1 for 3-4, 0 for 5.
	/// </summary>
	public Sprite[] sprites;

	public Sprite blinkSprite1;
	public Sprite blinkSprite2;

	public GameObject puffPrefab;

	public TextMesh number;

	public override void StartPulsing()
	{
		// Starts the coroutine by name, so a method named Pulse must exist on this object.
		base.StartCoroutine("Pulse");
	}

	public void ShowLevel()
	{
		// Levels outside 1..5 keep the current sprite.
		if (level == 1 || level == 2) {
			GetComponent<SpriteRenderer> ().sprite = sprites [2];
		}

		if (level == 3 || level == 4) {
			GetComponent<SpriteRenderer> ().sprite = sprites [1];
		}

		if (level == 5) {
			GetComponent<SpriteRenderer> ().sprite = sprites [0];
		}

		// With max_level 5, level 1 shows 5 and level 5 shows 1, drawn in red.
		number.text = (max_level - level + 1).ToString ();

		if (max_level - level + 1 > 1) {
			number.color = Color.black;
		} else {
			number.color = Color.red;
		}
	}

	public void StartSpider ()
	{
		if (!jumped) {
			baseBoard.Lock ();
			StartCoroutine (UpdateSpider ());
		}
	}

	IEnumerator UpdateLevel ()
	{
		if (just_spawned) {
			// do nothing
			just_spawned = false;
		} else {
			level++;

			// Reaching exactly max_level warns with a sound and starts blinking.
			if (level == max_level) {
				Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_one_turn_away_sfx, false, 1f);
				StartBlinking ();
			}

			// Passing max_level wraps to min_level: 5 becomes 6, then 1.
			if (level > max_level) {
				level = min_level;
				StopBlinking ();
			}

			ShowLevel ();
			yield return new WaitForSeconds (0.01f);
		}
		yield break;
	}

	/// <summary>
	/// Counts exact NormalTile neighbours up, left, right and down and succeeds with at least
	/// target_tiles of them. With avoid_blockers, an empty or BlockerTile neighbour in any
	/// direction returns false.
	/// </summary>
	bool CanSpawnWebs (GridCoord pos, int target_tiles, bool avoid_blockers = false)
	{
		int normal_count = 0;

		// Up
		BaseTile upTile = board.TileAt ((pos.row - 1), pos.col);
		if (upTile != null && upTile.GetType () == typeof(NormalTile)) {
			normal_count++;
		}

		if (avoid_blockers) {
			if (upTile == null || upTile is BlockerTile) {
				return false;
			}
		}

		// Left
		BaseTile leftTile = board.TileAt ((pos.row), (pos.col - 1));
		if (leftTile != null && leftTile.GetType () == typeof(NormalTile)) {
			normal_count++;
		}

		if (avoid_blockers) {
			if (leftTile == null || leftTile is BlockerTile) {
				return false;
			}
		}

		// Right
		BaseTile rightTile = board.TileAt ((pos.row), (pos.col + 1));
		if (rightTile != null && rightTile.GetType () == typeof(NormalTile)) {
			normal_count++;
		}

		if (avoid_blockers) {
			if (rightTile == null || rightTile is BlockerTile) {
				return false;
			}
		}

		// Down
		BaseTile downTile = board.TileAt (pos.row + 1, pos.col);
		if (downTile != null && downTile.GetType() == typeof(NormalTile)) {
			normal_count++;
		}

		if (avoid_blockers) {
			if (downTile == null || downTile is BlockerTile) {
				return false;
			}
		}

		return normal_count >= target_tiles;
	}

	/// <summary>
	/// Visits up, left, right and down in that order, waiting 0.1 s after each change. A
	/// TrappedTile neighbour gains one trap up to 3; an exact NormalTile is replaced by a
	/// TrappedTile of its colour.
	/// </summary>
	IEnumerator SpawnWebs ()
	{
		int webCount = 0;

		// The puff object lasts for the whole sequence and is destroyed at the end.
		GameObject go = Instantiate (puffPrefab, transform.position + Vector3.back * 5f, Quaternion.identity) as GameObject;

		// Up
		BaseTile upTile = board.TileAt (GridPos.row - 1, GridPos.col);

		if (upTile != null && upTile.GetType () == typeof(TrappedTile)) {
			if ((upTile as TrappedTile).trapCount < 3) {
				(upTile as TrappedTile).trapCount++;
			}

			upTile.UpdateSprite ();

			yield return new WaitForSeconds (0.1f);
		}

		if (upTile != null && upTile.GetType () == typeof(NormalTile)) {
			TileEffect eff = upTile.attachedEffect;

			// A line destroy effect returns to its pool instead of moving to the new tile; any
			// other effect is carried over.
			if (eff is LineDestroyEffect) {
				((LineDestroyEffect)eff).ReturnToObjectPool ();
				eff = null;
			}

			TrappedTile newTile = baseBoard.SpawnTile<TrappedTile> (upTile.GridPos.row, upTile.GridPos.col, upTile.TileColor, true);

			// Sounds cycle through three entries, one per web made.
			Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_web [webCount % 3], false, 1f);
			webCount++;

			newTile.trapCount = webs;
			newTile.attachedEffect = eff;
			newTile.UpdateSprite ();
	
			// The old tile is destroyed only after the replacement exists, then the board is told
			// of the new object.
			Destroy (upTile.gameObject);

			baseBoard.OnBoardObjectSpawned (newTile, true);

			yield return new WaitForSeconds (0.1f);
		}

		// Left
		BaseTile leftTile = board.TileAt (GridPos.row, GridPos.col - 1);

		if (leftTile != null && leftTile.GetType () == typeof(TrappedTile)) {
			if ((leftTile as TrappedTile).trapCount < 3) {
				(leftTile as TrappedTile).trapCount++;
			}

			leftTile.UpdateSprite ();

			yield return new WaitForSeconds (0.1f);
		}

		if (leftTile != null && leftTile.GetType () == typeof(NormalTile)) {
			TileEffect eff = leftTile.attachedEffect;

			if (eff is LineDestroyEffect) {
				((LineDestroyEffect)eff).ReturnToObjectPool ();
				eff = null;
			}

			TrappedTile newTile = baseBoard.SpawnTile<TrappedTile> (leftTile.GridPos.row, leftTile.GridPos.col, leftTile.TileColor, true);

			Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_web [webCount % 3], false, 1f);
			webCount++;

			newTile.trapCount = webs;
			newTile.attachedEffect = eff;
			newTile.UpdateSprite ();

			Destroy (leftTile.gameObject);

			baseBoard.OnBoardObjectSpawned (newTile, true);

			yield return new WaitForSeconds (0.1f);
		}

		// Right
		BaseTile rightTile = board.TileAt (GridPos.row, GridPos.col + 1);

		if (rightTile != null && rightTile.GetType () == typeof(TrappedTile)) {
			if ((rightTile as TrappedTile).trapCount < 3) {
				(rightTile as TrappedTile).trapCount++;
			}

			rightTile.UpdateSprite ();

			yield return new WaitForSeconds (0.1f);
		}

		if (rightTile != null && rightTile.GetType () == typeof(NormalTile)) {
			TileEffect eff = rightTile.attachedEffect;

			if (eff is LineDestroyEffect) {
				((LineDestroyEffect)eff).ReturnToObjectPool ();
				eff = null;
			}

			TrappedTile newTile = baseBoard.SpawnTile<TrappedTile> (rightTile.GridPos.row, rightTile.GridPos.col, rightTile.TileColor, true);
	
			Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_web [webCount % 3], false, 1f);
			webCount++;

			newTile.trapCount = webs;
			newTile.attachedEffect = eff;
			newTile.UpdateSprite ();

			Destroy (rightTile.gameObject);

			baseBoard.OnBoardObjectSpawned (newTile, true);

			yield return new WaitForSeconds (0.1f);
		}

		// Down
		BaseTile downTile = board.TileAt (GridPos.row + 1, GridPos.col);

		if (downTile != null && downTile.GetType () == typeof(TrappedTile)) {
			if ((downTile as TrappedTile).trapCount < 3) {
				(downTile as TrappedTile).trapCount++;
			}

			downTile.UpdateSprite ();

			yield return new WaitForSeconds (0.1f);
		}

		if (downTile != null && downTile.GetType () == typeof(NormalTile)) {
			TileEffect eff = downTile.attachedEffect;

			if (eff is LineDestroyEffect) {
				((LineDestroyEffect)eff).ReturnToObjectPool ();
				eff = null;
			}

			TrappedTile newTile = baseBoard.SpawnTile<TrappedTile> (downTile.GridPos.row, downTile.GridPos.col, downTile.TileColor, true);
	
			Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_web [webCount % 3], false, 1f);
			webCount++;

			newTile.trapCount = webs;
			newTile.attachedEffect = eff;
			newTile.UpdateSprite ();

			Destroy (downTile.gameObject);

			baseBoard.OnBoardObjectSpawned (newTile, true);

			yield return new WaitForSeconds (0.1f);
		}

		StopBlinking ();

		Destroy (go);
	}

	/// <summary>
	/// Flies along a raised arc onto the tile from GetJumpPosition and takes its cell, then
	/// advances the level; with no target only the sound and level update happen.
	/// </summary>
	IEnumerator Jump ()
	{
		BaseTile jump_tile = null;

		jump_tile = GetJumpPosition (0);

		Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.spider_enter_and_move_sfx, false, 1f);

		if (jump_tile != null) {	
			// Flight time is moveDuration times grid distance: 3 rows and 4 columns away gives 5 ×
			// 0.1 = 0.5 s.
			float dx = (jump_tile.GridPos.row - GridPos.row);
			float dy = (jump_tile.GridPos.col - GridPos.col);
			float distance = Mathf.Sqrt (dx * dx + dy * dy);

			Vector3 newTilePos = ScreenPosition (jump_tile.GridPos.row, jump_tile.GridPos.col);
			// The midpoint is raised 2 and moved 10 along negative z.
			Vector3 medTilePos =  new Vector3 ((transform.localPosition.x + newTilePos.x) / 2, (transform.localPosition.y + newTilePos.y) / 2 + 2f, transform.localPosition.z - 10);

			Vector3[] path = new Vector3[3];
			path [0] = gameObject.transform.localPosition;
			path [1] = medTilePos;
			path [2] = newTilePos;

			iTween.MoveTo (gameObject, iTween.Hash ("position", newTilePos, "path", path, "islocal", true, "movetopath", false, "easetype", iTween.EaseType.linear, "time", moveDuration * distance));

			yield return new WaitForSeconds (moveDuration * distance);

			// The board is updated only after the flight, so the spider keeps its old cell until
			// then.
			board [GridPos] = null;
			GridPos.row = jump_tile.GridPos.row;
			GridPos.col = jump_tile.GridPos.col;
			board [GridPos] = this;

			SnapToScreenPosition ();

			// Line destroy and temporary substitution effects return to their pools before the
			// target tile is destroyed.
			if (jump_tile.attachedEffect != null) {
				if (jump_tile.attachedEffect is LineDestroyEffect) {
					((LineDestroyEffect)jump_tile.attachedEffect).ReturnToObjectPool ();
				}

				if (jump_tile.attachedEffect is TemporarySubstitutionEffect) {
					((TemporarySubstitutionEffect)jump_tile.attachedEffect).ReturnToObjectPool ();
				}
			}

			Destroy (jump_tile.gameObject);
		}

		yield return StartCoroutine (UpdateLevel ());

		jumped = true;
	}

	/// <summary>
	/// Scans only row StartActiveRows, from a random column rightward, then from column 0, with the
	/// spider's own column last. With 7 columns, column 4 and the spider in 2, the order is
	/// 4,5,6,0,1,3,2. Returns the first exact NormalTile or null.
	/// </summary>
	BaseTile GetJumpPosition (int target_tiles)
	{
		int currentRows = board.StartActiveRows + 1; // + spider spawning row

		int start = board.StartActiveRows;

		int column = UnityEngine.Random.Range (0, board.Cols);

		for (int i = start; i < currentRows; i++) {

			int start_index = 0;

			if (i == start) {
				start_index = column;
			}

			for (int j = column; j < board.Cols; j++) {
				if (j == GridPos.col)
					continue;

				BaseTile tile = board.TileAt (i, j);

				if (tile != null && tile.GetType () == typeof(NormalTile)) {
					return tile;
				}
			}

			if (i == start) {
				for (int j = 0; j < column; j++) {
					if (j == GridPos.col)
						continue;
					
					BaseTile tile = board.TileAt (i, j);

					if (tile != null && tile.GetType () == typeof(NormalTile)) {
						return tile;
					}
				}
			}

			BaseTile ownColumnTile = board.TileAt (i, GridPos.col);

			if (ownColumnTile != null && ownColumnTile.GetType () == typeof(NormalTile)) {
				return ownColumnTile;
			}
		}

		return null;
	}

	public IEnumerator UpdateSpider ()
	{
		bool at_max = (level == max_level);

		if (at_max) {
			
			// Webs are spun only with at least one plain neighbour; the jump happens either way.
			if (CanSpawnWebs (GridPos, 1)) {
				yield return StartCoroutine (SpawnWebs ());
			}

			yield return StartCoroutine (Jump ());
		} else {
			yield return StartCoroutine (UpdateLevel ());
		}

		// Reached on every path, releasing the lock from StartSpider.
		baseBoard.Unlock ();
	}

	protected override bool CheckForFall (bool heavy = false)
	{
		// Last active row index: 2 start rows and 8 active rows give 9.
		int lastRow = board.StartActiveRows + board.ActiveRows - 1;
		// Unless the tile at its position is a PortalTileIn, the spider is removed with the drop
		// sound and reports a fall.
		if (GridPos.row == lastRow && !(board.TileAt(GridPos) is PortalTileIn))
		{
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.drop_tile_remove_sfx, false, 1f);
			FinalDestruction();

			return true;
		}
		else
		{
			return base.CheckForFall(heavy);
		}
	}

	public override void TriggerDestroy(bool silent = false)
	{	
		// Repeat calls do nothing once destruction has begun; the slot beneath is broken first.
		if (isBeingDestroyed)
		{
			return;
		}
		isBeingDestroyed = true;

		NormalSlot s = board.SlotAt(GridPos);
		if (s != null)
		{	
			if (s is BreakableSlot)
			{
				BreakableSlot b = s as BreakableSlot;	
				b.Break ();
			}

			if (s is HidingSlot)
			{
				HidingSlot b = s as HidingSlot;
				b.Brake ();
			}
		}

		// Silent destruction skips the NormalDestruction animation.
		if (silent)
		{
			FinalDestruction();
			return;
		}
		StartCoroutine(NormalDestruction());
	}

	public void StartBlinking()
	{
		StartShining();
	}

	public void StopBlinking()
	{
		StopShining();
		// Reapplies the level sprite and label after shining stops.
		ShowLevel ();
	}

	/// <summary>
	/// Swaps between the two blink sprites every 0.3 s for as long as it runs.
	/// </summary>
	protected IEnumerator Blink()
	{
		while (true)
		{
			if (GetComponent<SpriteRenderer>().sprite == blinkSprite1)
			{
				GetComponent<SpriteRenderer>().sprite = blinkSprite2;
			}
			else
			{
				GetComponent<SpriteRenderer>().sprite = blinkSprite1;
			}

			yield return new WaitForSeconds(0.3f);
		}
	}

	public override void HideButterfly () {

	}

	/// <summary>
	/// Clears sprite references when the spider is destroyed.
	/// </summary>
	protected void OnDestroy()
	{
		for(int i = 0; i < sprites.Length; i++)
		{
			sprites[i] = null;
		}
		blinkSprite1 = null;
		blinkSprite2 = null;
	}
}

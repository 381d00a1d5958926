/*
 * Walks a stag tile cell by cell along the waypoints in pathSlots. StartMoving locks the board and
 * runs Move, which steps toward pathSlots[currentTarget] using the sign of the row and column
 * differences, so a step can be diagonal. The stag passes through empty cells and blockers,
 * breaking any tile that carries an attached effect, and stops at any other tile or at a
 * TrappedTile. Reaching the last waypoint destroys the stag; stopping earlier records progress in
 * levelData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeerTile : NormalTile
{
	public float moveDuration = 0.2f;
	[System.NonSerialized] public List<DeerPathSlot> pathSlots;

	public Transform stag;
	[System.NonSerialized] public int currentTarget = 0;
	protected Animator animator;
	// A blocker the stag stands on, put back on the board when it walks on.
	private BaseTile underTile;

	protected override void Awake()
	{
		base.Awake();
		animator = stag.GetComponent<Animator>();
	}

	public void Start()
	{
		// Turns the stag 180° about y when pathSlots[1] lies in a lower column, so at least two
		// path slots are required.
		GridCoord first_target = pathSlots[1].GridPos;
		int dc = System.Math.Sign(first_target.col - GridPos.col);
		
		if (dc < 0)
			stag.transform.Rotate(0, 180, 0);
	}

	public void StartMoving()
	{
		baseBoard.Lock();
		StartCoroutine(Move());
	}

	private IEnumerator Move()
	{
		GridCoord targetPos = pathSlots[currentTarget].GridPos;
		int dr = System.Math.Sign(targetPos.row - GridPos.row);
		int dc = System.Math.Sign(targetPos.col - GridPos.col);

		GridCoord nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
		BaseTile nextTile = board.TileAt(nextSlot);
		
		// A non-blocker or trapped tile with no effect in the first cell ends the move at once,
		// with no animation and no progress update.
		if (nextTile != null)
			if (!(nextTile is BlockerTile) || nextTile is TrappedTile)
				if (nextTile.attachedEffect == null)
				{
					baseBoard.Unlock();
					yield break;
				}
		
		animator.SetTrigger("run");
		while ((nextTile == null || nextTile is BlockerTile || nextTile.attachedEffect != null) && !(nextTile is TrappedTile))
		{
			Vector3 newPos = ScreenPosition(nextSlot.row, nextSlot.col);
			// The stag is turned to face the move only on same-height steps.
			if (newPos.y == transform.localPosition.y)
			{
				Quaternion rot = Quaternion.FromToRotation(Vector3.forward, newPos - transform.localPosition);
				stag.localRotation = rot;
			}
			LeanTween.moveLocal(gameObject, newPos, moveDuration);
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.stag_move_sfx, true, 1f);
			yield return new WaitForSeconds(moveDuration);
			
			// The vacated cell gets back whatever lay under the stag (null or a blocker) before
			// the stag claims the new cell.
			board[GridPos] = underTile;
			GridPos.row = nextSlot.row;
			GridPos.col = nextSlot.col;
			board[GridPos] = this;
			SnapToScreenPosition();

			if (nextTile != null && nextTile.attachedEffect != null)
			{
				baseBoard.AddEffectToTrigger(nextTile.attachedEffect, nextTile.TileColor);
				baseBoard.BreakTile(nextTile, true, true, false, true, true, true);
				baseBoard.SpawnTileScoreText(nextTile.transform.position, nextTile.tileScore, nextTile.tileScoreColor);
				// Nulling here means the broken tile is not restored when the stag moves on.
				nextTile = null;
			}
			underTile = nextTile;
			
			dr = System.Math.Sign(targetPos.row - GridPos.row);
			dc = System.Math.Sign(targetPos.col - GridPos.col);
			nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
			nextTile = board.TileAt(nextSlot);
			if (dr == 0 && dc == 0)
			{
				// At the final waypoint this branch returns, skipping the levelData update and the
				// idle trigger below.
				if (currentTarget >= pathSlots.Count - 1)
				{
					baseBoard.Unlock();
					FinalDestruction();
					// Puts back any tile still lying under the stag in the last cell, after
					// FinalDestruction.
					board[GridPos] = underTile;
					yield break;
				}
				currentTarget++;
				targetPos = pathSlots[currentTarget].GridPos;
				dr = System.Math.Sign(targetPos.row - GridPos.row);
				dc = System.Math.Sign(targetPos.col - GridPos.col);
				nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
				nextTile = board.TileAt(nextSlot);
			}
		}
		baseBoard.levelData.completed = currentTarget;
		baseBoard.levelData.target = pathSlots.Count;

		baseBoard.Unlock();
		animator.SetTrigger("idle");
	}
}

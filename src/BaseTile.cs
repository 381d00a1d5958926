/*
 * Gives board tiles gravity. Each physics step, UpdatePhysics has a resting tile look for a free
 * cell below or a diagonal slide, and moves a falling tile toward its target. A fall or slide
 * claims the new board cell at once through StartFallingToPos. UpdateMovement then accelerates the
 * transform toward TargetPos and, on arrival, checks again for a fall or slide before the tile
 * settles, tells the board and bounces. An entry portal reroutes a tile: it shrinks into the
 * portal and lands below the linked exit. The class also holds the selection, fade, pulse, shine
 * and butterfly visuals.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// None comes first, so Orange to Blue have values 1 to 5; BlinkingTile subtracts one from these
/// values to index its frame arrays.
/// </summary>
public enum TileColors
{
    None,
    Orange,
    Red,
    Purple,
    Green,
    Blue,
    Butterfly
}

public abstract class BaseTile : BoardObject {

	[NonSerialized]
	public TileEffect attachedEffect;
	public GameObject selectedButterfly;
	public ShineMask shineMask;
	/// <summary>
	/// True while the TeleportTo shrink runs. While it is set, UpdatePhysics starts no new checks
	/// on a resting tile, and UpdateMovement ends a fall at the target without checking again.
	/// CheckForFall also routes a free landing through TeleportTo when this is set.
	/// </summary>
	public bool teleportingTile = false;
	protected List<GameObject> particleEffects = new List<GameObject>();
	public int tileScore = 100;
	public Color tileScoreColor = Color.white;
	/// <summary>
	/// Recomputed in Awake as true only when no selectedButterfly is assigned.
	/// </summary>
	protected bool instantScore = true;
	[NonSerialized]
	public float Speed;
	protected Vector3 TargetPos;
	public const int STATE_FALLING = 0;
	public const int STATE_ACTIVE = 1;
	[NonSerialized]
	public float InitialSpeed = 5.2200003f;
	[NonSerialized]
	public float MaxSpeed = 34.8f;
	[NonSerialized]
	public float Acceleration = 52.2f;
	[NonSerialized]
	public float bounceHeight = 0.1f;
	[NonSerialized]
	public float bounceTime = 0.2f;
	/// <summary>
	/// Fraction of bounceTime after which the drop-back tween starts: 0.2 * 0.35 = 0.07 s with
	/// these values.
	/// </summary>
	[NonSerialized]
	public float bounceFirstJumpFactor = .35f;
	public bool gravityEnabled = true;
	public bool canBeMoved = true;
	public bool canBeMatched = true;
	public bool canBeDestroyed = true;
	public bool canBeFirstSelection = true;
	public bool canLineDestroyerPassThrough = true;
	[NonSerialized]
	public bool isBeingDestroyed = false;
	[NonSerialized]
	public float fadeTime = 0.05f;
	public bool diagonalPriority = false;
	/// <summary>
	/// Set by CanSlideOnNearColumn and never cleared within BaseTile. Once it is set, the one free
	/// slide that heavy physics allows is used up, and later checks go on to the blocker scan.
	/// </summary>
	public bool hasSlided = false;
	protected bool isSelected = false;
	protected int state = STATE_ACTIVE;
	protected bool shineEnabled = true;

	public abstract void TriggerDestroy(bool silent = false);
	public abstract void FinalDestruction();

	public virtual bool Selected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			UpdateSprite();
		}
	}

	public int State {
		get { return state; }
		set { state = value; }
	}

	protected override void Awake() {
		state = STATE_ACTIVE;
		instantScore = selectedButterfly == null;
	}

	// Use this for initialization
	protected override void Start() {
		base.Start();
	}

	public virtual void UpdateSprite() {
	}

	/// <summary>
	/// Stopping the Bounce coroutine and cancelling tweens keeps a bounce from moving the transform
	/// while UpdateMovement drives it. A tile that is already falling keeps its speed, so a fall
	/// chained from UpdateMovement goes on accelerating instead of restarting at InitialSpeed.
	/// </summary>
	public void StartFalling() {
		if (state != STATE_FALLING) {
			StopCoroutine("Bounce");
			LeanTween.cancel(gameObject);
			Speed = InitialSpeed;
			state = STATE_FALLING;
		}
	}

	/// <summary>
	/// True only when the cell in the same row, dir columns aside, holds a tile that cannot be
	/// moved.
	/// </summary>
	protected bool HasBlockerOnNearColumn(int dir) {
		int nearColumn = GridPos.col + dir;
		BaseTile nearTile = board.TileAt(GridPos.row, nearColumn);
		if (nearTile != null && !nearTile.canBeMoved) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Decides whether the tile at targetPos (or at its own cell when null) may slide down one row
	/// into column col + dir; rows grow downward. The diagonal cell must be valid and either empty
	/// or an entry portal. An immovable side neighbour allows the slide at once, and a heavy tile
	/// gets one free slide. Otherwise a slide is allowed only when an immovable tile sits above the
	/// diagonal cell and no movable tile lies beneath it in the own column or two columns over.
	/// </summary>
	protected bool CanSlideOnNearColumn(int dir, bool heavy = false, GridCoord targetPos = null) {
		targetPos = targetPos is GridCoord ? targetPos : GridPos;
		GridCoord nextUpPos = new GridCoord(targetPos.row + 1, targetPos.col + dir);

		if (!board.ValidTilePos(nextUpPos) ||
		    board.TileAt(nextUpPos) != null &&
		    !(board.TileAt(nextUpPos) is PortalTileIn)) {
			return false;
		}
		if (HasBlockerOnNearColumn(dir)) {
			if (heavy) {
				hasSlided = true;
			}
			return true;
		}
		if (heavy && !hasSlided) {
			hasSlided = true;
			return true;
		}


		// Scans the neighbour column upward, starting at the tile's own row, for the nearest tile
		// above the diagonal cell.
		BaseTile firstTopCornerTile = null;
		int nextColumn = targetPos.col + dir;
		for (int row = targetPos.row; row >= 0; --row) {
			firstTopCornerTile = board.TileAt(row, nextColumn);
			if (firstTopCornerTile != null) {
				break;
			}
		}
 
		// If no tile is above, or the nearest one can move, the neighbour column can still be
		// filled from above, so there is no slide.
		if (firstTopCornerTile == null || firstTopCornerTile.canBeMoved) {
			return false;
		}

		// Example: a tile at (5,2) sliding left with a blocker at (3,1) checks (4,2) here and
		// (4,0) in the next loop. The first tile found decides: a movable one refuses the slide,
		// and an immovable one ends the scan.
		for (int row = targetPos.row - 1; row > firstTopCornerTile.GridPos.row; --row) {
			BaseTile columnBlockingTile = board.TileAt(row, targetPos.col);
			if (columnBlockingTile != null) {
				if (columnBlockingTile.canBeMoved)
					return false;
				break;
			}
		}

		for (int row = targetPos.row - 1; row > firstTopCornerTile.GridPos.row; --row) {
			nextColumn = targetPos.col + dir * 2;
			BaseTile otherColumnBlockingTile = board.TileAt(row, nextColumn);
			if (otherColumnBlockingTile != null) {
				if (otherColumnBlockingTile.canBeMoved)
					return false;
				break;
			}
		}
		


		return true;
	}

	/// <summary>
	/// Tries a slide to the left first and to the right only if the left fails. A non-null
	/// targetPos means the check is made from a portal exit, and the slide is measured from that
	/// cell.
	/// </summary>
	protected bool CheckForSlide(bool heavy = false, GridCoord targetPos = null) {
		if (!gravityEnabled) {
			return false;
		}


		// When targetPos holds an exit portal, any slide found from it goes through TeleportTo via
		// the exit's linked entry.
		bool teleport = targetPos is GridCoord && board.TileAt(targetPos) is PortalTileOut;
		GridCoord belowPos = targetPos is GridCoord ? new GridCoord(targetPos.row + 1, targetPos.col) : new GridCoord(GridPos.row + 1, GridPos.col);
		GridCoord portalInPos = teleport ? (board.TileAt(targetPos) as PortalTileOut).GetPortalTileInLink().GridPos : null;
		GridCoord portalOutPos = teleport ? targetPos : belowPos;

		// A slide to the left is considered only when the column is not 0.
		if (((targetPos is GridCoord && targetPos.col > 0) || GridPos.col > 0) && CanSlideOnNearColumn(-1, heavy, targetPos)) {
			belowPos.col = targetPos is GridCoord ? targetPos.col - 1 : GridPos.col - 1;

			BaseTile tileUnderSlide = board.TileAt(belowPos);
			// A diagonal cell holding an entry portal sends the tile to the cell below that
			// portal's exit. If that cell is off the board or occupied, a slide is tried from the
			// exit instead.
			if (tileUnderSlide is PortalTileIn) {
				portalOutPos = (tileUnderSlide as PortalTileIn).GetPortalTileOutLink().GridPos;
				portalInPos = tileUnderSlide.GridPos;
				belowPos = new GridCoord(portalOutPos.row + 1, portalOutPos.col);
				if (!board.ValidTilePos(belowPos)) {
					if (CheckForSlide(heavy, portalOutPos)) {
						return true;
					}
					return false;
				}
				else if (board.TileAt(belowPos) != null) {
					if (CheckForSlide(heavy, portalOutPos)) {
						return true;
					}
					return false;
				}
				teleport = true;
			}

			if (teleport) {
				TeleportTo(portalInPos, portalOutPos, belowPos);
				return true;
			}
			// The board cell moves at once, and unlike a straight fall, a slide also calls
			// RevertPhysiscs on the board.
			StartFallingToPos(belowPos, true, true);
			baseBoard.RevertPhysiscs();
			return true;
		}
		else if (((targetPos is GridCoord && targetPos.col < board.Cols - 1) || GridPos.col < board.Cols - 1) && CanSlideOnNearColumn(1, heavy, targetPos)) {
			belowPos.col = targetPos is GridCoord ? targetPos.col + 1 : GridPos.col + 1;
			BaseTile tileUnderSlide = board.TileAt(belowPos);
			if (tileUnderSlide is PortalTileIn) {
				portalOutPos = (tileUnderSlide as PortalTileIn).GetPortalTileOutLink().GridPos;
				portalInPos = tileUnderSlide.GridPos;
				belowPos = new GridCoord(portalOutPos.row + 1, portalOutPos.col);
				if (!board.ValidTilePos(belowPos)) {
					if (CheckForSlide(heavy, portalOutPos)) {
						return true;
					}
					return false;
				}
				else if (board.TileAt(belowPos) != null) {
					if (CheckForSlide(heavy, portalOutPos)) {
						return true;
					}
					return false;
				}
				teleport = true;
			}

			if (teleport || teleportingTile) {
				TeleportTo(portalInPos, portalOutPos, belowPos);
				return true;
			}
			StartFallingToPos(belowPos, true, true);
			baseBoard.RevertPhysiscs();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Falls only into the cell directly below. It returns false when that cell is occupied by a
	/// tile that is not an entry portal, or when the tile is already on the last active row.
	/// </summary>
	protected virtual bool CheckForFall(bool heavy = false) {
		if (!gravityEnabled) {
			return false;
		}

		// Example: StartActiveRows 2 and ActiveRows 8 give last row 9, so a tile on row 9 never
		// falls.
		int lastActiveBoardRow = board.StartActiveRows + board.ActiveRows - 1;
		if (GridPos.row < lastActiveBoardRow) {
			GridCoord landingPos = new GridCoord(GridPos.row + 1, GridPos.col);
			GridCoord portalInPos = landingPos;
			GridCoord portalOutPos = landingPos;
			BaseTile tileUnderMe = board.TileAt(landingPos);
			bool teleport = false;
			// Through an entry portal, the landing is the cell below the linked exit. Off the
			// board means no fall, and an occupied landing tries a slide from the exit.
			// portalInPos stays on the entry cell.
			if (tileUnderMe != null && tileUnderMe is PortalTileIn) {
				portalOutPos = (tileUnderMe as PortalTileIn).GetPortalTileOutLink().GridPos;
				landingPos = new GridCoord(portalOutPos.row + 1, portalOutPos.col);
				if (!board.ValidTilePos(landingPos)) {
					return false;
				}
				tileUnderMe = board.TileAt(landingPos);
				if (tileUnderMe == null) {
					teleport = true;
				}
				else {
					if (CheckForSlide(heavy, portalOutPos)) {
						return true;
					}
				}
			}

			if (tileUnderMe == null) {
				if (teleport || teleportingTile) {
					TeleportTo(portalInPos, portalOutPos, landingPos);
					return true;
				}
				StartFallingToPos(landingPos, true, true);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Moves the tile onto the entry cell without occupying it, and reserves finalPostion on the
	/// board at once so other tiles see it as taken. It then shrinks the tile to half size over 0.3
	/// s. On completion the tile is placed on the exit cell and made active, reported as stopped,
	/// dropped from there into finalPostion and scaled back up. The final wait needs baseBoard to
	/// be a ConnectGame.
	/// </summary>
	void TeleportTo(GridCoord teleporterInPostion, GridCoord teleportedOutPosition, GridCoord finalPostion) {
		int n = UnityEngine.Random.Range(0, AudioManager.SoundList.tile_connected_sfx.Length);
        Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.tile_connected_sfx[n], false, 1f);
		teleportingTile = true;
		StartFallingToPos(teleporterInPostion, true, false);
		board[finalPostion] = this;
        LeanTween.scale(
            gameObject, Vector3.one * 0.5f, 0.3f
        ).setEase(LeanTweenType.easeOutBack).setOnComplete(() => {
			// Clearing the flag before StartFallingToPos lets UpdateMovement run its normal
			// landing checks at the final cell.
			teleportingTile = false;
          	gameObject.GetComponent<BaseTile>().GridPos = teleportedOutPosition;
			gameObject.GetComponent<BaseTile>().state = STATE_ACTIVE;
			baseBoard.OnTileStoppedMoving(gameObject.GetComponent<BaseTile>());
			gameObject.GetComponent<BaseTile>().Speed = 0;
			// The current cell is not cleared because the tile only ever held the final cell,
			// which it reserved earlier. StartFallingToPos also snaps the transform to the exit
			// position, so the tile reappears there.
			gameObject.GetComponent<BaseTile>().StartFallingToPos(finalPostion, false, true);
			StartCoroutine(ScaleCoroutine(Vector3.zero, Vector3.one, 0.3f));
			baseBoard.RevertPhysiscs();
			StartCoroutine((baseBoard as ConnectGame).WaitForStableBoard());
        });
	}

	/// <summary>
	/// Lerps from the current scale each frame with t = timer / time; t reaches 1 on the last
	/// frame, so the scale ends exactly at scaleEnd.
	/// </summary>
	IEnumerator ScaleCoroutine(Vector3 scaleStart, Vector3 scaleEnd, float time) {
		float timer = 0.0f;
		transform.localScale = scaleStart;

		while (timer < time) {
			timer += Time.deltaTime;
			transform.localScale = Vector3.Lerp(transform.localScale, scaleEnd, timer / time);
			yield return null;
		}
	}

	/// <summary>
	/// Places the tile and its attached effect on the current cell at once, with no fall.
	/// </summary>
	public void SnapToScreenPosition() {
		transform.localPosition = (Vector3)ScreenPosition();
		TargetPos = transform.localPosition;
		if (attachedEffect != null) {
			attachedEffect.GridPos = GridPos;
			attachedEffect.transform.localPosition = TargetPos;
		}
	}

	protected void StartFallingToPos(GridCoord coord, bool clearCurrentPosition = true, bool occupyPosition = true) {
		// Set position to the tile's current position (so it shows that it's falling).
		transform.localPosition = (Vector3)ScreenPosition();

		// Unlink this tile from the current board position.
		if (clearCurrentPosition) {
			board[this.GridPos] = null;
		}
		// Move the tile to its new board position, and calculate its new
		// world space position.
		this.GridPos = coord;
		// TeleportTo passes false, so the entry portal stays in its cell while the tile travels
		// onto it.
		if (occupyPosition) {
			board[this.GridPos] = this;
		}

		// The attached effect gets the new cell here, but its transform only follows in
		// UpdateMovement.
		TargetPos = (Vector3)ScreenPosition();
		if (attachedEffect != null) {
			attachedEffect.GridPos = GridPos;
		}
		StartFalling();
	}

	private void UpdateMovement(bool heavy) {

		// Speed grows with the smoothed delta, but the step uses the raw delta. Moves with any
		// horizontal part, such as slides, go 1.2 times faster: at MaxSpeed and 1/60 s, a vertical
		// step is 0.58 and a diagonal one 0.696.
		float smoothDelta = Time.smoothDeltaTime;
		float dTime = Time.deltaTime;

		//Apply acceleration
		Speed += Acceleration * smoothDelta;
		if (Speed > MaxSpeed) {
			Speed = MaxSpeed;
		}

		Vector3 pos = transform.localPosition;

		// Direction is recomputed each frame from the current position toward TargetPos.
		Vector3 dir = (TargetPos - pos).normalized;
		// Apply speed
		if (Mathf.Abs(dir.x) > 0) {
			pos += dir * Speed * dTime * 1.2f;
		}
		else {
			pos += dir * Speed * dTime;
		}
		
		if ((bool)attachedEffect) {
			attachedEffect.transform.localPosition = pos;
		}

		Vector3 diff = TargetPos - pos;
		// The move is finished when the tile reaches the target or passes it; the dot product
		// turns zero or negative once it has overshot.
		bool finish = TargetPos == pos || Vector3.Dot(dir, diff) <= 0;

		if (finish) {
			// A teleporting tile only stops at the entry cell. Any other tile first tries to chain
			// a further fall or slide, and settles, tells the board and bounces only when neither
			// is possible.
			if (teleportingTile) {
				pos = TargetPos;
				transform.localPosition = pos;
				Speed = 0f;
            }
			else if (!CheckForFall(heavy) && !CheckForSlide(heavy)) {
				pos = TargetPos;
				transform.localPosition = pos;
				if ((bool)attachedEffect) {
					attachedEffect.transform.localPosition = TargetPos;
				}
				state = STATE_ACTIVE;
				baseBoard.OnTileStoppedMoving(this);
				Speed = 0;

				// Bounce animation.
				if (gravityEnabled && active) {
					// Started by name so that StopCoroutine("Bounce") in StartFalling can stop it.
					StartCoroutine("Bounce");
				}
			}
		}

		transform.localPosition = pos;
	}

	/// <summary>
	/// Immovable tiles and tiles being destroyed are skipped. A resting tile tries a straight fall
	/// before a slide.
	/// </summary>
	public virtual void UpdatePhysics(bool heavy = false) {
		if (canBeMoved && !isBeingDestroyed) {
			if (this.state == STATE_ACTIVE && !teleportingTile) {
				if (!CheckForFall(heavy)) {
					CheckForSlide(heavy);
				}
			}
			else if (this.state == STATE_FALLING) {
				UpdateMovement(heavy);
			}
		}

	}

	public virtual void UpdateTileVisuals() { }

	IEnumerator Bounce() {
        // Random.Range with int bounds excludes the upper bound, so any sound of the list may play.
        int maxSize = AudioManager.SoundList.tile_fall_sfx.Length;
        Singleton<AudioManager>.Instance.PlaySfx(
            AudioManager.SoundList.tile_fall_sfx[UnityEngine.Random.Range(0, maxSize)], false, 1);
        
        // The rise to bounceHeight and the drop back overlap: the drop starts after bounceTime *
        // bounceFirstJumpFactor.
        Vector3 newPos = transform.localPosition + Vector3.up * bounceHeight;
        Vector3 oldPos = transform.localPosition;

        LeanTween.moveLocalY(gameObject, newPos.y, bounceTime).setEase(LeanTweenType.easeOutExpo);
        LeanTween.moveLocalY(gameObject, oldPos.y, bounceTime).setEase(LeanTweenType.easeOutBounce)
            .setDelay(bounceTime * bounceFirstJumpFactor)
            ;

        yield return new WaitForSeconds(bounceTime);
    }

	public void TargetGridPos() {
		TargetPos = (Vector3)ScreenPosition();
	}

	/// <summary>
	/// Tiles that cannot be destroyed are never faded. Shine is turned off while faded.
	/// </summary>
	public override void Fade() {
		if (!canBeDestroyed) {
			return;
		}
		shineEnabled = false;
		Singleton<myTween>.Instance.SpriteColorFade(gameObject, fadeColor, 0.25f, 0);
	}

	public override void UnFade() {
		if (!canBeDestroyed) {
			return;
		}
		shineEnabled = true;
		Singleton<myTween>.Instance.SpriteColorFade(gameObject, Color.white, 0.25f, 0);
	}

	public void HideMainSprite() {
		GetComponent<SpriteRenderer>().enabled = false;
	}

	/// <summary>
	/// Unlink the tile from the board, but does not destroys it.
	/// </summary>
	public void DetachFromBoard() {
		// Clears the cell only if it still points to this tile, so a tile that has since taken the
		// cell keeps it.
		if (board[GridPos] == this) {
			board[GridPos] = null;
		}
	}

	public void StartShining() {
		if (shineMask != null) {
			shineMask.StartShine();
		}
	}
	public void StopShining() {
		if (shineMask != null) {
			shineMask.StopShine();
		}
	}

	public virtual void ShowButterfly() {
		if (shineMask != null) {
			shineMask.StartShine();
		}
		if (selectedButterfly != null) {
			selectedButterfly.GetComponent<SpriteRenderer>().enabled = true;
		}
	}

	public virtual void HideButterfly() {
		if (shineMask != null) {
			shineMask.StopShine();
		}
		if (selectedButterfly != null) {
			selectedButterfly.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	public virtual void StartPulsing() {
		if (!canBeDestroyed) {
			return;
		}
		// Started by name so that StopPulsing can stop it. StopPulsing also resets the scale to
		// one.
		StartCoroutine("Pulse");
	}
	public virtual void StopPulsing() {
		StopCoroutine("Pulse");
		transform.localScale = Vector3.one;
	}

	protected IEnumerator Pulse() {
		float t = 0;
		Vector3 initialScale = transform.localScale;
		while (true) {
			t += Time.deltaTime;
			// Scale swings between 0.9 and 1.1 times the scale the pulse started from.
			transform.localScale = initialScale * (1f + 0.1f * Mathf.Sin(t * 4));
			yield return new WaitForSeconds(0.03f);
		}
	}
    
	/// <summary>
	/// Gives the butterfly to the caller: it is unparented and set flapping, and the tile keeps no
	/// reference to it. Returns null when there is no butterfly.
	/// </summary>
	public virtual GameObject DetachButterfly() {
		GameObject returnButterfly = selectedButterfly;
		selectedButterfly = null;
		if (returnButterfly != null) {
			returnButterfly.transform.parent = null;
			returnButterfly.GetComponent<Animator>().enabled = true;
			returnButterfly.GetComponent<Animator>().SetTrigger("flap_hard");
		}
		return returnButterfly;
	}

	/// <summary>
	/// Activate the specified board object. Active objects interact with game logic.
	/// </summary>
	/// <param name="a">Boolean value to set if the object is active.</param>
	public override void Activate(bool a) {
		this.active = a;
		gameObject.SetActive(active);
		// Unlike the base Activate, the attached effect is shown or hidden together with the tile.
		if (attachedEffect != null) {
			attachedEffect.gameObject.SetActive(a);
		}
	}

}

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Board services the tiles, slots, effects and power-ups call: spawning objects into the grid,
/// breaking tiles, queuing effects, goal and score bookkeeping, and a lock count that is above
/// zero while any animated change of the board is running. Board objects live under tileRoot
/// (this object when unset). Effects queued with AddEffectToTrigger fire on the next frame, in the
/// order they were queued.
/// </summary>
public abstract class BaseBoard : MonoBehaviour
{
	public const float TILE_Z = 0f;
	public const float SLOT_Z = 1f;
	public const float EFFECT_Z = -0.5f;

	/// <summary>
	/// Copies made at once when this board has to create a pool itself.
	/// </summary>
	public const int POOL_CAPACITY = 8;

	/// <summary>
	/// Flight time of a butterfly from a broken tile to the score bar (the ButterflyTrail default).
	/// </summary>
	public const float BUTTERFLY_TRAVEL_TIME = 1.5f;

	[NonSerialized]
	public Board board;
	[NonSerialized]
	public LevelData levelData;
	public BoardVisuals boardVisuals;
	public CinderellaCharacter cinderellaCharacter;

	/// <summary>
	/// Text colour of bonus scores, indexed by TileColors minus one.
	/// </summary>
	public Color[] scoreBonusColors = new Color[]
	{
		new Color(1.0f, 1.0f, 0.0f),	// Orange
		new Color(1.0f, 0.0f, 0.0f),	// Red
		new Color(1.0f, 0.0f, 1.0f),	// Purple
		new Color(0.0f, 1.0f, 0.0f),	// Green
		new Color(0.0f, 0.415f, 1.0f),	// Blue
		Color.white						// Butterfly
	};

	/// <summary>
	/// Set while a coach's slipper is flying, so only one flies at a time.
	/// </summary>
	[NonSerialized]
	public bool coach_destroing = false;
	/// <summary>
	/// Starting counts of the coaches completed in this level.
	/// </summary>
	[NonSerialized]
	public List<int> coach_connections = new List<int>();
	/// <summary>
	/// True while the board waits for the player to draw a chain.
	/// </summary>
	[NonSerialized]
	public bool canSelect = false;
	/// <summary>
	/// Set by tiles running a reveal; the board is not stable meanwhile.
	/// </summary>
	[NonSerialized]
	public bool scrolling = false;
	/// <summary>
	/// Armed by CheckSpreadableSlot when an effect starts on a spreadable slot: until the effect
	/// ends, every cell it breaks becomes a spreadable slot too.
	/// </summary>
	[NonSerialized]
	public bool spread_slots = false;

	public Transform tileRoot;

	protected int lockCount = 0;
	/// <summary>
	/// Heavy physics passes let tiles take a free diagonal slide; RevertPhysiscs ends them.
	/// </summary>
	protected bool heavyPhysics = false;
	protected List<TileEffect> effectsToTrigger = new List<TileEffect>();

	protected Transform TileRoot
	{
		get { return tileRoot != null ? tileRoot : transform; }
	}

	protected bool IsLocked
	{
		get { return lockCount > 0; }
	}

	protected virtual void Update()
	{
		TriggerQueuedEffects();
	}

	/// <summary>
	/// The pools hold objects of this scene, so they go with the board.
	/// </summary>
	protected virtual void OnDestroy()
	{
		ObjectPoolManager.Instance.Clear();
	}

	/// <summary>
	/// Every Lock must be matched by one Unlock.
	/// </summary>
	public void Lock()
	{
		lockCount++;
	}

	public void Unlock()
	{
		if (lockCount > 0)
		{
			lockCount--;
		}
		else
		{
			Debug.LogWarning("BaseBoard: Unlock without Lock");
		}
	}

	/// <summary>
	/// Creates a tile from its prefab into cell (row, col), replacing the tile there (the caller
	/// disposes of the old one). With placeInCell it sits in the cell at once; otherwise it
	/// appears one row above and falls in. Goals are not told: callers that add a goal object
	/// call OnBoardObjectSpawned themselves.
	/// </summary>
	public T SpawnTile<T>(int row, int col, TileColors color, bool placeInCell) where T : BaseTile
	{
		PrepareTilePrefabs();
		T tile = (T)TilePrefabs.SpawnBoardObject(typeof(T), placeInCell ? row : row - 1, col, TILE_Z, color);
		tile.board = board;
		tile.baseBoard = this;
		tile.GridPos = new GridCoord(row, col);
		board[row, col] = tile;
		if (!placeInCell)
		{
			tile.TargetGridPos();
			tile.StartFalling();
		}
		if (!board.ValidTilePos(row, col))
		{
			tile.Activate(false);
		}
		tile.UpdateSprite();
		return tile;
	}

	/// <summary>
	/// Creates a slot from its prefab into the slot layer at (row, col), replacing the slot there
	/// (the caller disposes of the old one).
	/// </summary>
	public T SpawnTileSlot<T>(int row, int col, TileColors color) where T : NormalSlot
	{
		PrepareTilePrefabs();
		T slot = (T)TilePrefabs.SpawnBoardObject(typeof(T), row, col, SLOT_Z, color);
		slot.board = board;
		slot.baseBoard = this;
		slot.GridPos = new GridCoord(row, col);
		board.SetSlot(row, col, slot);
		if (!board.ValidTilePos(row, col))
		{
			slot.Activate(false);
		}
		return slot;
	}

	/// <summary>
	/// A line effect from PoolId.LineDestroyer placed on the cell, with no direction yet. It goes
	/// back to the pool by itself once it has swept.
	/// </summary>
	public LineDestroyEffect SpawnLineDestroyEffect(GridCoord pos)
	{
		GameObject go = SpawnPooled(PoolId.LineDestroyer, () => BoardObjectPrefab(typeof(LineDestroyEffect)), Vector3.zero);
		LineDestroyEffect effect = go.GetComponent<LineDestroyEffect>();
		effect.transform.parent = TileRoot;
		effect.transform.localScale = Vector3.one;
		effect.transform.localPosition = board.GetLocalPos(pos.row, pos.col, EFFECT_Z);
		effect.board = board;
		effect.baseBoard = this;
		effect.GridPos = new GridCoord(pos);
		effect.tileColor = TileColors.None;
		effect.isTriggered = false;
		effect.lockCount = 0;
		return effect;
	}

	/// <summary>
	/// Shows a score rising from a world position. It only shows it: the score is added apart.
	/// </summary>
	public void SpawnTileScoreText(Vector3 worldPos, int score, Color color)
	{
		Vector3 pos = new Vector3(worldPos.x, worldPos.y, worldPos.z - 3f);
		GameObject go = SpawnPooled(PoolId.FloatingText, () => boardVisuals != null ? boardVisuals.floatingTextPrefab : null, pos);
		if (go == null)
		{
			return;
		}
		FloatingText text = go.GetComponent<FloatingText>();
		if (boardVisuals != null)
		{
			text.timer = boardVisuals.floatingTextTimer;
		}
		text.StartAnim(score.ToString(), color);
	}

	/// <summary>
	/// Breaks a tile. playSound plays a break sound. animateSadface lets the tile burst as it
	/// goes; without it the tile goes silently. useAnimation sends the tile's selection butterfly
	/// to the score bar, where its score is added on arrival; without it such a tile scores at
	/// once. destroy calls TriggerDestroy (a tile with layers, traps or a level only loses one).
	/// asMatch hits the cell as a chain would: the blockers on the four sides and a colour or
	/// link slot under it. activate fires what the tile carries: its attached effect, a mirror, a
	/// colour bomb. A tile destroyed without activate gives its attached effect back unused.
	/// </summary>
	public void BreakTile(BaseTile t, bool playSound = true, bool animateSadface = true, bool useAnimation = true,
	                      bool destroy = true, bool asMatch = false, bool activate = true)
	{
		// A tile already on its way out is not broken a second time, and one outside the rows in
		// play (inactive) takes no part in the game.
		if (t == null || t.isBeingDestroyed || !t.active)
		{
			return;
		}

		if (playSound)
		{
			// The sound list is loaded when the audio manager wakes, so the manager comes first.
			AudioManager audio = Singleton<AudioManager>.Instance;
			AudioClip[] clips = AudioManager.SoundList != null ? AudioManager.SoundList.tile_connected_sfx : null;
			if (clips != null && clips.Length > 0)
			{
				audio.PlaySfx(clips[UnityEngine.Random.Range(0, clips.Length)], false, 1f);
			}
		}

		if (activate)
		{
			if (t.attachedEffect != null)
			{
				AddEffectToTrigger(t.attachedEffect, t.TileColor);
				t.attachedEffect = null;
			}
			if (t is ReflectiveTile)
			{
				(t as ReflectiveTile).Reflect(t.TileColor);
			}
			else if (t is ColorBombTile && !destroy)
			{
				t.TriggerDestroy(!animateSadface);
			}
		}

		if (asMatch && t.GridPos != null)
		{
			HitAsMatch(t);
		}

		if (destroy && spread_slots && t.canBeDestroyed && t.GridPos != null)
		{
			SpreadSlot(t.GridPos.row, t.GridPos.col);
		}

		if (useAnimation)
		{
			FlyButterfly(t);
		}
		else if (destroy && t.selectedButterfly != null)
		{
			// A tile with a butterfly scores only through it, so without the flight it scores now.
			AddTileScore(t.tileScore);
		}

		if (destroy)
		{
			if (t.attachedEffect != null && t.canBeDestroyed)
			{
				ReleaseEffect(t.attachedEffect);
				t.attachedEffect = null;
			}
			t.TriggerDestroy(!animateSadface);
		}
	}

	/// <summary>
	/// Queues an effect to fire with a colour on the next frame. An effect queued twice fires once.
	/// </summary>
	public void AddEffectToTrigger(TileEffect e, TileColors color)
	{
		if (e == null)
		{
			return;
		}
		e.tileColor = color;
		if (!effectsToTrigger.Contains(e))
		{
			effectsToTrigger.Add(e);
		}
	}

	/// <summary>
	/// Hits the object in an active cell next to a chain of colour color. hitBlockers: cinders
	/// lose a layer and paw prints are destroyed. hitPumpkins: pumpkins grow. hitCoaches: a coach
	/// of that colour (any coach for None) loses a connection. activateSpecials: wheels are set
	/// rolling and mirrors reflect.
	/// </summary>
	public void DestroyNearBlockers(int row, int col, TileColors color, bool hitBlockers, bool hitPumpkins, bool hitCoaches, bool activateSpecials)
	{
		if (board == null || !board.ValidTilePos(row, col))
		{
			return;
		}
		BaseTile t = board.TileAt(row, col);
		if (t == null || t.isBeingDestroyed)
		{
			return;
		}
		if (t is BlockerBreakTile || t is SpreaderTile)
		{
			if (hitBlockers)
			{
				t.TriggerDestroy();
			}
		}
		else if (t is PumpkinTile)
		{
			if (hitPumpkins)
			{
				t.TriggerDestroy();
			}
		}
		else if (t is Coach)
		{
			if (hitCoaches && (color == TileColors.None || t.TileColor == color))
			{
				(t as Coach).SubstractConnections(1);
			}
		}
		else if (t is WheelTile)
		{
			if (activateSpecials)
			{
				(t as WheelTile).Activate();
			}
		}
		else if (t is ReflectiveTile)
		{
			if (activateSpecials)
			{
				(t as ReflectiveTile).Reflect(color);
			}
		}
	}

	/// <summary>
	/// Counts a removed object for the tile goals and the current deed, and empties its cell if
	/// the object still holds it (a replacement may already be there).
	/// </summary>
	public void OnBoardObjectDestroyed(BoardObject o)
	{
		if (ReferenceEquals(o, null))
		{
			return;
		}
		if (levelData != null)
		{
			foreach (WinConditionTiles condition in levelData.winConditionsTiles)
			{
				condition.OnTileDestroyed(o);
			}
			Deed deed = levelData.CurrentDeed();
			if (deed != null)
			{
				deed.winConditionsTile.OnTileDestroyed(o);
			}
		}
		if (board != null && o.GridPos != null)
		{
			if (o is BaseTile && ReferenceEquals(board[o.GridPos], o))
			{
				board[o.GridPos] = null;
			}
			else if (o is NormalSlot && ReferenceEquals(board.SlotAt(o.GridPos), o))
			{
				board.SetSlot(o.GridPos.row, o.GridPos.col, null);
			}
		}
	}

	/// <summary>
	/// A new object raises the matching tile goals when countForGoals is set.
	/// </summary>
	public void OnBoardObjectSpawned(BoardObject o, bool countForGoals)
	{
		if (!countForGoals || levelData == null || ReferenceEquals(o, null))
		{
			return;
		}
		foreach (WinConditionTiles condition in levelData.winConditionsTiles)
		{
			condition.OnTileSpawned(o);
		}
		Deed deed = levelData.CurrentDeed();
		if (deed != null)
		{
			deed.winConditionsTile.OnTileSpawned(o);
		}
	}

	public void AddTileScore(int score)
	{
		if (levelData == null)
		{
			return;
		}
		levelData.totalScore += score;
		levelData.winConditionScore.AddScore(score);
	}

	public void AddWishMagicScore(int amount)
	{
		if (levelData != null && levelData.winConditionWishMagic != null)
		{
			levelData.winConditionWishMagic.AddScore(amount);
		}
	}

	/// <summary>
	/// Arms spread_slots when an effect starts on a spreadable slot.
	/// </summary>
	public void CheckSpreadableSlot(int row, int col)
	{
		if (board != null && board.SlotAt(row, col) is SpreadableSlot)
		{
			spread_slots = true;
		}
	}

	public void CheckSpreadableSlot(BaseTile t)
	{
		CheckSpreadableSlot(t.GridPos.row, t.GridPos.col);
	}

	/// <summary>
	/// A slide changed what other tiles can do, so physics goes back to ordinary passes.
	/// </summary>
	public void RevertPhysiscs()
	{
		heavyPhysics = false;
	}

	/// <summary>
	/// A tile that lands inside the active window takes part in play; one that lands above it is
	/// switched off until it falls in.
	/// </summary>
	public void OnTileStoppedMoving(BaseTile t)
	{
		if (t == null || t.GridPos == null || board == null)
		{
			return;
		}
		bool inWindow = board.ValidTilePos(t.GridPos);
		if (t.active != inWindow)
		{
			t.Activate(inWindow);
		}
	}

	public bool AreTilesTeleporting()
	{
		bool teleporting = false;
		if (board != null)
		{
			board.RunOnAllTiles(t => { teleporting |= t.teleportingTile; }, false);
		}
		return teleporting;
	}

	/// <summary>
	/// The level's percent chances of each MysteryTile.SpawnList entry.
	/// </summary>
	public int[] GetMysteryTileChances()
	{
		return levelData != null ? levelData.mysteryTileChances : new int[(int)MysteryTile.SpawnList.Last];
	}

	/// <summary>
	/// No tile is falling or teleporting and no reveal is running. The lock count is not part of
	/// it: a locked animation may itself wait for a stable board.
	/// </summary>
	protected bool IsBoardStable()
	{
		if (scrolling)
		{
			return false;
		}
		bool moving = false;
		if (board != null)
		{
			board.RunOnAllTiles(t => { moving |= t.teleportingTile || t.State == BaseTile.STATE_FALLING; }, false);
		}
		return !moving;
	}

	protected void TriggerQueuedEffects()
	{
		if (effectsToTrigger.Count == 0)
		{
			return;
		}
		List<TileEffect> batch = new List<TileEffect>(effectsToTrigger);
		effectsToTrigger.Clear();
		foreach (TileEffect e in batch)
		{
			if (e != null)
			{
				e.gameObject.SetActive(true);
				e.Trigger();
			}
		}
	}

	/// <summary>
	/// The spawn methods of TilePrefabs work on the board and root set here.
	/// </summary>
	protected void PrepareTilePrefabs()
	{
		TilePrefabs prefabs = TilePrefabs.Instance;
		prefabs.SetBoard(board);
		prefabs.SetTileRoot(TileRoot, board.TileSpacing);
	}

	protected GameObject BoardObjectPrefab(Type type)
	{
		return TilePrefabs.Instance.GetBoardObjectPrefab(type, TileColors.None);
	}

	/// <summary>
	/// Takes an object from a pool, first creating the pool from prefab() if nobody has.
	/// </summary>
	protected GameObject SpawnPooled(PoolId id, Func<GameObject> prefab, Vector3 position)
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetPool(id);
		if (pool == null)
		{
			GameObject p = prefab();
			if (p == null)
			{
				Debug.LogError("BaseBoard: no prefab for pool " + id);
				return null;
			}
			pool = ObjectPoolManager.Instance.CreatePool(id, p, POOL_CAPACITY);
		}
		return pool.Spawn(position, Quaternion.identity, true);
	}

	/// <summary>
	/// Puts an unused effect back in its pool.
	/// </summary>
	protected void ReleaseEffect(TileEffect e)
	{
		if (e is LineDestroyEffect)
		{
			(e as LineDestroyEffect).ReturnToObjectPool();
		}
		else if (e is TemporarySubstitutionEffect)
		{
			(e as TemporarySubstitutionEffect).ReturnToObjectPool();
		}
		else
		{
			Destroy(e.gameObject);
		}
	}

	/// <summary>
	/// The cell is hit as by a chain of the tile's colour.
	/// </summary>
	protected void HitAsMatch(BaseTile t)
	{
		int row = t.GridPos.row;
		int col = t.GridPos.col;
		TileColors color = t.TileColor;
		DestroyNearBlockers(row - 1, col, color, true, true, true, true);
		DestroyNearBlockers(row + 1, col, color, true, true, true, true);
		DestroyNearBlockers(row, col - 1, color, true, true, true, true);
		DestroyNearBlockers(row, col + 1, color, true, true, true, true);

		NormalSlot slot = board.SlotAt(row, col);
		if (slot is ColorSlot && slot.TileColor == color)
		{
			(slot as ColorSlot).Break();
		}
		else if (slot is LinkSlot)
		{
			(slot as LinkSlot).Break();
		}
	}

	/// <summary>
	/// Turns the plain slot of a cell into a spreadable slot and counts it for the spread goal.
	/// </summary>
	protected void SpreadSlot(int row, int col)
	{
		NormalSlot old = board.SlotAt(row, col);
		if (old == null || old.GetType() != typeof(NormalSlot))
		{
			return;
		}
		SpreadableSlot slot = SpawnTileSlot<SpreadableSlot>(row, col, TileColors.None);
		Destroy(old.gameObject);
		slot.Spread();
		if (levelData != null && levelData.winConditionSpreadableSlot != null)
		{
			levelData.winConditionSpreadableSlot.AddScore(1);
		}
	}

	/// <summary>
	/// The tile's selection butterfly flies to the score bar and its score is added when it gets
	/// there. Tiles without one score when destroyed instead.
	/// </summary>
	protected void FlyButterfly(BaseTile t)
	{
		GameObject butterfly = t.DetachButterfly();
		if (butterfly == null)
		{
			return;
		}
		Vector3 target = butterfly.transform.position;
		if (boardVisuals != null && boardVisuals.butterflyTargetCurrentPos != null)
		{
			target = boardVisuals.butterflyTargetCurrentPos.position;
		}

		ObjectPool pool = ObjectPoolManager.Instance.GetPool(PoolId.ButterflyTrail);
		if (pool != null)
		{
			GameObject go = pool.Spawn(butterfly.transform.position, Quaternion.identity, true);
			ButterflyTrail trail = go.GetComponent<ButterflyTrail>();
			trail.butterfly = butterfly;
			butterfly.transform.parent = trail.butterflyContainer != null ? trail.butterflyContainer : go.transform;
			trail.StartMoving(target, true, true, BUTTERFLY_TRAVEL_TIME);
		}
		else
		{
			LeanTween.move(butterfly, target, BUTTERFLY_TRAVEL_TIME);
			Destroy(butterfly, BUTTERFLY_TRAVEL_TIME);
		}
		StartCoroutine(AddTileScoreLater(t.tileScore, BUTTERFLY_TRAVEL_TIME));
	}

	protected System.Collections.IEnumerator AddTileScoreLater(int score, float delay)
	{
		yield return new WaitForSeconds(delay);
		AddTileScore(score);
	}
}

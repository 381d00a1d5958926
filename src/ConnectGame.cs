using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game played in the level scene, on the scene object named "Board". On top of the board
/// services it holds the player's chain selection, the tutorial parts, the power-up in use and
/// the ways out of the level: restart, back to the map, and going on after a failure was undone.
///
/// On start it builds the current level (LevelManager) on the board and runs its physics every
/// physics tick. Level layer cells are tile-map values: 0 is empty, otherwise the tileset id plus
/// one, with the flip bits (DeerPathSlot.SetSprite) in the top byte. Tileset ids:
///   tiles:     0-5 plain tiles (TileSpawner.TileTypes: Orange, any colour, Red, Purple, Green,
///              Blue), 6 BlockerTile, 7 BlockerBreakTile, 8 GoalTile, 9 AmberTile, 10 CindyTile,
///              11 PrinceTile, 12 DeerTile, 13 SpiderTile, 14 SpreaderTile, 15 WheelTile,
///              16 WheelTile rolling left, 18 ColorBombTile, 19 ReflectiveTileHorizontal,
///              20 ReflectiveTileVertical, 21 PortalTileIn, 22 PortalTileOut, 23 LinkTile,
///              24 ButterflyTile, 25 EggTile, 28-35 as TileSpawner.TileTypes (blinking, pumpkin,
///              mystery tiles), 56-60 Coach and 61-65 TrappedTile in Orange, Red, Purple, Green,
///              Blue.
///   slots:     47 DeerPathSlot corner, 48 straight, 49 end, 50 NormalSlot, 51 BreakableSlot,
///              52 LinkSlot, 53 HidingSlot, 54 SpreadableSlot, 55 SpawnerSlot, 80-84 ColorSlot in
///              Orange, Red, Purple, Green, Blue.
///   effects:   72 horizontal, 73 vertical, 74 cross line effect on the tile of the cell.
///   fragments: 69 spool, 70 cloth, 71 ribbon; neighbouring cells of one value are one fragment.
/// The n-th PortalTileIn, in reading order, leads to the n-th PortalTileOut. A stag walks the path
/// of DeerPathSlots that starts beside it.
/// </summary>
public class ConnectGame : BaseBoard
{
	public const string GAME_SCENE = "mixedScene";
	public const string SAGA_SCENE = "saga";
	public const string ENDLESS_SAGA_SCENE = "EndlessSaga";

	/// <summary>
	/// Seconds between two tiles when the whole board is cleared.
	/// </summary>
	public const float DESTROY_ALL_STEP = 0.03f;

	public const uint FLIP_FLAGS = 0xE0000000;
	public const int ID_BLOCKER = 6, ID_BLOCKER_BREAK = 7, ID_GOAL = 8, ID_AMBER = 9, ID_CINDY = 10, ID_PRINCE = 11,
		ID_DEER = 12, ID_SPIDER = 13, ID_SPREADER = 14, ID_WHEEL = 15, ID_WHEEL_LEFT = 16, ID_COLOR_BOMB = 18,
		ID_REFLECTIVE_H = 19, ID_REFLECTIVE_V = 20, ID_PORTAL_IN = 21, ID_PORTAL_OUT = 22, ID_LINK = 23,
		ID_BUTTERFLY = 24, ID_EGG = 25, ID_COACH = 56, ID_TRAPPED = 61;
	public const int ID_DEER_PATH = 47, ID_DEER_PATH_END = 49, ID_SLOT = 50, ID_BREAKABLE_SLOT = 51, ID_LINK_SLOT = 52,
		ID_HIDING_SLOT = 53, ID_SPREADABLE_SLOT = 54, ID_SPAWNER_SLOT = 55, ID_COLOR_SLOT = 80;
	public const int ID_LINE_H = 72, ID_LINE_V = 73, ID_CROSS = 74;
	/// <summary>
	/// The five tile colours, in the order of the coloured id ranges.
	/// </summary>
	protected static readonly TileColors[] COLORS = { TileColors.Orange, TileColors.Red, TileColors.Purple, TileColors.Green, TileColors.Blue };

	/// <summary>
	/// Pooled objects that are not board objects: their prefabs are in this Resources folder,
	/// named after the pool.
	/// </summary>
	public const string POOL_PREFABS = "BoardObjects/Pooled/";

	/// <summary>
	/// A shorter chain is cancelled. Chains this long earn a line, a cross or a colour bomb, laid
	/// as an egg on the chain's last cell; a chain of BIG_CHAIN shows a banner.
	/// </summary>
	public const int MIN_CHAIN = 3, LINE_CHAIN = 6, CROSS_CHAIN = 9, BOMB_CHAIN = 12, BIG_CHAIN = 8;
	/// <summary>
	/// A drag this far (in cells) off the straight line to an orthogonal neighbour reaches the
	/// diagonal neighbour instead, when that tile has diagonalPriority.
	/// </summary>
	public const float DIAGONAL_ZONE = 0.3f;
	/// <summary>
	/// Chain back to the first tile from this length on closes a loop (a lasso).
	/// </summary>
	public const int LOOP_CHAIN = 4;

	/// <summary>
	/// Texture of the selection line, per TileColors value.
	/// </summary>
	public Texture[] selectionTextures;
	/// <summary>
	/// Marks the special the chain being drawn would earn.
	/// </summary>
	public SelectionHint selectionHint;

	/// <summary>
	/// Parts of the level scene that BoardVisuals is handed at start.
	/// </summary>
	public Transform characterRoot, characterRootLandscape, characterRootPortrait;
	public Transform lightRoot, lightRootLandscape, lightRootPortrait;

	public TutorialPointer tutorialPointer;
	public GameObject tutorialText;
	public TutorialMask tutorialMask;

	[NonSerialized]
	public bool tutorialActive = false;
	/// <summary>
	/// The power-up button armed by the player, if any.
	/// </summary>
	[NonSerialized]
	public UIPowerup touchedPowerup;
	/// <summary>
	/// No chain can be drawn while set.
	/// </summary>
	[NonSerialized]
	public bool userInputBlocked = false;
	/// <summary>
	/// Set once the player has done something that costs a life if the level is left.
	/// </summary>
	[NonSerialized]
	public bool moved = false;

	/// <summary>
	/// Set when the lose condition ends the level; UndoLevelFailed clears it.
	/// </summary>
	protected bool levelFailed = false;
	protected bool powerupInAction = false;

	/// <summary>
	/// The chain being drawn, in order.
	/// </summary>
	protected List<BaseTile> selection = new List<BaseTile>();

	protected TileSpawner tileSpawner = new TileSpawner();
	protected List<SelectionSegment> segments = new List<SelectionSegment>();
	protected bool loopClosed = false;
	/// <summary>
	/// The last physics tick moved and spawned nothing; cleared by every change of the board.
	/// </summary>
	protected bool physicsSettled = false;
	/// <summary>
	/// A move was made and the turn end has not run yet, or is running.
	/// </summary>
	protected bool turnPending = false;
	protected bool turnRunning = false;
	protected int spreadersAtMove = 0;
	protected int evolvedStars = 0;
	protected bool won = false;
	/// <summary>
	/// The life a level takes when it starts has been given back or kept for good.
	/// </summary>
	protected bool lifeSettled = false;

	/// <summary>
	/// Seconds between the line effects that the moves left fire after a win.
	/// </summary>
	public const float BONUS_STEP = 0.2f;

	/// <summary>
	/// Builds the current level: the pools, BoardVisuals, the board from the level's layers and
	/// the spawn rules of its columns.
	/// </summary>
	protected virtual void Start()
	{
		levelData = LevelManager.GetCurrentLevel();
		if (levelData == null)
		{
			Debug.LogError("ConnectGame: no level to play");
			return;
		}
		// The music plays on in the level; tiles read the sound list that the audio manager loads.
		Singleton<AudioManager>.Instance.PlayMusic();
		board = new Board(levelData.rows, levelData.cols, levelData.startActiveRows, levelData.activeRows, Vector2.one);
		PrepareTilePrefabs();
		CreatePools();
		tileSpawner.clearTilePool();
		tileSpawner.generateTilePool(board.Cols, levelData.spawnRule, levelData.fileName);

		if (boardVisuals != null)
		{
			boardVisuals.board = board;
			boardVisuals.cinderellaCharacter = cinderellaCharacter;
			boardVisuals.characterRoot = characterRoot;
			boardVisuals.characterRootLandscape = characterRootLandscape;
			boardVisuals.characterRootPortrait = characterRootPortrait;
			boardVisuals.lightRoot = lightRoot;
			boardVisuals.lightRootLandscape = lightRootLandscape;
			boardVisuals.lightRootPortrait = lightRootPortrait;
			if (cinderellaCharacter != null && characterRoot != null)
			{
				cinderellaCharacter.transform.parent = characterRoot;
			}
			boardVisuals.InitWithLevelData(levelData);
			foreach (string name in new string[] { "UI_PauseLandscape", "UI_PausePortrait" })
			{
				Transform pause = boardVisuals.transform.Find(name);
				UIButton button = pause != null ? pause.GetComponentInChildren<UIButton>(true) : null;
				if (button != null)
				{
					button.OnPress += Pause;
				}
			}
		}
		BuildBoard();
		if (boardVisuals != null)
		{
			boardVisuals.ScaleToScreen(true);
		}
		if (levelData.NumTutorialSteps() > 0)
		{
			tutorialActive = true;
			// A frame later, once the HUD has built the power-up bar a step may point at.
			StartCoroutine(ShowTutorialStepLater());
		}
		// A level takes a life as it starts; a won level, or one left before any move, gives it back.
		lifeSettled = UserData.Instance.GetLives() <= 0;
		UserData.Instance.AddLives(-1, false, true);
		// The input manager is made now, so it reads the pointer from the first frame on.
		Singleton<UIInputManager>.Instance.UpdateInput();
	}

	/// <summary>
	/// Fires the queued effects, takes the player's chain, runs the turn end once a move has
	/// settled, and keeps the HUD up to date.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (board == null)
		{
			return;
		}
		canSelect = CanTakeInput() && selection.Count == 0;
		bool windowOpen = Singleton<UIManager>.Instance.HasActiveWindow();
		if (!windowOpen && !won && !levelFailed)
		{
			HandleHudInput();
			HandleChainInput();
			if (touchedPowerup != null)
			{
				touchedPowerup.UpdatePowerup();
			}
			if (levelData.loseConditionTime.Active)
			{
				levelData.loseConditionTime.Tick(Time.deltaTime);
			}
			if (!turnPending && IsSettled() && !UIPowerup.bPowerupInUse && touchedPowerup == null)
			{
				if (levelData.CheckWinCondition())
				{
					StartCoroutine(Win());
				}
				else if (levelData.loseConditionMoves.IsComplete() || levelData.loseConditionTime.IsComplete())
				{
					LevelLost();
				}
			}
		}
		if (turnPending && !turnRunning && IsSettled())
		{
			StartCoroutine(EndTurn());
		}
		Deed deed = levelData.CurrentDeed();
		if (deed != null && deed.winConditionsTile.IsComplete() && boardVisuals != null)
		{
			boardVisuals.ChangeDeed();
		}
		if (boardVisuals != null)
		{
			boardVisuals.UpdateScoreDisplay();
			if (levelData.numStars > evolvedStars && boardVisuals.boardEvolution != null)
			{
				evolvedStars++;
				boardVisuals.boardEvolution.Evolve();
			}
		}
	}

	/// <summary>
	/// Board settled, unlocked, no effect waiting, nothing falling.
	/// </summary>
	protected bool IsSettled()
	{
		return physicsSettled && !IsLocked && effectsToTrigger.Count == 0 && IsBoardStable();
	}

	protected bool CanTakeInput()
	{
		return !userInputBlocked && !won && !levelFailed && !UIPowerup.bPowerupInUse && touchedPowerup == null &&
			!turnPending && IsSettled();
	}

	/// <summary>
	/// Escape, or a tap on the HUD's pause button, opens the pause menu.
	/// </summary>
	protected void HandleHudInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Pause();
			return;
		}
		UIInputManager input = Singleton<UIInputManager>.Instance;
		UIInputEvent click = input.GetClickEvent();
		if (click == null || boardVisuals == null || selection.Count > 0 || !IsSettled() || turnPending)
		{
			return;
		}
		if (tutorialActive && levelData.CurrentTutorialData().skipByTap)
		{
			input.ConsumeEvent(click);
			NextTutorialStep();
			return;
		}
		Vector3 world = Camera.main.ScreenToWorldPoint(click.position);
		foreach (RaycastHit2D hit in Physics2D.RaycastAll(new Vector2(world.x, world.y), Vector2.zero, 0f))
		{
			UIPowerup powerup = hit.collider.GetComponent<UIPowerup>();
			if (powerup != null && !UIPowerup.bPowerupInUse && powerup.transform.IsChildOf(boardVisuals.transform))
			{
				input.ConsumeEvent(click);
				TouchPowerup(powerup);
				return;
			}
			UIButton button = hit.collider.GetComponent<UIButton>();
			if (button != null && button.enabled && button.transform.IsChildOf(boardVisuals.transform))
			{
				input.ConsumeEvent(click);
				button.OnDown();
				button.OnPressed();
				return;
			}
		}
	}

	/// <summary>
	/// A tap on a power-up arms it, a second tap disarms it; arming another one disarms the first.
	/// An armed power-up with none owned opens its store page instead.
	/// </summary>
	protected void TouchPowerup(UIPowerup powerup)
	{
		UIPowerup armed = touchedPowerup;
		if (armed != null)
		{
			touchedPowerup = null;
			armed.ActivateIcon(false);
			if (armed == powerup)
			{
				return;
			}
		}
		if (PowerupManager.Instance.GetPowerupCount(powerup.powerupId) <= 0 && !TutorialForces(powerup.powerupId))
		{
			Singleton<UIManager>.Instance.ShowPowerUpStoreMenu(null, powerup.powerupId);
			return;
		}
		touchedPowerup = powerup;
		powerup.Activate(this);
	}

	protected bool TutorialForces(Powerup.Types id)
	{
		TutorialStepData step = tutorialActive ? levelData.CurrentTutorialData() : null;
		return step != null && step.forcePowerup && step.forcePowerupType == id;
	}

	/// <summary>
	/// Wired to the HUD's pause buttons by the scene.
	/// </summary>
	public void Pause()
	{
		LeaveSelectionMode(true);
		Singleton<UIManager>.Instance.ShowInGameMenu(0f);
	}

	/// <summary>
	/// The level is won: the free fall (unless the prince's has begun it), the moves left fired as
	/// line effects from random plain tiles, the board's last growth, then the result is saved and
	/// the level-complete window leads back to the map.
	/// </summary>
	protected IEnumerator Win()
	{
		won = true;
		userInputBlocked = true;
		LeaveSelectionMode(true);
		if (boardVisuals != null && !boardVisuals.FreeFall)
		{
			boardVisuals.OnFreeFall();
			bool closed = false;
			Singleton<UIManager>.Instance.ShowWinMessage(Locale.GetString("WIN_SHORT_FREE_FALL"), () => closed = true);
			while (!closed)
			{
				yield return null;
			}
		}
		while (levelData.loseConditionMoves.Active && levelData.loseConditionMoves.GetAmountRemaining() > 0)
		{
			levelData.loseConditionMoves.RegisterMove();
			List<BaseTile> plain = FindOnBoard<BaseTile>().FindAll(t => t.GetType() == typeof(NormalTile) && t.attachedEffect == null && t.active && !t.isBeingDestroyed);
			if (plain.Count == 0)
			{
				break;
			}
			BaseTile tile = plain[UnityEngine.Random.Range(0, plain.Count)];
			LineDestroyEffect effect = SpawnLineDestroyEffect(tile.GridPos);
			effect.GridPos = tile.GridPos;
			effect.SetRandomDir();
			tile.attachedEffect = effect;
			BreakTile(tile);
			yield return new WaitForSeconds(BONUS_STEP);
		}
		yield return StartCoroutine(WaitSettled());
		if (boardVisuals != null && boardVisuals.boardEvolution != null)
		{
			boardVisuals.boardEvolution.EvolveAll();
		}
		// The last butterflies reach the score bar.
		yield return new WaitForSeconds(BUTTERFLY_TRAVEL_TIME);
		SaveResult();
		Singleton<UIManager>.Instance.ShowLevelCompleteDialog(ReturnToSagaScreen);
	}

	/// <summary>
	/// The best score and stars of the level, the next level unlocked when this was the last one,
	/// and on a fairy-godmother level the power-up its stars earn. The map reads the flags set here.
	/// </summary>
	protected void SaveResult()
	{
		UserData user = UserData.Instance;
		int index = LevelManager.CurrentLevelIndex() - 1;
		bool fgm = LevelManager.CurrentLevelIsFGM();
		int stars = levelData.starMilestones.Take(3).Count(m => levelData.totalScore >= m);
		levelData.numStars = stars;
		if (levelData.totalScore > user.GetLevelScore(fgm, user.GetLevelsStage(), index))
		{
			user.SetLevelScore(fgm, user.GetLevelsStage(), index, levelData.totalScore);
		}
		if (stars > user.GetLevelStars(index))
		{
			user.SetLevelStars(index, stars);
		}
		bool unlocked = user.lastLevelUnlocked == index + 1;
		if (unlocked)
		{
			user.lastLevelUnlocked++;
		}
		if (fgm && stars < levelData.powerupRewards.Length)
		{
			PowerupManager.Instance.AddPowerup(PowerupManager.Instance.GetTypeByString(levelData.powerupRewards[stars]), 1);
		}
		user.Save(true);
		GlobalVars.finishedLevel = true;
		GlobalVars.newUnlockedLevel = unlocked;
		GlobalVars.unlockNextLevelAnim = unlocked;
	}

	/// <summary>
	/// Out of moves or time: the continue offer. Going on undoes the failure; giving up leads to
	/// the level-failed window and back to the map.
	/// </summary>
	protected void LevelLost()
	{
		levelFailed = true;
		userInputBlocked = true;
		LeaveSelectionMode(true);
		Singleton<UIManager>.Instance.ShowInteractiveWindow<UsePowerup>(null, UndoLevelFailed);
	}

	/// <summary>
	/// Once a level is left or restarted, the life it took is given back when giveBack is set,
	/// or kept.
	/// </summary>
	protected void GiveLifeBack(bool giveBack)
	{
		if (!lifeSettled && giveBack)
		{
			UserData.Instance.AddLives(1, false, true);
		}
		lifeSettled = true;
	}

	/// <summary>
	/// The board cell under a screen point; it may lie off the board.
	/// </summary>
	protected GridCoord CellAtScreen(Vector3 screenPos)
	{
		return board.GetCoord(TileRoot.InverseTransformPoint(Camera.main.ScreenToWorldPoint(screenPos)));
	}

	protected bool TutorialAllows(GridCoord cell)
	{
		TutorialStepData step = tutorialActive && levelData != null ? levelData.CurrentTutorialData() : null;
		return step == null || step.CanSelectTile(cell);
	}

	/// <summary>
	/// A press on a tile starts a chain, a drag extends or shortens it, a release plays it.
	/// </summary>
	protected void HandleChainInput()
	{
		UIInputManager input = Singleton<UIInputManager>.Instance;
		if (selection.Count == 0)
		{
			UIInputEvent down = input.GetDownEvent();
			if (down == null || !CanTakeInput())
			{
				return;
			}
			GridCoord cell = CellAtScreen(down.position);
			BaseTile t = board.ValidTilePos(cell) ? board.TileAt(cell) : null;
			if (t != null && t.canBeFirstSelection && !t.isBeingDestroyed && TutorialAllows(cell))
			{
				input.ConsumeEvent(down);
				loopClosed = false;
				AddToChain(t);
			}
			return;
		}
		UIInputEvent drag = input.GetDragEvent();
		if (drag != null)
		{
			input.ConsumeEvent(drag);
			DragTo(drag.position);
		}
		UIInputEvent up = input.GetUpEvent();
		if (up != null)
		{
			input.ConsumeEvent(up);
			ReleaseChain();
		}
	}

	/// <summary>
	/// Onto the previous tile the chain shortens; onto a neighbour (diagonals too) that can join it
	/// grows; back onto its first tile it closes a loop.
	/// </summary>
	protected void DragTo(Vector3 screenPos)
	{
		BaseTile last = selection[selection.Count - 1];
		Vector3 local = TileRoot.InverseTransformPoint(Camera.main.ScreenToWorldPoint(screenPos));
		GridCoord cell = PreferDiagonal(board.GetCoord(local), local, last.GridPos);
		if (cell == last.GridPos)
		{
			return;
		}
		if (selection.Count > 1 && cell == selection[selection.Count - 2].GridPos)
		{
			selection.RemoveAt(selection.Count - 1);
			loopClosed = false;
			RemoveSegment();
			ChainChanged();
			return;
		}
		if (Math.Abs(cell.row - last.GridPos.row) > 1 || Math.Abs(cell.col - last.GridPos.col) > 1 || !board.ValidTilePos(cell))
		{
			return;
		}
		BaseTile t = board.TileAt(cell);
		if (t != null && t == selection[0] && selection.Count >= LOOP_CHAIN)
		{
			loopClosed = true;
		}
		else if (t != null && !selection.Contains(t) && CanJoin(t))
		{
			AddToChain(t);
		}
	}

	/// <summary>
	/// A drag into an orthogonal neighbour near its corner takes the diagonal neighbour there
	/// when that tile has diagonalPriority and can join the chain.
	/// </summary>
	protected GridCoord PreferDiagonal(GridCoord cell, Vector3 local, GridCoord from)
	{
		int dr = cell.row - from.row;
		int dc = cell.col - from.col;
		if (Math.Abs(dr) + Math.Abs(dc) != 1)
		{
			return cell;
		}
		Vector3 center = board.GetLocalPos(cell.row, cell.col, 0f);
		float offCol = (local.x - center.x) / board.TileSpacing.x;
		float offRow = (center.y - local.y) / board.TileSpacing.y;
		GridCoord diagonal = dr == 0 ? new GridCoord(cell.row + Math.Sign(offRow), cell.col) : new GridCoord(cell.row, cell.col + Math.Sign(offCol));
		BaseTile t = board.TileAt(diagonal);
		bool nearCorner = Mathf.Abs(dr == 0 ? offRow : offCol) > DIAGONAL_ZONE;
		return nearCorner && t != null && t.diagonalPriority && !selection.Contains(t) && CanJoin(t) ? diagonal : cell;
	}

	/// <summary>
	/// Matchable, of the chain's colour (colourless tiles join any chain), allowed by the tutorial.
	/// The prince only starts chains; Cindy only ends one he leads.
	/// </summary>
	protected bool CanJoin(BaseTile t)
	{
		TileColors color = ChainColor();
		bool cindy = t is CindyTile && selection[0] is PrinceTile;
		return (t.canBeMatched || cindy) && !(selection[selection.Count - 1] is CindyTile) && t.active && !t.isBeingDestroyed && !(t is PrinceTile) && TutorialAllows(t.GridPos) &&
			(color == TileColors.None || t.TileColor == TileColors.None || t.TileColor == color);
	}

	protected void AddToChain(BaseTile t)
	{
		selection.Add(t);
		if (selection.Count > 1)
		{
			AddSegment(selection[selection.Count - 2], t);
		}
		AudioClip[] clips = AudioManager.SoundList != null ? AudioManager.SoundList.tile_connected_sfx : null;
		if (clips != null && clips.Length > 0)
		{
			Singleton<AudioManager>.Instance.PlaySfx(clips[Math.Min(selection.Count, clips.Length) - 1], true);
		}
		ChainChanged();
	}

	/// <summary>
	/// A chain led by the prince is his path, and he takes its colour.
	/// </summary>
	protected void ChainChanged()
	{
		PrinceTile prince = selection[0] as PrinceTile;
		if (prince != null)
		{
			prince.ClearPath();
			for (int i = 1; i < selection.Count; i++)
			{
				prince.AddToPath(selection[i].GridPos);
			}
			TileColors color = TileColors.None;
			for (int i = 1; i < selection.Count && color == TileColors.None; i++)
			{
				color = selection[i].TileColor;
			}
			prince.OnSelection(color);
		}
		UpdateSelectionHighlight();
	}

	protected void AddSegment(BaseTile from, BaseTile to)
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetPool(PoolId.SelectionSegment);
		if (pool == null)
		{
			return;
		}
		SelectionSegment segment = pool.Spawn(from.transform.position, Quaternion.identity, true).GetComponent<SelectionSegment>();
		segment.SetPoints(from.transform.position + Vector3.back, to.transform.position + Vector3.back);
		segment.SetModeNormal();
		int color = (int)ChainColor();
		if (selectionTextures != null && color < selectionTextures.Length)
		{
			segment.SetColor(selectionTextures[color]);
		}
		segments.Add(segment);
	}

	protected void RemoveSegment()
	{
		if (segments.Count > 0)
		{
			segments[segments.Count - 1].DelayedDestroy();
			segments.RemoveAt(segments.Count - 1);
		}
	}

	/// <summary>
	/// The special a chain of this many tiles earns: its line directions, or a bomb.
	/// </summary>
	protected void EarnedSpecial(List<BaseTile> chain, out bool vertical, out bool horizontal, out bool bomb)
	{
		int rows = chain.Max(t => t.GridPos.row) - chain.Min(t => t.GridPos.row);
		int cols = chain.Max(t => t.GridPos.col) - chain.Min(t => t.GridPos.col);
		bomb = chain.Count >= BOMB_CHAIN;
		bool cross = chain.Count >= CROSS_CHAIN && !bomb;
		bool line = chain.Count >= LINE_CHAIN && !bomb;
		horizontal = cross || (line && cols >= rows);
		vertical = cross || (line && cols < rows);
	}

	/// <summary>
	/// Plays the chain: too short, it is dropped. Otherwise it counts a move, its tiles break as a
	/// match (their effects fire, their neighbours are hit) and score, and the special it earned is
	/// hatched on its last cell. A chain led by the prince is walked by him instead.
	/// </summary>
	protected void ReleaseChain()
	{
		List<BaseTile> chain = new List<BaseTile>(selection);
		chain.RemoveAll(t => t == null);
		while (segments.Count > 0)
		{
			RemoveSegment();
		}
		if (chain.Count < MIN_CHAIN)
		{
			LeaveSelectionMode(true);
			return;
		}
		TileColors color = ChainColor();
		bool vertical, horizontal, bomb;
		EarnedSpecial(chain, out vertical, out horizontal, out bomb);
		selection.Clear();
		LeaveSelectionMode(false);

		moved = true;
		physicsSettled = false;
		turnPending = true;
		spreadersAtMove = FindOnBoard<SpreaderTile>().Count;
		if (levelData.loseConditionMoves.Active)
		{
			levelData.loseConditionMoves.RegisterMove();
		}

		PrinceTile prince = chain[0] as PrinceTile;
		if (prince != null)
		{
			prince.Selected = false;
			prince.vertival_line_destroyer = vertical;
			prince.horizontal_line_destroyer = horizontal;
			prince.butterfly = bomb;
			prince.StartMoving();
		}
		else
		{
			Color scoreColor = color != TileColors.None ? scoreBonusColors[(int)color - 1] : Color.white;
			foreach (BaseTile t in chain)
			{
				if (t is ColorBombTile)
				{
					(t as ColorBombTile).targetColor = color;
				}
				Vector3 pos = t.transform.position;
				BreakTile(t, true, true, true, true, true, true);
				SpawnTileScoreText(pos, t.tileScore, scoreColor);
			}
			if (vertical || horizontal || bomb)
			{
				GridCoord cell = chain[chain.Count - 1].GridPos;
				EggTile egg = SpawnTile<EggTile>(cell.row, cell.col, TileColors.None, true);
				egg.spawnColor = bomb ? TileColors.None : color;
				egg.SetDirections(vertical, horizontal);
				egg.Hatch();
			}
		}
		if (tutorialActive && !levelData.CurrentTutorialData().forcePowerup)
		{
			NextTutorialStep();
		}
		if (loopClosed && levelData.winConditionLasso != null)
		{
			levelData.winConditionLasso.OnLassoCompleted();
		}
		loopClosed = false;
		if (chain.Count >= BIG_CHAIN)
		{
			ShowBigText(Locale.GetString("FEEDBACK_CASCADE"));
		}
		UpdateSelectionHighlight();
	}

	protected void ShowBigText(string text)
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetPool(PoolId.BigFloatingText);
		if (pool == null || boardVisuals == null)
		{
			return;
		}
		GameObject banner = pool.Spawn(boardVisuals.BoardCenter + Vector3.back * 5f, Quaternion.identity, true);
		FlavourTextAnim anim = banner.GetComponentInChildren<FlavourTextAnim>();
		if (anim != null && anim.text != null)
		{
			anim.text.text = text;
		}
	}

	/// <summary>
	/// What the board's objects do once a move has settled, kind after kind, each waiting for the
	/// board to settle again: blinking tiles change colour, pumpkins shrink or burst, spiders count
	/// down or jump, rolled wheels roll, the stag walks, a paw print spreads when none was broken
	/// in the move, and mirrors are re-armed.
	/// </summary>
	protected IEnumerator EndTurn()
	{
		turnRunning = true;
		yield return StartCoroutine(Act<BlinkingTile>(t => t.blinkColor(), true));
		yield return StartCoroutine(Act<PumpkinTile>(t => { t.DeflatePumpkin(); t.StartPumpkin(); }, false));
		foreach (SpiderTile spider in FindOnBoard<SpiderTile>())
		{
			spider.jumped = false;
		}
		yield return StartCoroutine(Act<SpiderTile>(t => t.StartSpider(), false));
		yield return StartCoroutine(Act<WheelTile>(t => t.StartMoving(), false));
		yield return StartCoroutine(Act<DeerTile>(t => t.StartMoving(), false));
		List<SpreaderTile> spreaders = FindOnBoard<SpreaderTile>().FindAll(t => t.CanSpread(false));
		if (spreaders.Count > 0 && FindOnBoard<SpreaderTile>().Count >= spreadersAtMove)
		{
			spreaders[UnityEngine.Random.Range(0, spreaders.Count)].Spread(false);
			yield return StartCoroutine(WaitSettled());
		}
		foreach (ReflectiveTile mirror in FindOnBoard<ReflectiveTile>())
		{
			if (mirror.reflected)
			{
				mirror.UpdateReflector();
			}
		}
		turnPending = false;
		turnRunning = false;
		UpdateSelectionHighlight();
	}

	/// <summary>
	/// Lets every tile of a kind act, one after the other or all together, then waits for the
	/// board to settle.
	/// </summary>
	protected IEnumerator Act<T>(Action<T> act, bool together) where T : BaseTile
	{
		foreach (T t in FindOnBoard<T>())
		{
			if (t != null && !t.isBeingDestroyed)
			{
				act(t);
				if (!together)
				{
					yield return StartCoroutine(WaitSettled());
				}
			}
		}
		yield return StartCoroutine(WaitSettled());
	}

	/// <summary>
	/// Waits a physics tick, then until the board has settled.
	/// </summary>
	protected IEnumerator WaitSettled()
	{
		physicsSettled = false;
		do
		{
			yield return null;
		}
		while (!IsSettled());
	}

	/// <summary>
	/// One physics tick: every tile, from the bottom row up, falls, slides or moves on; then the
	/// empty top cells are refilled. When nothing moves and cells stay empty, the next passes are
	/// heavy ones, which let each tile take one free diagonal slide. Nothing moves while the prince
	/// walks his path.
	/// </summary>
	protected virtual void FixedUpdate()
	{
		if (board == null)
		{
			return;
		}
		List<BaseTile> tiles = new List<BaseTile>();
		for (int row = board.Rows - 1; row >= 0; row--)
		{
			for (int col = 0; col < board.Cols; col++)
			{
				BaseTile t = board.TileAt(row, col);
				if (t != null && !tiles.Contains(t))
				{
					tiles.Add(t);
				}
				if (t is PrinceTile && (t as PrinceTile).walking)
				{
					return;
				}
			}
		}
		bool moving = false;
		foreach (BaseTile t in tiles)
		{
			if (t != null)
			{
				t.UpdatePhysics(heavyPhysics);
				moving |= t.State == BaseTile.STATE_FALLING || t.teleportingTile;
			}
		}
		bool refilled = Refill();
		physicsSettled = !moving && !refilled;
		if (physicsSettled)
		{
			heavyPhysics = HasEmptyCell();
			if (!heavyPhysics)
			{
				board.RunOnAllTiles(t => t.hasSlided = false, false);
			}
		}
	}

	/// <summary>
	/// Each column's top cell, the first cell with a slot from the top of the active rows, gets a
	/// new tile from the column's spawn rule when it is empty and nothing above can fall into it.
	/// The tile appears a row above and falls in. True when a tile was spawned.
	/// </summary>
	protected bool Refill()
	{
		bool spawned = false;
		for (int col = 0; col < board.Cols; col++)
		{
			int top = board.StartActiveRows;
			while (top < board.StartActiveRows + board.ActiveRows && board.SlotAt(top, col) == null && board.TileAt(top, col) == null)
			{
				top++;
			}
			if (board.SlotAt(top, col) == null || board.TileAt(top, col) != null)
			{
				continue;
			}
			bool above = false;
			for (int row = 0; row < top; row++)
			{
				above |= board.TileAt(row, col) != null;
			}
			if (!above)
			{
				SpawnTileType(tileSpawner.getTileAt(col), top, col, false);
				spawned = true;
			}
		}
		return spawned;
	}

	/// <summary>
	/// True when a cell of the active rows with a slot has no tile.
	/// </summary>
	protected bool HasEmptyCell()
	{
		for (int row = board.StartActiveRows; row < board.StartActiveRows + board.ActiveRows; row++)
		{
			for (int col = 0; col < board.Cols; col++)
			{
				if (board.SlotAt(row, col) != null && board.TileAt(row, col) == null)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A tile of a TileSpawner type: a plain tile ("White" is any colour of the rule), a blinking
	/// tile with two different colours, a pumpkin or a mystery tile.
	/// </summary>
	protected BaseTile SpawnTileType(TileSpawner.TileTypes type, int row, int col, bool placeInCell)
	{
		switch (type)
		{
		case TileSpawner.TileTypes.Blink:
			BlinkingTile blink = SpawnTile<BlinkingTile>(row, col, TileColors.None, placeInCell);
			TileColors first = tileSpawner.GetRandomColor(TileColors.None);
			blink.setBlinkColors(first, tileSpawner.GetRandomColor(first));
			return blink;
		case TileSpawner.TileTypes.Pumpkin:
			return SpawnTile<PumpkinTile>(row, col, TileColors.None, placeInCell);
		case TileSpawner.TileTypes.Invalid:
			return null;
		}
		string name = type.ToString();
		bool mystery = name.StartsWith("MysteryTile");
		name = mystery ? name.Substring("MysteryTile".Length) : name;
		TileColors color = name == "White" ? tileSpawner.GetRandomColor(TileColors.None) : (TileColors)Enum.Parse(typeof(TileColors), name);
		if (mystery)
		{
			return SpawnTile<MysteryTile>(row, col, color, placeInCell);
		}
		return SpawnTile<NormalTile>(row, col, color, placeInCell);
	}

	/// <summary>
	/// Spawns the slots, back objects, tiles, effects and fragments of the level's layers, then
	/// links portals, the stag's path and the fragments' slots.
	/// </summary>
	protected void BuildBoard()
	{
		Transform backRoot = new GameObject("Back").transform;
		backRoot.parent = TileRoot;
		backRoot.localPosition = Vector3.zero;
		backRoot.localScale = Vector3.one;
		bool evenRows = board.ActiveRows % 2 == 0;
		bool evenCols = board.Cols % 2 == 0;
		int backRow = (8 - board.ActiveRows + (evenRows ? 0 : 1)) / 2;
		int backCol = (8 - board.Cols + (evenCols ? 0 : 1)) / 2;

		for (int row = 0; row < board.Rows; row++)
		{
			for (int col = 0; col < board.Cols; col++)
			{
				int slotId = levelData.slotLayer != null ? LayerId(levelData.slotLayer, row, col) : ID_SLOT;
				if (slotId >= 0)
				{
					SpawnSlot(slotId, row, col, levelData.slotLayer != null ? levelData.slotLayer[row, col] >> 24 : 0);
					if (board.ValidTilePos(row, col))
					{
						TilePrefabs.SpawnBoardBackObject(backRoot, typeof(BackObject), row + backRow, col + backCol, evenRows, evenCols, SLOT_Z + 1f);
					}
				}
				int tileId = levelData.tileLayer != null ? LayerId(levelData.tileLayer, row, col) : -1;
				BaseTile t = null;
				if (tileId >= 0)
				{
					t = SpawnLevelTile(tileId, row, col);
				}
				else if (levelData.tileLayer == null && board.SlotAt(row, col) != null && board.ValidTilePos(row, col))
				{
					t = SpawnTileType(tileSpawner.getNormalTileAt(col), row, col, true);
				}
				int effectId = levelData.effectLayer != null ? LayerId(levelData.effectLayer, row, col) : -1;
				if (t != null && effectId >= ID_LINE_H && effectId <= ID_CROSS)
				{
					LineDestroyEffect effect = SpawnLineDestroyEffect(t.GridPos);
					effect.GridPos = t.GridPos;
					effect.SetDirections(effectId != ID_LINE_H, effectId != ID_LINE_V);
					t.attachedEffect = effect;
				}
			}
		}
		LinkPortals();
		LinkDeerPaths();
		BuildFragments();
	}

	/// <summary>
	/// The tileset id of a layer cell, -1 for an empty cell.
	/// </summary>
	protected static int LayerId(uint[,] layer, int row, int col)
	{
		return (int)(layer[row, col] & ~FLIP_FLAGS) - 1;
	}

	protected void SpawnSlot(int id, int row, int col, uint flags)
	{
		if (id >= ID_DEER_PATH && id <= ID_DEER_PATH_END)
		{
			SpawnTileSlot<DeerPathSlot>(row, col, TileColors.None).SetSprite((uint)id, flags);
		}
		else if (id >= ID_COLOR_SLOT && id < ID_COLOR_SLOT + COLORS.Length)
		{
			SpawnTileSlot<ColorSlot>(row, col, COLORS[id - ID_COLOR_SLOT]);
		}
		else
		{
			switch (id)
			{
			case ID_SLOT: SpawnTileSlot<NormalSlot>(row, col, TileColors.None); break;
			case ID_BREAKABLE_SLOT: SpawnTileSlot<BreakableSlot>(row, col, TileColors.None); break;
			case ID_LINK_SLOT: SpawnTileSlot<LinkSlot>(row, col, TileColors.None); break;
			case ID_HIDING_SLOT: SpawnTileSlot<HidingSlot>(row, col, TileColors.None); break;
			case ID_SPREADABLE_SLOT: SpawnTileSlot<SpreadableSlot>(row, col, TileColors.None); break;
			case ID_SPAWNER_SLOT: SpawnTileSlot<SpawnerSlot>(row, col, TileColors.None); break;
			default: Debug.LogError("[" + levelData.fileName + "] unknown slot id " + id + " at " + row + "," + col); break;
			}
		}
	}

	protected BaseTile SpawnLevelTile(int id, int row, int col)
	{
		if (id <= (int)TileSpawner.TileTypes.Blue || (id >= (int)TileSpawner.TileTypes.Blink && id <= (int)TileSpawner.TileTypes.MysteryTileBlue))
		{
			return SpawnTileType((TileSpawner.TileTypes)id, row, col, true);
		}
		if (id >= ID_COACH && id < ID_COACH + COLORS.Length)
		{
			return SpawnTile<Coach>(row, col, COLORS[id - ID_COACH], true);
		}
		if (id >= ID_TRAPPED && id < ID_TRAPPED + COLORS.Length)
		{
			return SpawnTile<TrappedTile>(row, col, COLORS[id - ID_TRAPPED], true);
		}
		switch (id)
		{
		case ID_BLOCKER: return SpawnTile<BlockerTile>(row, col, TileColors.None, true);
		case ID_BLOCKER_BREAK: return SpawnTile<BlockerBreakTile>(row, col, TileColors.None, true);
		case ID_GOAL: return SpawnTile<GoalTile>(row, col, TileColors.None, true);
		case ID_AMBER: return SpawnTile<AmberTile>(row, col, TileColors.None, true);
		case ID_CINDY: return SpawnTile<CindyTile>(row, col, TileColors.None, true);
		case ID_PRINCE: return SpawnTile<PrinceTile>(row, col, TileColors.None, true);
		case ID_DEER: return SpawnTile<DeerTile>(row, col, TileColors.None, true);
		case ID_SPIDER: return SpawnTile<SpiderTile>(row, col, TileColors.None, true);
		case ID_SPREADER: return SpawnTile<SpreaderTile>(row, col, TileColors.None, true);
		case ID_WHEEL:
		case ID_WHEEL_LEFT:
			WheelTile wheel = SpawnTile<WheelTile>(row, col, TileColors.None, true);
			wheel.left = id == ID_WHEEL_LEFT;
			return wheel;
		case ID_COLOR_BOMB: return SpawnTile<ColorBombTile>(row, col, TileColors.None, true);
		case ID_REFLECTIVE_H: return SpawnTile<ReflectiveTileHorizontal>(row, col, TileColors.None, true);
		case ID_REFLECTIVE_V: return SpawnTile<ReflectiveTileVertical>(row, col, TileColors.None, true);
		case ID_PORTAL_IN: return SpawnTile<PortalTileIn>(row, col, TileColors.None, true);
		case ID_PORTAL_OUT: return SpawnTile<PortalTileOut>(row, col, TileColors.None, true);
		case ID_LINK: return SpawnTile<LinkTile>(row, col, TileColors.None, true);
		case ID_BUTTERFLY: return SpawnTile<ButterflyTile>(row, col, TileColors.None, true);
		case ID_EGG: return SpawnTile<EggTile>(row, col, TileColors.None, true);
		}
		Debug.LogError("[" + levelData.fileName + "] unknown tile id " + id + " at " + row + "," + col);
		return null;
	}

	/// <summary>
	/// The objects of a type on the board, in reading order.
	/// </summary>
	protected List<T> FindOnBoard<T>() where T : BaseTile
	{
		List<T> found = new List<T>();
		board.RunOnAllTiles(t => { if (t is T) found.Add(t as T); }, false);
		return found;
	}

	protected void LinkPortals()
	{
		List<PortalTileIn> ins = FindOnBoard<PortalTileIn>();
		List<PortalTileOut> outs = FindOnBoard<PortalTileOut>();
		if (ins.Count != outs.Count)
		{
			Debug.LogError("[" + levelData.fileName + "] " + ins.Count + " portal entrances for " + outs.Count + " exits");
		}
		for (int i = 0; i < ins.Count && i < outs.Count; i++)
		{
			ins[i].SetPortalOutLink(outs[i]);
			outs[i].SetPortalInLink(ins[i]);
		}
	}

	/// <summary>
	/// The cells above, below, left and right of a cell.
	/// </summary>
	protected static GridCoord[] Neighbours(GridCoord c)
	{
		return new GridCoord[] { new GridCoord(c.row - 1, c.col), new GridCoord(c.row + 1, c.col), new GridCoord(c.row, c.col - 1), new GridCoord(c.row, c.col + 1) };
	}

	/// <summary>
	/// Each stag's path: the DeerPathSlots from the one beside it (or under it) to the end, one
	/// neighbouring cell after the other, indexed in that order.
	/// </summary>
	protected void LinkDeerPaths()
	{
		foreach (DeerTile deer in FindOnBoard<DeerTile>())
		{
			deer.pathSlots = new List<DeerPathSlot>();
			GridCoord pos = deer.GridPos;
			while (true)
			{
				DeerPathSlot next = null;
				foreach (GridCoord n in Neighbours(pos))
				{
					DeerPathSlot slot = board.SlotAt(n) as DeerPathSlot;
					if (slot != null && n != deer.GridPos && !deer.pathSlots.Contains(slot))
					{
						next = slot;
						break;
					}
				}
				if (next == null)
				{
					break;
				}
				next.index = deer.pathSlots.Count;
				deer.pathSlots.Add(next);
				pos = next.GridPos;
			}
		}
	}

	/// <summary>
	/// Neighbouring fragment cells of one value make one fragment, placed on the first of them and
	/// hidden under the HidingSlots of all of them.
	/// </summary>
	protected void BuildFragments()
	{
		if (levelData.fragmentLayer == null)
		{
			return;
		}
		bool[,] done = new bool[board.Rows, board.Cols];
		for (int row = 0; row < board.Rows; row++)
		{
			for (int col = 0; col < board.Cols; col++)
			{
				int id = LayerId(levelData.fragmentLayer, row, col);
				if (id < 0 || done[row, col])
				{
					continue;
				}
				PrepareTilePrefabs();
				DressFragment fragment = (DressFragment)TilePrefabs.SpawnBoardObject(typeof(DressFragment), row, col, SLOT_Z - 0.5f, TileColors.None);
				fragment.board = board;
				fragment.baseBoard = this;
				fragment.GridPos = new GridCoord(row, col);
				fragment.type = id;
				Stack<GridCoord> open = new Stack<GridCoord>();
				open.Push(new GridCoord(row, col));
				done[row, col] = true;
				while (open.Count > 0)
				{
					GridCoord c = open.Pop();
					fragment.size++;
					HidingSlot slot = board.SlotAt(c) as HidingSlot;
					if (slot != null)
					{
						fragment.AddSlot(slot);
					}
					foreach (GridCoord n in Neighbours(c))
					{
						if (n.row >= 0 && n.row < board.Rows && n.col >= 0 && n.col < board.Cols && !done[n.row, n.col] && LayerId(levelData.fragmentLayer, n.row, n.col) == id)
						{
							done[n.row, n.col] = true;
							open.Push(n);
						}
					}
				}
				fragment.SetGraphics();
			}
		}
	}

	/// <summary>
	/// Creates every pool: board effects from the board object prefabs, floating texts from
	/// BoardVisuals, the others from POOL_PREFABS.
	/// </summary>
	protected void CreatePools()
	{
		foreach (PoolId id in Enum.GetValues(typeof(PoolId)))
		{
			GameObject prefab;
			switch (id)
			{
			case PoolId.LineDestroyer: prefab = BoardObjectPrefab(typeof(LineDestroyEffect)); break;
			case PoolId.TemporarySubstitutionEffect: prefab = BoardObjectPrefab(typeof(TemporarySubstitutionEffect)); break;
			case PoolId.FloatingText: prefab = boardVisuals != null ? boardVisuals.floatingTextPrefab : null; break;
			default: prefab = null; break;
			}
			if (prefab == null)
			{
				prefab = Resources.Load<GameObject>(POOL_PREFABS + id);
			}
			if (prefab == null)
			{
				Debug.LogError("ConnectGame: no prefab for pool " + id);
				continue;
			}
			ObjectPoolManager.Instance.CreatePool(id, prefab, POOL_CAPACITY);
		}
	}

	/// <summary>
	/// Starts the current level again from its file, in a freshly loaded game scene.
	/// </summary>
	public void RestartLevel()
	{
		GiveLifeBack(!moved && !levelFailed);
		LevelManager.ReloadCurrentLevel();
		MainController.Instance.StartSceneTransition(GAME_SCENE);
	}

	/// <summary>
	/// Back to the map the level was started from: the endless map or the normal one.
	/// </summary>
	public void ReturnToSagaScreen()
	{
		GiveLifeBack(won || (!moved && !levelFailed));
		string sagaType = PlayerPrefs.GetString("LastSagaType");
		MainController.Instance.StartSceneTransition(sagaType == "EndlessSagaScreen" ? ENDLESS_SAGA_SCENE : SAGA_SCENE);
	}

	/// <summary>
	/// Play goes on after a failure, once the player got more moves or time.
	/// </summary>
	public void UndoLevelFailed()
	{
		levelFailed = false;
		userInputBlocked = false;
	}

	/// <summary>
	/// Drops the chain being drawn, with its previews; updateHighlight also restores the look of
	/// the board.
	/// </summary>
	public void LeaveSelectionMode(bool updateHighlight)
	{
		foreach (BaseTile t in selection)
		{
			if (t == null)
			{
				continue;
			}
			t.Selected = false;
			if (t is PrinceTile)
			{
				(t as PrinceTile).ClearPath();
			}
		}
		selection.Clear();
		if (board != null)
		{
			board.RunOnAllTiles(t => {
				if (t is Coach)
				{
					(t as Coach).EndTempSubstractConnections();
				}
			}, true);
		}
		if (updateHighlight)
		{
			UpdateSelectionHighlight();
		}
	}

	/// <summary>
	/// A power-up starts acting: input is blocked and the board locked until it has finished.
	/// Using a power-up counts as a move for the life check.
	/// </summary>
	public void OnPowerupActionStarted()
	{
		if (!powerupInAction)
		{
			powerupInAction = true;
			Lock();
		}
		userInputBlocked = true;
		moved = true;
	}

	public void OnPowerupFinished()
	{
		if (powerupInAction)
		{
			powerupInAction = false;
			Unlock();
		}
		userInputBlocked = false;
		physicsSettled = false;
		turnPending = true;
		spreadersAtMove = FindOnBoard<SpreaderTile>().Count;
	}

	/// <summary>
	/// After a power-up was used: a tutorial step that asked for it is done.
	/// </summary>
	public void UsePowerup(Powerup.Types id)
	{
		if (!tutorialActive || levelData == null)
		{
			return;
		}
		if (TutorialForces(id))
		{
			NextTutorialStep();
		}
	}

	/// <summary>
	/// The tile tapped in the active window this frame, or null. The tap is consumed. During a
	/// tutorial only the cells its step allows can be chosen.
	/// </summary>
	public BaseTile GetValidPowerupTile()
	{
		if (board == null || Camera.main == null)
		{
			return null;
		}
		UIInputEvent ev = Singleton<UIInputManager>.Instance.GetClickEvent();
		if (ev == null)
		{
			return null;
		}
		GridCoord cell = CellAtScreen(ev.position);
		if (!board.ValidTilePos(cell) || !TutorialAllows(cell))
		{
			return null;
		}
		BaseTile t = board.TileAt(cell);
		if (t != null)
		{
			Singleton<UIInputManager>.Instance.ConsumeEvent(ev);
		}
		return t;
	}

	/// <summary>
	/// Breaks every destroyable tile in the active window one after the other, each with its
	/// butterfly and score. The board is locked meanwhile.
	/// </summary>
	public IEnumerator DestroyAllTiles()
	{
		Lock();
		List<BaseTile> tiles = new List<BaseTile>();
		if (board != null)
		{
			board.RunOnAllTiles(t => tiles.Add(t), true);
		}
		foreach (BaseTile t in tiles)
		{
			if (t == null || !t.canBeDestroyed || t.isBeingDestroyed)
			{
				continue;
			}
			Vector3 pos = t.transform.position;
			BreakTile(t, true, true, true, true, false, false);
			SpawnTileScoreText(pos, t.tileScore, t.tileScoreColor);
			yield return new WaitForSeconds(DESTROY_ALL_STEP);
		}
		Unlock();
	}

	/// <summary>
	/// Waits until no tile is falling or teleporting and no reveal runs.
	/// </summary>
	public IEnumerator WaitForStableBoard()
	{
		while (!IsBoardStable())
		{
			yield return null;
		}
	}

	/// <summary>
	/// Shows the board as the selection stands: chain tiles selected, tiles that could join the
	/// chain lit and the others faded, the chain's cells highlighted and its line effects
	/// previewed. With no chain everything is shown plain.
	/// </summary>
	public void UpdateSelectionHighlight()
	{
		if (board == null)
		{
			return;
		}
		selection.RemoveAll(t => t == null);
		bool selecting = selection.Count > 0;
		TileColors chainColor = ChainColor();

		board.RunOnAllTiles(t => {
			bool inChain = selection.Contains(t);
			if (t.Selected != inChain)
			{
				t.Selected = inChain;
			}
			bool couldJoin = t.canBeMatched &&
				(chainColor == TileColors.None || t.TileColor == chainColor || t.TileColor == TileColors.None);
			if (!selecting || inChain || couldJoin)
			{
				t.UnFade();
			}
			else
			{
				t.Fade();
			}
			t.UpdateTileVisuals();
		}, true);

		for (int row = board.StartActiveRows; row < board.StartActiveRows + board.ActiveRows; row++)
		{
			for (int col = 0; col < board.Cols; col++)
			{
				NormalSlot slot = board.SlotAt(row, col);
				if (slot != null)
				{
					BaseTile t = board.TileAt(row, col);
					slot.Highlight(t != null && selection.Contains(t));
				}
			}
		}

		foreach (BaseTile t in selection)
		{
			if (t.attachedEffect is LineDestroyEffect)
			{
				(t.attachedEffect as LineDestroyEffect).Preview();
			}
			else if (t.attachedEffect is TemporarySubstitutionEffect)
			{
				(t.attachedEffect as TemporarySubstitutionEffect).Preview();
			}
		}

		// Each coach shows what it would have left: one connection less for every chain tile of
		// its colour beside it.
		foreach (Coach coach in FindOnBoard<Coach>())
		{
			coach.EndTempSubstractConnections();
			int hits = selection.Count(t => t.TileColor == coach.TileColor &&
				Math.Abs(t.GridPos.row - coach.GridPos.row) + Math.Abs(t.GridPos.col - coach.GridPos.col) == 1);
			if (hits > 0)
			{
				coach.TempSubstractConnections(hits);
			}
		}

		if (selectionHint != null)
		{
			bool vertical = false, horizontal = false, bomb = false;
			if (selecting)
			{
				EarnedSpecial(selection, out vertical, out horizontal, out bomb);
				BaseTile last = selection[selection.Count - 1];
				selectionHint.transform.position = last.transform.position;
			}
			if (bomb)
			{
				selectionHint.SetCircle();
			}
			else if (vertical || horizontal)
			{
				selectionHint.SetLine(vertical, horizontal);
			}
			else
			{
				selectionHint.SetDisabled();
			}
		}
	}

	/// <summary>
	/// The prince has reached Cindy: the won level goes into its free fall, with a banner of the
	/// given text. The board stays locked until the banner has closed.
	/// </summary>
	public IEnumerator PrinceFreeFall(string locKey)
	{
		Lock();
		yield return StartCoroutine(WaitForStableBoard());
		userInputBlocked = true;
		if (boardVisuals != null)
		{
			boardVisuals.OnFreeFall();
		}
		bool closed = false;
		Singleton<UIManager>.Instance.ShowRoundMessage(Locale.GetString(locKey), () => closed = true);
		while (!closed)
		{
			yield return null;
		}
		Unlock();
	}

	/// <summary>
	/// The colour of the chain: that of its first coloured tile, None while it has none.
	/// </summary>
	protected TileColors ChainColor()
	{
		foreach (BaseTile t in selection)
		{
			if (t.TileColor != TileColors.None)
			{
				return t.TileColor;
			}
		}
		return TileColors.None;
	}

	/// <summary>
	/// The current step is done: the next one is shown, or the tutorial ends.
	/// </summary>
	protected void NextTutorialStep()
	{
		if (levelData.NextTutorialStep())
		{
			ShowTutorialStep();
		}
		else
		{
			EndTutorial();
		}
	}

	/// <summary>
	/// Shows a tutorial step: the pointer walks its path of cells, its text shows, the mask dims
	/// all but the part of the HUD it points at (moves, goals or a power-up), and the character
	/// waits in tutorial mode.
	/// </summary>
	protected void ShowTutorialStep()
	{
		TutorialStepData step = levelData.CurrentTutorialData();
		int points = step.GetMaxPath();
		if (tutorialPointer != null)
		{
			if (points > 0)
			{
				tutorialPointer.Init(points);
				for (int i = 0; i < points; i++)
				{
					GridCoord cell = step.GetPathCoord(i);
					Vector3 world = TileRoot.TransformPoint(board.GetLocalPos(cell.row, cell.col, EFFECT_Z));
					Transform parent = tutorialPointer.transform.parent;
					tutorialPointer.SetPoint(i, parent != null ? parent.InverseTransformPoint(world) : world);
				}
				tutorialPointer.Restart();
			}
			else
			{
				tutorialPointer.Disable();
			}
		}
		if (tutorialText != null)
		{
			tutorialText.SetActive(!string.IsNullOrEmpty(step.text));
			TextMesh text = tutorialText.GetComponentInChildren<TextMesh>(true);
			if (text != null && !string.IsNullOrEmpty(step.text))
			{
				text.text = Locale.GetString(step.text);
			}
		}
		GameObject masked = TutorialMaskedObject(step.mask);
		if (tutorialMask != null)
		{
			if (masked != null)
			{
				tutorialMask.Activate(masked);
			}
			else
			{
				tutorialMask.InActivate();
			}
		}
		if (cinderellaCharacter != null)
		{
			cinderellaCharacter.SetTutorialMode(true);
		}
		UpdateSelectionHighlight();
	}

	protected IEnumerator ShowTutorialStepLater()
	{
		yield return null;
		ShowTutorialStep();
	}

	/// <summary>
	/// The part of the HUD in the layout shown that a step's mask leaves clear, or null.
	/// </summary>
	protected GameObject TutorialMaskedObject(int mask)
	{
		if (boardVisuals == null || mask < 0)
		{
			return null;
		}
		bool landscape = Screen.width > Screen.height;
		switch (mask)
		{
		case TutorialStepData.MOVES_MASK:
			TextMesh moves = landscape ? boardVisuals.moveDisplayLandscape : boardVisuals.moveDisplayPortrait;
			return moves != null ? moves.gameObject : null;
		case TutorialStepData.OBJECTIVES_MASK:
			return boardVisuals.goalIcon.Length > 0 && boardVisuals.goalIcon[0] != null ? boardVisuals.goalIcon[0].gameObject : null;
		default:
			UIPowerupManager menu = landscape ? boardVisuals.powerupMenuLandscape : boardVisuals.powerupMenuPortrait;
			UIPowerup powerup = menu != null ? menu.GetUiPowerUp(mask - TutorialStepData.POWER1_MASK) : null;
			return powerup != null ? powerup.gameObject : null;
		}
	}

	protected void EndTutorial()
	{
		tutorialActive = false;
		if (tutorialPointer != null)
		{
			tutorialPointer.gameObject.SetActive(false);
		}
		if (tutorialText != null)
		{
			tutorialText.SetActive(false);
		}
		if (tutorialMask != null)
		{
			tutorialMask.InActivate();
		}
		if (cinderellaCharacter != null)
		{
			cinderellaCharacter.SetTutorialMode(false);
		}
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game played in the level scene, on the scene object named "Board". On top of the board
/// services it holds the player's chain selection, the tutorial parts, the power-up in use and
/// the ways out of the level: restart, back to the map, and going on after a failure was undone.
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

	/// <summary>
	/// Starts the current level again from its file, in a freshly loaded game scene.
	/// </summary>
	public void RestartLevel()
	{
		LevelManager.ReloadCurrentLevel();
		MainController.Instance.StartSceneTransition(GAME_SCENE);
	}

	/// <summary>
	/// Back to the map the level was started from: the endless map or the normal one.
	/// </summary>
	public void ReturnToSagaScreen()
	{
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
		TutorialStepData step = levelData.CurrentTutorialData();
		if (step != null && step.forcePowerup && step.forcePowerupType == id && !levelData.NextTutorialStep())
		{
			EndTutorial();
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
		Vector3 world = Camera.main.ScreenToWorldPoint(ev.position);
		GridCoord cell = board.GetCoord(TileRoot.InverseTransformPoint(world));
		if (!board.ValidTilePos(cell))
		{
			return null;
		}
		if (tutorialActive && levelData != null)
		{
			TutorialStepData step = levelData.CurrentTutorialData();
			if (step != null && !step.CanSelectTile(cell))
			{
				return null;
			}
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

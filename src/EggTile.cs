/*
 * Turns an egg on the board into its hatched tile. Hatch locks the board and puts a color bomb
 * (when spawnColor is None) or a normal tile carrying a line effect in the egg's cell, then
 * updates the level's counters. WaitForFade unlocks the board after fadeAwayTime, and the egg
 * itself is destroyed after hatchTime.
 */
using UnityEngine;
using System.Collections;

public class EggTile : NormalTile
{
	public TileColors spawnColor;

	public bool horizontal;
	public bool vertical;

	public float fadeAwayTime;
	public float hatchTime;

	protected override void Awake()
	{
		base.Awake();
	}	
	
	public BaseTile Hatch()
	{
		BaseTile t = null;
		baseBoard.Lock();
		
		LevelData currentLevel = LevelManager.GetCurrentLevel();		
		
		if(spawnColor == TileColors.None)
		{
			t = baseBoard.SpawnTile<ColorBombTile>(GridPos.row, GridPos.col, TileColors.None, true);
			++currentLevel.generatedColorBombPowerup;
			GPGManager.Instance.UpdateLocalAchievement((int)UIAchievementPopup.Achievement.COLOR_BOMB_MAKER, 1);
		}
		else
		{
			t = baseBoard.SpawnTile<NormalTile>(GridPos.row, GridPos.col, spawnColor, true);
			LineDestroyEffect lineEffect = baseBoard.SpawnLineDestroyEffect(GridPos);
			t.attachedEffect = lineEffect;
			// SetDirections takes vertical first. Both flags set counts as a cross powerup below,
			// and either flag alone counts as a line powerup.
			lineEffect.SetDirections(vertical, horizontal);
			lineEffect.Signal();
			
			if (vertical && horizontal)
			{
				++currentLevel.generatedCrossPowerup;
			}
			else
			{
				++currentLevel.generatedLinePowerup;
			}
		}

		// Unity stops a coroutine when its object is destroyed, so the unlock only runs if
		// fadeAwayTime passes before hatchTime removes the egg.
		StartCoroutine(WaitForFade(fadeAwayTime));
		
		Destroy(gameObject, hatchTime);
		return t;
	}
	
	public IEnumerator WaitForFade(float time)
	{
		yield return new WaitForSeconds(time);
		baseBoard.Unlock();
	}
	
	public void SetDirections(bool v, bool h)
	{
		horizontal = h;
		vertical = v;
	}
}

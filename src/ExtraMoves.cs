/*
 * Adds five moves to the level's moves lose condition, plays a sound and finishes at once.
 */
using UnityEngine;

//Adds extra moves to the level
public class ExtraMoves : UIPowerup
{
	protected override void OnActivate ()
	{
		base.OnActivate ();
		
		Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.power_up_moves_sfx, volume: 1);

		gameLogic.levelData.loseConditionMoves.AddAmount(5);

		ActionStarted ();
		Finished(true);
	}
}

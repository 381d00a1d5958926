/*
 * Adds 16 to the level's time lose condition, plays a sound and finishes at once.
 */
using UnityEngine;

//Adds extra time to the level
public class ExtraTime : UIPowerup
{
	protected override void OnActivate ()
	{
		base.OnActivate ();
		
		Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.power_up_timer_sfx, volume: 1);

		gameLogic.levelData.loseConditionTime.AddAmount(16.0f);

		ActionStarted ();
		Finished(true);
	}
}

/*
 * Slot that, when spread, shows an optional effect at its position and plays a removal sound.
 */
using UnityEngine;

public class SpreadableSlot : NormalSlot
{
	public GameObject spawnEffect;

	public void Spread()
	{
		if(spawnEffect != null)
		{
			// Effect z is fixed at -2 whatever the slot's depth.
			Vector3 spawnPos = new Vector3(transform.position.x, transform.position.y, -2f);
			GameObject pe = (GameObject)Instantiate(spawnEffect, spawnPos, Quaternion.identity);
		}

		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.soot_slot_removed_sfx, false, 1f);
	}

}

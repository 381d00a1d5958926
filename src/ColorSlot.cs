/*
 * A slot that, when broken, plays its effects, fades out, and is replaced in its grid cell by a
 * NormalSlot with no colour.
 */
using UnityEngine;

public class ColorSlot : NormalSlot 
{
	public GameObject breakEffect;

	public ParticleSystem breakPuff;
	
	public void UpdateSprite()
	{
	
	}
	
	public void Break()
	{
		if (breakEffect != null)
		{
			var pos = new Vector3(transform.position.x, transform.position.y, z_special_effect);
			Instantiate(breakEffect, pos, Quaternion.identity);
		}
		
		breakPuff.Emit(12);
		LeanTween.alpha(gameObject, 0, 1);
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.match_slot_removed_sfx);
		baseBoard.SpawnTileSlot<NormalSlot>(GridPos.row, GridPos.col, TileColors.None);
		// The 2 s delay lets the 1 s fade finish.
		Destroy(gameObject, 2);
		baseBoard.OnBoardObjectDestroyed(this);
	}
}

/*
 * A slot that, when broken, shows an effect, plays a sound and puts a plain NormalSlot on the same
 * cell. It then destroys its own object and tells the board.
 */
using UnityEngine;

public class BreakableSlot : NormalSlot {

	public GameObject breakEffect;

	public void Break() {
		if (breakEffect != null) {
			Vector3 effectPos = new Vector3(transform.position.x, transform.position.y, -2);
			Instantiate(breakEffect, effectPos, Quaternion.identity);
		}
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.soot_slot_removed_sfx);
		baseBoard.SpawnTileSlot<NormalSlot>(this.GridPos.row, this.GridPos.col, TileColors.None);
		// Unity destroys the object only at the end of the frame, so the board callback below
		// still gets a live object.
		Destroy(this.gameObject);
		baseBoard.OnBoardObjectDestroyed(this);
	}

}

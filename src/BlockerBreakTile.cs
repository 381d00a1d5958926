/*
 * A tile that takes several hits. Each TriggerDestroy removes one hit point and shows the matching
 * damaged sprite with a small effect. At zero it spawns the pooled color explosion once and is
 * finally destroyed.
 */
using UnityEngine;

public class BlockerBreakTile : NormalTile {

	public Sprite[] sprites;

	public GameObject BreakEffect;
	
	public int hitPoints = 3;

	public override void UpdateSprite() {
		if (hitPoints <= 0)
			return;
		// Sprites are indexed by hits left, so 3 hits shows sprites[2] and 1 hit shows sprites[0].
		GetComponent<SpriteRenderer>().sprite = sprites[hitPoints-1];
	}
	
	public override void TriggerDestroy(bool silent = false) {
		hitPoints--;
		// Clamped so extra hits after destruction cannot drive the count negative.
		if (hitPoints < 0) {
			hitPoints = 0;
		}

		if (hitPoints == 0) {
			// Guards against running the explosion and FinalDestruction twice.
			if (isBeingDestroyed) {
				return;
			}
			isBeingDestroyed = true;
			Vector3 pos = new Vector3(transform.position.x,transform.position.y, -2);
			GameObject effect = ObjectPoolManager.Instance.Spawn(PoolId.NormalTileExplosion, pos, Quaternion.identity, true);
			TileBreakColors tileEffect = effect.GetComponent<TileBreakColors>();
			tileEffect.StartEffect(TileColor);
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.cinder_tile_remove_sfx);
			FinalDestruction();
		} else {
			if (BreakEffect != null) {
				Vector3 pos = new Vector3(transform.position.x,transform.position.y, -2);
				GameObject effectGameObj = Instantiate(BreakEffect, pos, Quaternion.identity) as GameObject;
				// The break effect object is removed after one second.
				Destroy (effectGameObj, 1);
			}
		
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.cinder_tile_layer_sfx);
			UpdateSprite ();
		}
	}

}

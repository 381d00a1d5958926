/*
 * Plays a tile-break burst of chips in the tile's color, beams and a single flash. After
 * effectDuration it returns this object to the pool under NormalTileExplosion.
 */
using UnityEngine;
using System.Collections;

public class TileBreakColors : MonoBehaviour
{
	public ParticleSystem psChipsOrange;
	public ParticleSystem psChipsPurple;
	public ParticleSystem psChipsRed;
	public ParticleSystem psChipsBlue;
	public ParticleSystem psChipsGreen;
    public ParticleSystem psChipsCinder;
	public ParticleSystem psFlash;
	public ParticleSystem psBeams;

	public int chipsAmount = 20;
	public int beamsAmount = 15;
	public float effectDuration = 0.6f;

	private ParticleSystem getParticleSystem(TileColors color)
	{
		switch(color)
		{
		case TileColors.Blue:
			return psChipsBlue;
		case TileColors.Green:
			return psChipsGreen;
		case TileColors.Purple:
			return psChipsPurple;
		case TileColors.Red:
			return psChipsRed;
		case TileColors.Orange:
			return psChipsOrange;
        default:
            // Any other color uses the cinder chips.
            return psChipsCinder;
		}
	}

    public void StartEffect(TileColors color)
    {
		ParticleSystem chipsParticle = getParticleSystem(color);

		chipsParticle.Emit(chipsAmount);
        psBeams.Emit(beamsAmount);
        psFlash.Emit(1);

        // The coroutine runs on this object, so deactivating it before the wait ends stops the
        // pending return to the pool.
        StartCoroutine(DelayedDeactivate(effectDuration));
    }

    private IEnumerator DelayedDeactivate(float time)
    {
        yield return new WaitForSeconds(time);
        ObjectPoolManager.Instance.Destroy(PoolId.NormalTileExplosion, gameObject);
    }
}

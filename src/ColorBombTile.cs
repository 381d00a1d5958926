using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The butterfly colour bomb. Destroying it detonates it: a projectile flies to every tile of
/// targetColor in the active window and breaks it on arrival, and with spawnLineDestroyers each
/// hit tile also fires a line effect (one random axis for lineDestroySize 1, both axes for 2).
/// With no target colour set, the colour most common on the board is taken. The board stays
/// locked until the last projectile has landed.
/// </summary>
public class ColorBombTile : NormalTile
{
	public float projectileTravelTime = 1.0f;

	[System.NonSerialized]
	public TileColors targetColor = TileColors.None;
	[System.NonSerialized]
	public bool spawnLineDestroyers = false;
	[System.NonSerialized]
	public int lineDestroySize = 1;

	public override void TriggerDestroy(bool silent = false)
	{
		if (!canBeDestroyed || isBeingDestroyed) return;
		isBeingDestroyed = true;
		StartCoroutine(Detonate(silent));
	}

	protected IEnumerator Detonate(bool silent)
	{
		baseBoard.Lock();

		if (targetColor == TileColors.None)
		{
			targetColor = MostCommonColor();
		}

		List<BaseTile> targets = new List<BaseTile>();
		board.RunOnAllTiles(t => {
			if (t != this && t.canBeDestroyed && !t.isBeingDestroyed && !(t is ColorBombTile) &&
			    targetColor != TileColors.None && t.TileColor == targetColor)
			{
				targets.Add(t);
			}
		}, true);

		foreach (BaseTile t in targets)
		{
			t.Selected = true;
			SendProjectile(t.transform.position);
		}

		yield return new WaitForSeconds(projectileTravelTime);

		foreach (BaseTile t in targets)
		{
			// A target may have been destroyed by something else during the flight.
			if (t == null || t.isBeingDestroyed)
			{
				continue;
			}
			if (spawnLineDestroyers)
			{
				LineDestroyEffect lde = baseBoard.SpawnLineDestroyEffect(t.GridPos);
				if (lineDestroySize > 1)
				{
					lde.SetDirections(true, true);
				}
				else
				{
					lde.SetRandomDir();
				}
				baseBoard.AddEffectToTrigger(lde, targetColor);
			}
			baseBoard.BreakTile(t, false, true, true, true, false, true);
			baseBoard.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);
		}

		// The bomb itself now goes the normal way (slot under it, burst, score); the flag is
		// cleared so the base method does not take this for a second trigger.
		isBeingDestroyed = false;
		base.TriggerDestroy(silent);
		baseBoard.Unlock();
	}

	/// <summary>
	/// A pooled butterfly trail flies from the bomb to the target when the trail pool exists.
	/// </summary>
	protected void SendProjectile(Vector3 target)
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetPool(PoolId.ButterflyTrail);
		if (pool == null)
		{
			return;
		}
		GameObject go = pool.Spawn(transform.position + Vector3.back, Quaternion.identity, true);
		go.GetComponent<ButterflyTrail>().StartMoving(target + Vector3.back, true, true, projectileTravelTime);
	}

	protected TileColors MostCommonColor()
	{
		int[] counts = new int[System.Enum.GetValues(typeof(TileColors)).Length];
		board.RunOnAllTiles(t => {
			if (t.canBeMatched && t.canBeDestroyed && t.TileColor != TileColors.None && t.TileColor != TileColors.Butterfly)
			{
				counts[(int)t.TileColor]++;
			}
		}, true);
		TileColors best = TileColors.None;
		for (int i = 1; i < counts.Length; i++)
		{
			if (counts[i] > 0 && (best == TileColors.None || counts[i] > counts[(int)best]))
			{
				best = (TileColors)i;
			}
		}
		return best;
	}
}

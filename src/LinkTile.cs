/*
 * A NormalTile whose destroy step only forwards to the base behaviour.
 */
using UnityEngine;

public class LinkTile : NormalTile
{
	public override void TriggerDestroy(bool silent = false)
	{
		base.TriggerDestroy(silent);
	}
}

/*
 * A normal tile type whose UpdateSprite does nothing, so changing its selection leaves its sprite
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButterflyTile : NormalTile {

	protected TileColors selectionColor = TileColors.None;
	#pragma warning disable
	protected List<BaseTile> transformedTiles = new List<BaseTile>(8);
	protected List<TileColors> transformedColors = new List<TileColors>(8);
	#pragma warning restore

	public override void UpdateSprite(){

	}

}

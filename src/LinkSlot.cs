/*
 * Breaking a link slot plays an optional effect at z -2 and puts a plain NormalSlot in its cell.
 * It then destroys itself and notifies the board.
 */
using UnityEngine;

public class LinkSlot: NormalSlot
{
	public GameObject breakEffect;
	
	public void Break()
	{
		if (breakEffect != null)
		{
			var breakPosition = new Vector3(transform.position.x, transform.position.y, -2);
			Instantiate(breakEffect, breakPosition, Quaternion.identity);
		}

		baseBoard.SpawnTileSlot<NormalSlot>(GridPos.row, GridPos.col, TileColors.None);
		
		Destroy(gameObject);
		baseBoard.OnBoardObjectDestroyed(this);
	}

}

/*
 * Pairs a powerup type with an amount; the Count member equals the twelve types above.
 */
using UnityEngine;

public class Powerup
{
	public enum Types
	{
		AddMoves,
		AddTime,
		Gus,
		Jacqueline,
		Matilda,
		Teddy,
		WishMagicTile,
		ButterflyTile,
		Sword,
		CoatOfArms,
		Arrows,
		Pumpkin,
		Count
	}

	public Types Type;

	public int Count;
}

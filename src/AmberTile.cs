/*
 * Amber tile variant whose pulse starts the coroutine named Pulse by name.
 */
using UnityEngine;

public class AmberTile : NormalTile
{

	public override void StartPulsing()
	{
		StartCoroutine("Pulse");
	}
}

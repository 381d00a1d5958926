/*
 * Abstract board effect with a color and Trigger/Prepare steps for subclasses.
 */
using UnityEngine;


public abstract class TileEffect : BoardObject
{
	public TileColors tileColor;
	
	public abstract void Trigger();
	public abstract void Prepare();

}

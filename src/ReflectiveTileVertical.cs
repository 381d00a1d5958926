/// <summary>
/// Unrotated reflector whose line effect gets directions true, false.
/// </summary>
public class ReflectiveTileVertical : ReflectiveTile
{
	protected override void TriggerLineDestroyEffect(LineDestroyEffect lde)
	{
		lde.SetDirections(true, false);
	}
}

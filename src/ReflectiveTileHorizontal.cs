/// <summary>
/// Reflector turned 90 degrees in Start whose effect gets directions false, true.
/// </summary>
public class ReflectiveTileHorizontal : ReflectiveTile
{
	protected override void Start()
	{
		base.Start();
		transform.Rotate(UnityEngine.Vector3.forward, 90f);
	}

	protected override void TriggerLineDestroyEffect(LineDestroyEffect lde)
	{
		lde.SetDirections(false, true);
	}
}

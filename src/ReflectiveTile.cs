/*
 * Reflector tile that, when hit, fires a line destroy effect from its own cell, at most once until
 * UpdateReflector rearms it. Subclasses set the effect's directions, after which the effect is
 * signalled, queued on the board with the given colour and the glow turned off.
 */
using UnityEngine;

public abstract class ReflectiveTile : NormalTile
{
	public bool reflected = false;
	public GameObject incandescense;

	private BoardVisuals boardVisuals;

	protected override void Start()
	{
		base.Start();
		// Throws if no object named Board with a ConnectGame exists; Reflect needs this cached
		// value.
		boardVisuals = GameObject.Find("Board").GetComponent<ConnectGame>().boardVisuals;
		incandescense.SetActive(true);
	}

	public void Reflect(TileColors tileColor)
	{
		// Ignored while already reflected or while the board is in free fall.
		if(!(reflected || boardVisuals.FreeFall))
		{
			reflected = true;
			LineDestroyEffect lde = baseBoard.SpawnLineDestroyEffect(GridPos);
			TriggerLineDestroyEffect(lde);
			lde.Signal();
			baseBoard.AddEffectToTrigger(lde, tileColor);
			incandescense.SetActive(false);
		}
	}

	public override void UpdateSprite()
	{
		// Workaround for crash after back to menu, not sure what's the best solution for this
		if (gameObject == null) {
			return;
		}
		if(selectedButterfly != null)
		{
			selectedButterfly.GetComponent<SpriteRenderer>().enabled = isSelected;
			selectedButterfly.GetComponent<Animator>().enabled = isSelected;
			selectedButterfly.GetComponent<Animator>().SetTrigger("flap");
		}
	}

	public void UpdateReflector()
	{
		reflected = false;
		// Rearms the reflector and restores its glow.
		incandescense.SetActive(true);
	}

	protected abstract void TriggerLineDestroyEffect(LineDestroyEffect lde);
}

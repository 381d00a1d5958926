/*
 * Declares the restore popup's buttons, icon groups and texts; Start and ScaleToScreen are
 * overridden with empty bodies, so the base start-up and scaling do not run.
 */
using UnityEngine;

public class ProgressRestorePopUp : UIInteractiveWindow
{
	public UITextButton restoreButton;

	public UITextButton cancelButton;

	public GameObject iconGroup1;

	public GameObject iconGroup2;

	public TextMesh title;

	public TextMesh subTitle;

	public TextMesh message1;

	public TextMesh message2;

	protected override void Start()
	{
	}

	public void Restore()
	{
	}

	public void NoRestore()
	{
	}

	public void GiveGifts()
	{
	}

	public override void ScaleToScreen()
	{
	}
}

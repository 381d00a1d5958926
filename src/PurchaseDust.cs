using System;
using UnityEngine;

/// <summary>
/// Not-enough-dust dialog: SetPrice fills the texts with the required amount, and a dim mask fades
/// in when the window wakes and stays centred while it is open.
/// </summary>
public class PurchaseDust : UIInteractiveWindow
{
	public TextMesh titleText;

	public TextMesh sureText;

	public TextMesh buttonText;

	protected override void Awake()
	{
		base.Awake();
		this.dimMask.SetActive(true);
		// Starts the mask fully transparent, then tweens its alpha to 0.4 over 0.2 seconds.
		this.dimMask.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		LeanTween.alpha(this.dimMask.gameObject, 0.4f, 0.2f);
	}

	public void SetPrice(int price)
	{
		this.titleText.text = Locale.GetWrappedString("NOT_ENOUGH_DUST", 24, false);
		this.sureText.text = Locale.GetWrappedString("NOT_ENOUGH_DUST_CONTENT", 36, false);
		// Puts the price where the localized text contains %1.
		this.sureText.text = this.sureText.text.Replace("%1", price.ToString());
		this.buttonText.text = Locale.GetString("REFILL_STORE");
	}

	protected override void Update()
	{
		// Keeps the mask at x = 0, y = 0 but preserves its depth.
		this.dimMask.transform.position = new Vector3(0f, 0f, this.dimMask.transform.position.z);
		base.Update();
	}
}

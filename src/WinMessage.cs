using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize banner of the daily wheel. FadeIn shows it with the won slice's prize picture and
/// pops it out of that slice: it starts small at the slice and grows back to its own scale while
/// it moves to its place. The window fills in the count text and hides the banner again.
/// </summary>
public class WinMessage : MonoBehaviour
{
	/// <summary>
	/// Seconds for the pop from the slice to the banner's place.
	/// </summary>
	public float duration = 0.5f;

	/// <summary>
	/// Child whose Image (or SpriteRenderer) shows the prize picture.
	/// </summary>
	public string iconPath = "Canvas/FairyDustIcon";

	private bool hasRestPosition = false;
	private Vector3 restPosition;

	/// <summary>
	/// pie is the winning slice (a FillPie). The banner's current scale is the one it grows to.
	/// </summary>
	public void FadeIn(Transform pie)
	{
		// The place is taken on the first call, before the banner was ever moved.
		if (!hasRestPosition)
		{
			restPosition = transform.position;
			hasRestPosition = true;
		}

		ShowPrizeIcon(pie);

		Vector3 scale = transform.localScale;
		Vector3 from = pie.position;
		from.z = restPosition.z;

		transform.position = from;
		transform.localScale = scale * 0.3f;

		myTween.Instance.ActivateFade(gameObject, true, 0f, false);
		LeanTween.move(gameObject, restPosition, duration).setEase(LeanTweenType.easeOutBack);
		LeanTween.scale(gameObject, scale, duration).setEase(LeanTweenType.easeOutBack);
	}

	/// <summary>
	/// Copies the slice's icon picture, so the banner shows what was won (dust, a heart, moves, a
	/// power-up). Without a picture on either side the banner keeps its own.
	/// </summary>
	void ShowPrizeIcon(Transform pie)
	{
		FillPie fp = pie.GetComponent<FillPie>();
		Transform slot = transform.Find(iconPath);
		if (fp == null || fp.icon == null || slot == null)
			return;

		Sprite sprite = null;
		Image pieImage = fp.icon.GetComponent<Image>();
		SpriteRenderer pieRenderer = fp.icon.GetComponent<SpriteRenderer>();
		if (pieImage != null)
			sprite = pieImage.sprite;
		else if (pieRenderer != null)
			sprite = pieRenderer.sprite;
		if (sprite == null)
			return;

		Image slotImage = slot.GetComponent<Image>();
		SpriteRenderer slotRenderer = slot.GetComponent<SpriteRenderer>();
		if (slotImage != null)
			slotImage.sprite = sprite;
		else if (slotRenderer != null)
			slotRenderer.sprite = sprite;
	}
}

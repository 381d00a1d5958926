/*
 * Pulses a color between its starting value and that value scaled by minValue, using a Renderer's
 * material or else a UI Image. Each frame it eases toward the current target and flips the target
 * whenever the color comes within tolerance of either end.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShoeGlow : MonoBehaviour
{
	public float minValue;

	public float speed = 7f;

	private Color targetColor;

	private Color initialColor;

	public ShoeGlow()
	{
	}

	private void Start()
	{
		this.targetColor = this.initialColor = this.getCurrentColor();
	}

	private Color getCurrentColor()
	{
		if (base.GetComponent<Renderer>() != null)
		{
			return base.GetComponent<Renderer>().material.color;
		}
		return base.GetComponent<Image>().color;
	}

	private void setCurrentColor(Color c)
	{
		if (base.GetComponent<Renderer>() != null)
		{
			base.GetComponent<Renderer>().material.color = c;
		}
		else
		{
			base.GetComponent<Image>().color = c;
		}
	}

	private bool ColorsEqual(Color c1, Color c2)
	{
		float tolerance = 0.025f;
		// Alpha is ignored; each RGB channel must be within 0.025.
		return Mathf.Abs(c1.r - c2.r) < tolerance && Mathf.Abs(c1.g - c2.g) < tolerance && Mathf.Abs(c1.b - c2.b) < tolerance;
	}

	private void Update()
	{
		Color dimColor = new Color(this.initialColor.r * this.minValue, this.initialColor.g * this.minValue, this.initialColor.b * this.minValue, this.initialColor.a * this.minValue);
		Color brightColor = this.initialColor;
		Color currentColor = this.getCurrentColor();
		if (this.ColorsEqual(currentColor, brightColor))
		{
			this.targetColor = dimColor;
		}
		if (this.ColorsEqual(currentColor, dimColor))
		{
			this.targetColor = brightColor;
		}
		// At 60 fps, deltaTime 0.0167 raised to 1.3 is about 0.0049; times speed 7 that closes
		// roughly 3.4 percent of the remaining gap each frame.
		float deltaTime = Mathf.Pow(Time.deltaTime, 1.3f);
		Color newColor = Color.Lerp(currentColor, this.targetColor, (deltaTime * this.speed));
		this.setCurrentColor(newColor);
	}
}

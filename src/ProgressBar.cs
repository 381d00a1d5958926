using UnityEngine;

/// <summary>
/// Horizontal fill bar on the HUD rail (the rail's SpriteRenderer is on this object). The fill
/// sprite is stretched in x from its left end to show a fraction 0..1. SetPercent moves the fill
/// toward the new fraction at fillSpeed per second; setting jump first makes the next SetPercent
/// show the fraction at once.
/// </summary>
public class ProgressBar : MonoBehaviour
{
	/// <summary>
	/// The stretched part. When not set, the first child's SpriteRenderer is used.
	/// </summary>
	public SpriteRenderer fill;

	/// <summary>
	/// Fraction of the whole bar the fill moves per second while animating.
	/// </summary>
	public float fillSpeed = 0.75f;

	/// <summary>
	/// One shot: the next SetPercent snaps instead of animating, and clears this flag.
	/// </summary>
	public bool jump = false;

	private float current = 0f;
	private float target = 0f;

	private bool initialized = false;
	private Vector3 fullScale;
	private Vector3 fullPosition;
	// Distance from the fill's pivot to its left end at full scale, in the parent's units.
	private float pivotToLeft;

	void Awake()
	{
		Init();
		Apply(current);
	}

	void Update()
	{
		if (current != target)
		{
			current = Mathf.MoveTowards(current, target, fillSpeed * Time.deltaTime);
			Apply(current);
		}
	}

	/// <summary>
	/// p is clamped to 0..1.
	/// </summary>
	public void SetPercent(float p)
	{
		Init();
		target = Mathf.Clamp01(p);

		if (jump)
		{
			jump = false;
			current = target;
			Apply(current);
		}
	}

	/// <summary>
	/// Takes the fill's layout as authored to be the full bar. It runs on first use, so a
	/// SetPercent that comes before Awake still works.
	/// </summary>
	void Init()
	{
		if (initialized)
			return;
		initialized = true;

		if (fill == null && transform.childCount > 0)
			fill = transform.GetChild(0).GetComponent<SpriteRenderer>();
		if (fill == null)
			return;

		Transform t = fill.transform;
		fullScale = t.localScale;
		fullPosition = t.localPosition;

		pivotToLeft = 0f;
		Sprite s = fill.sprite;
		if (s != null && s.pixelsPerUnit > 0f)
		{
			// The sprite's pivot may sit anywhere; the stretch is made around its left end.
			pivotToLeft = s.pivot.x / s.pixelsPerUnit * fullScale.x;
		}
	}

	void Apply(float p)
	{
		if (fill == null)
			return;

		Transform t = fill.transform;
		t.localScale = new Vector3(fullScale.x * p, fullScale.y, fullScale.z);
		// Moves the pivot so the left end stays where it is at full scale.
		t.localPosition = new Vector3(fullPosition.x - pivotToLeft * (1f - p), fullPosition.y, fullPosition.z);
	}
}

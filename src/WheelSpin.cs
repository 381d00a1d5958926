using UnityEngine;

/// <summary>
/// The prize wheel of the daily spin window; its children are the FillPie slices. The player
/// grabs the wheel and turns it with the finger (UIInputManager down, drag and up events); a
/// release fast enough is a swipe that starts a spin. A spin picks its slice by the slices'
/// chance weights and slows down at an even rate so that the slice stops under the pointer;
/// the window watches getSpinningSpeed to see the spin end and asks getWinningIndex for the
/// prize. A slow release only lets the wheel coast to a stop. Speeds are in degrees per second,
/// positive counter-clockwise.
/// </summary>
public class WheelSpin : MonoBehaviour
{
	/// <summary>
	/// Set by the window on the wheel offered for free moves after a failed level. That wheel
	/// gives one spin only: it stops taking swipes as soon as its spin starts.
	/// </summary>
	public bool isFreeMovesSpin = false;

	/// <summary>
	/// Called when a swipe starts a spin.
	/// </summary>
	public System.Action OnSpin;

	/// <summary>
	/// While false the wheel can't be grabbed; a grab in progress is let go without a spin. The
	/// same holds while another window covers the wheel's window.
	/// </summary>
	public bool canSpin = false;

	/// <summary>
	/// Presses farther than this from the centre (in the wheel's own units) don't grab it; 0 means
	/// anywhere on the screen.
	/// </summary>
	public float grabRadius = 0f;

	/// <summary>
	/// Direction of the prize pointer in the wheel's parent, in degrees counter-clockwise from
	/// the right; 90 is straight up.
	/// </summary>
	public float pointerAngle = 90f;

	/// <summary>
	/// Direction of the first slice when the slices are placed by order only (none of them is
	/// moved or turned on the wheel); the others follow clockwise at equal steps.
	/// </summary>
	public float firstSliceAngle = 90f;

	/// <summary>
	/// A release slower than this lets the wheel coast without starting a spin.
	/// </summary>
	public float minSwipeSpeed = 150f;

	/// <summary>
	/// Start speed range of a spin; the release speed is clamped into it. The window counts a
	/// spin only when it went above 450.
	/// </summary>
	public float minSpinSpeed = 720f;
	public float maxSpinSpeed = 1440f;

	/// <summary>
	/// How fast a spin or a coast slows down. A spin slows a little less, so that it travels on
	/// to its slice.
	/// </summary>
	public float deceleration = 360f;

	private float angle;
	private Vector3 baseEuler;

	private bool grabbing = false;
	private float lastPointerAngle;
	private float turningSpeed = 0f;

	// The free turn runs on a fixed formula, so it ends exactly where it was aimed:
	// angle = spinStartAngle + dir * (speed0 * t - decel * t * t / 2) until t = speed0 / decel.
	private bool spinning = false;
	private float spinStartAngle;
	private float spinDir;
	private float spinSpeed0;
	private float spinDecel;
	private float spinTime;

	void Awake()
	{
		baseEuler = transform.localEulerAngles;
		angle = baseEuler.z;
	}

	void Update()
	{
		UpdateInput();
		UpdateSpin();
	}

	/// <summary>
	/// The current free-turn speed; 0 once the wheel has stopped.
	/// </summary>
	public float getSpinningSpeed()
	{
		if (!spinning)
			return 0f;
		return spinDir * (spinSpeed0 - spinDecel * spinTime);
	}

	/// <summary>
	/// Lets the wheel turn freely at speed and slow down from it; 0 stops it where it is.
	/// </summary>
	public void setSpinningSpeed(float speed)
	{
		if (speed == 0f)
		{
			spinning = false;
			return;
		}
		BeginTurn(speed, deceleration);
	}

	/// <summary>
	/// How fast the finger is turning the wheel; 0 when it is not held.
	/// </summary>
	public float getTurningSpeed()
	{
		return grabbing ? turningSpeed : 0f;
	}

	/// <summary>
	/// 1-based child index of the slice under the pointer; 0 when the wheel has no slices.
	/// </summary>
	public int getWinningIndex()
	{
		int best = -1;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			float distance = Mathf.Abs(Mathf.DeltaAngle(SliceAngle(i) + angle, pointerAngle));
			if (distance < bestDistance)
			{
				bestDistance = distance;
				best = i;
			}
		}
		return best + 1;
	}

	void UpdateInput()
	{
		UIInputManager input = UIInputManager.Instance;

		// Under another window (a message over the wheel) the wheel takes no input.
		UIWindowBase window = GetComponentInParent<UIWindowBase>();
		bool onTop = window == null || window.onTop;

		if (!grabbing)
		{
			if (!canSpin || spinning || !onTop)
				return;

			UIInputEvent down = input.GetDownEvent();
			if (down != null && IsOnWheel(down.position))
			{
				input.ConsumeEvent(down);
				grabbing = true;
				turningSpeed = 0f;
				lastPointerAngle = PointerAngle(down.position);
			}
			return;
		}

		float turned = 0f;
		UIInputEvent drag = input.GetDragEvent();
		if (drag != null)
		{
			input.ConsumeEvent(drag);
			float a = PointerAngle(drag.position);
			turned = Mathf.DeltaAngle(lastPointerAngle, a);
			lastPointerAngle = a;
			SetAngle(angle + turned);
		}

		if (Time.deltaTime > 0f)
		{
			// Smoothed over a few frames, so one uneven drag step doesn't decide the swipe; a
			// finger held still brings it down to 0.
			turningSpeed = Mathf.Lerp(turningSpeed, turned / Time.deltaTime, 0.5f);
		}

		UIInputEvent up = input.GetUpEvent();
		if (up != null || !canSpin || !onTop)
		{
			if (up != null)
				input.ConsumeEvent(up);
			grabbing = false;
			float releaseSpeed = turningSpeed;
			turningSpeed = 0f;

			if (!canSpin || !onTop)
				return;

			if (Mathf.Abs(releaseSpeed) >= minSwipeSpeed)
				StartSpin(releaseSpeed);
			else if (releaseSpeed != 0f)
				BeginTurn(releaseSpeed, deceleration);
		}
	}

	/// <summary>
	/// Aims the spin: draws the winning slice by chance, picks a point well inside it and sets
	/// the slowdown so that the wheel stops with that point under the pointer after turning at
	/// least as far as a plain coast from the start speed would.
	/// </summary>
	void StartSpin(float releaseSpeed)
	{
		float speed0 = Mathf.Clamp(Mathf.Abs(releaseSpeed), minSpinSpeed, maxSpinSpeed);
		float dir = Mathf.Sign(releaseSpeed);

		int target = DrawSlice();
		float targetAngle = angle;
		if (target >= 0)
		{
			float center = SliceAngle(target);
			float jitter = Random.Range(-0.3f, 0.3f) * SliceGap(target);
			float stopAngle = pointerAngle - center - jitter;

			float coast = speed0 * speed0 / (2f * deceleration);
			float rest = Mathf.Repeat(dir * (stopAngle - angle), 360f);
			float distance = rest;
			if (distance < coast)
				distance += 360f * Mathf.Ceil((coast - distance) / 360f);

			BeginTurn(dir * speed0, speed0 * speed0 / (2f * distance));
		}
		else
		{
			BeginTurn(dir * speed0, deceleration);
		}

		if (isFreeMovesSpin)
			canSpin = false;

		if (OnSpin != null)
			OnSpin();
	}

	void BeginTurn(float speed, float decel)
	{
		spinning = true;
		spinStartAngle = angle;
		spinDir = Mathf.Sign(speed);
		spinSpeed0 = Mathf.Abs(speed);
		spinDecel = Mathf.Max(decel, 0.0001f);
		spinTime = 0f;
	}

	void UpdateSpin()
	{
		if (!spinning)
			return;

		float duration = spinSpeed0 / spinDecel;
		spinTime = Mathf.Min(spinTime + Time.deltaTime, duration);
		float travelled = spinSpeed0 * spinTime - spinDecel * spinTime * spinTime * 0.5f;
		SetAngle(spinStartAngle + spinDir * travelled);

		if (spinTime >= duration)
			spinning = false;
	}

	void SetAngle(float a)
	{
		angle = Mathf.Repeat(a, 360f);
		transform.localRotation = Quaternion.Euler(baseEuler.x, baseEuler.y, angle);
	}

	/// <summary>
	/// Index of a slice drawn by the FillPie chance weights, every slice alike when none has a
	/// weight; -1 without slices.
	/// </summary>
	int DrawSlice()
	{
		int count = transform.childCount;
		if (count == 0)
			return -1;

		float total = 0f;
		float[] weights = new float[count];
		for (int i = 0; i < count; i++)
		{
			FillPie pie = transform.GetChild(i).GetComponent<FillPie>();
			weights[i] = pie != null ? Mathf.Max(pie.chance, 0f) : 0f;
			total += weights[i];
		}

		if (total <= 0f)
			return Random.Range(0, count);

		float r = Random.Range(0f, total);
		for (int i = 0; i < count; i++)
		{
			r -= weights[i];
			if (r < 0f)
				return i;
		}
		// r == total lands here; the last weighted slice takes it.
		for (int i = count - 1; i >= 0; i--)
		{
			if (weights[i] > 0f)
				return i;
		}
		return count - 1;
	}

	/// <summary>
	/// Direction of slice i on the unturned wheel. Slices moved out from the centre point at
	/// their position; slices turned in place point at firstSliceAngle turned with them; slices
	/// left as they are go clockwise from firstSliceAngle in equal steps.
	/// </summary>
	float SliceAngle(int i)
	{
		int count = transform.childCount;
		bool byPosition = false;
		bool byRotation = false;
		for (int j = 0; j < count; j++)
		{
			Transform c = transform.GetChild(j);
			if (((Vector2)c.localPosition).sqrMagnitude > 0.0001f)
				byPosition = true;
			if (Mathf.Abs(Mathf.DeltaAngle(0f, c.localEulerAngles.z)) > 0.01f)
				byRotation = true;
		}

		Transform child = transform.GetChild(i);
		if (byPosition)
			return Mathf.Atan2(child.localPosition.y, child.localPosition.x) * Mathf.Rad2Deg;
		if (byRotation)
			return firstSliceAngle + child.localEulerAngles.z;
		return firstSliceAngle - i * 360f / count;
	}

	/// <summary>
	/// Angle from slice i to its nearest neighbour.
	/// </summary>
	float SliceGap(int i)
	{
		float gap = 360f;
		float a = SliceAngle(i);
		for (int j = 0; j < transform.childCount; j++)
		{
			if (j == i)
				continue;
			gap = Mathf.Min(gap, Mathf.Abs(Mathf.DeltaAngle(a, SliceAngle(j))));
		}
		return gap;
	}

	bool IsOnWheel(Vector3 screenPosition)
	{
		if (grabRadius <= 0f)
			return true;
		Vector2 p = ParentPoint(screenPosition);
		Vector2 c = transform.localPosition;
		return (p - c).magnitude <= grabRadius * transform.localScale.x;
	}

	/// <summary>
	/// Direction from the wheel's centre to the finger, in the parent's frame like the angle.
	/// </summary>
	float PointerAngle(Vector3 screenPosition)
	{
		Vector2 d = ParentPoint(screenPosition) - (Vector2)transform.localPosition;
		return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
	}

	Vector2 ParentPoint(Vector3 screenPosition)
	{
		Vector3 world = Camera.main.ScreenToWorldPoint(screenPosition);
		return transform.parent != null ? (Vector2)transform.parent.InverseTransformPoint(world) : (Vector2)world;
	}
}

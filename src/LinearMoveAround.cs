/*
 * Moves the object at a constant speed along the children of path, wrapping from the last child
 * back to the first. The sign of speed sets the direction, and numLaps > 0 stops it after that
 * many passes through child 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinearMoveAround : MonoBehaviour {

	public float speed = 1.0f;
	public Transform path;
	public int numLaps = -1;

	float distanceFromCurrentPoint;
	int currentPoint;
	int laps;

	// Use this for initialization
	void Start () {
		distanceFromCurrentPoint = 0.0f;
		currentPoint = 0;
	}

	Vector3 getPointAtIndex(int i)
	{
		return path.GetChild(i).transform.position;
	}

	Vector3 getCurrentPoint()
	{
		return getPointAtIndex(currentPoint);
	}

	int getDirection()
	{
		return (int)Mathf.Sign(speed);
	}

	Vector3 getNextPoint()
	{
		return getPointAtIndex(getNextPointIndex());
	}

	int getNextPointIndex()
	{
		int next = currentPoint + getDirection();
		// Index wraps both ways, so with three children going backwards from 0 gives 2.
		if (next >= path.childCount)
			next = 0;
		if (next < 0)
			next = path.childCount - 1;
		return next;
	}

	float getDistanceToNextPoint()
	{
		return (getNextPoint()-getCurrentPoint()).magnitude;
	}

	void moveToNextPoint()
	{
		currentPoint = getNextPointIndex();
		// A lap counts each time index 0 is reached, in either direction.
		if (currentPoint == 0)
			laps++;
	}
	
	// Update is called once per frame
	void Update () {
		if (numLaps > 0 && laps >= numLaps)
			return;
		Vector3 dir = getNextPoint() - getCurrentPoint();
		float distance = dir.magnitude;
		if (distance > 0.0f)
			dir /= distance;
		// Position is set from the distance before this frame's advance is added.
		this.transform.position = getCurrentPoint() + dir*distanceFromCurrentPoint;
		distanceFromCurrentPoint += Mathf.Abs(speed) * Time.deltaTime;
		int zeroSteps = 0;
		// Leftover distance carries across segments: with 2.5 accumulated on a 2-long segment, it
		// moves on with 0.5 left.
		while (distanceFromCurrentPoint >= distance)
		{
			moveToNextPoint();
			distanceFromCurrentPoint -= distance;
			distance = getDistanceToNextPoint();
			if (distance > 0.0f)
				zeroSteps = 0;
			else if (++zeroSteps >= path.childCount)
				break;
		}
	}

	void OnEnable()
	{
		distanceFromCurrentPoint = 0.0f;
		currentPoint = 0;
		laps = 0;
	}
}

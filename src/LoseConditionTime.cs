/*
 * Tracks a countdown that Tick lowers by elapsed time and AddAmount extends; IsComplete reports
 * loss at zero.
 */
using UnityEngine;

public class LoseConditionTime : LoseCondition
{
	protected float time;

	public LoseConditionTime () {}

    public void Init(float t)
    {
        isActive = true;
        time = t;
    }	

    public void AddAmount(float t)
    {
        time += t;
    }

    public void Tick(float t)
    {
        time -= t;

        // Clamped so the time shown never goes negative.
        if(time < 0f)
        {
            time = 0f;
        }
    }

    public override int GetAmountRemaining()
    {
        // The cast truncates, so 2.9 reports as 2.
        return (int) time;
    }

    public override bool IsComplete()
    {
        return isActive && time <= 0f;
    }	
}

/*
 * Sums score toward a target, with the same priority 1 as the other score goals.
 */
using UnityEngine;

public class WinConditionSpreadableSlot : WinCondition
{
    public int targetScore;
    public int currentScore;

    public WinConditionSpreadableSlot(int target)
    {
        targetScore = target;
        currentScore = 0;
        displayPriority = 1;
    }
    
    public override bool IsComplete()
    {
        // Evaluated on each call from the current sum; a target of zero is met before any score.
        return currentScore >= targetScore;
    }

    public override int AmountRequired()
    {
        return targetScore;
    }

    public override int AmountCompleted()
    {
        return currentScore;
    }
    
    public void AddScore(int amount)
    {
        // Negative amounts lower the sum; nothing caps it at the target.
        currentScore += amount;
    }
}

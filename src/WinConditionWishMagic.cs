/*
 * Sums an amount toward a target and shows at display priority 1.
 */
using UnityEngine;

public class WinConditionWishMagic : WinCondition
{
    public int targetScore;
    public int currentScore;

    public WinConditionWishMagic(int target)
    {
        targetScore = target;
        currentScore = 0;
        displayPriority = 1;
    }
    
    public override bool IsComplete()
    {
        // Recomputed each call, so progress beyond the target still counts as complete.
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
        // Any int is added as is, negative values included.
        currentScore += amount;
    }
}

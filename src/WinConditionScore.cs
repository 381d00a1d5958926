/*
 * Adds up score toward a fixed target, with display priority 1.
 */
using UnityEngine;

public class WinConditionScore : WinCondition
{
    public int targetScore;
    public int currentScore;

    public WinConditionScore(int target)
    {
        targetScore = target;
        currentScore = 0;
        displayPriority = 1;
    }
    
    public override bool IsComplete()
    {
        // Checked on each call, so a later negative AddScore can make it false again.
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
        // Any int is added unchanged, with no cap at the target.
        currentScore += amount;
    }
}

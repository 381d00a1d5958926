/*
 * Counts finished lassos toward a fixed requirement and shows at display priority 2.
 */
using UnityEngine;

public class WinConditionLasso : WinCondition
{
    public int amountRequired;
    public int currentAmount;

    public WinConditionLasso(int amount)
    {
        amountRequired = amount;
        currentAmount = 0;
        displayPriority = 2;
    }

	public void OnLassoCompleted()
    {
        // Called once per lasso; nothing stops the count passing the requirement.
        currentAmount++;
    }

    public override bool IsComplete()
    {
        // With >=, a requirement of zero or less counts as met from the start.
        return currentAmount >= amountRequired;
    }

    public override int AmountRequired()
    {
        return amountRequired;
    }

    public override int AmountCompleted()
    {
        return currentAmount;
    }

}

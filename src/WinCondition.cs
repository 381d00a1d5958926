/*
 * Abstract goal reporting a required amount, progress so far and a display priority.
 */
using UnityEngine;

public abstract class WinCondition
{
    public int displayPriority;

    public abstract bool IsComplete();
    public abstract int AmountRequired();
    public abstract int AmountCompleted();
}

/// <summary>
/// Base for lose rules: an active flag plus abstract remaining-amount and completion checks.
/// </summary>
public abstract class LoseCondition
{
    protected bool isActive;
    public bool Active
    {
        get { return isActive; }
        set { isActive = value; }
    }

    public abstract int GetAmountRemaining();
    public abstract bool IsComplete();
}

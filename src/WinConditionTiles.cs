using UnityEngine;

/// <summary>
/// Counts destroyed tiles of a type and optional color; spawns of matching tiles raise the
/// requirement.
/// </summary>
public class WinConditionTiles : WinCondition
{
    public System.Type tileType;
    public TileColors tileColor;
    public TileColors nextTileColor;
    public int amountRequired;
    public int currentAmount;

    public WinConditionTiles(System.Type type, TileColors color, int amount)
    {
        tileType = type;
        tileColor = color;
        amountRequired = amount;
        currentAmount = 0;
        displayPriority = 2;
    }
    
    public void OnTileDestroyed(BoardObject t)
    {
        // Prince and dress tiles count by exact type alone, ignoring tileColor.
        if (tileType == typeof(PrinceTile) && t.GetType() == typeof(PrinceTile))
        {
            currentAmount++;
        }
        else if (tileType == typeof(DressFragment) && t.GetType() == typeof(DressFragment))
        {
            currentAmount++;
        }
        else if(Counts(t))
        {
            currentAmount++;
        }
    }

    public void OnTileSpawned(BoardObject t)
    {
        // The goal grows for each spawned tile of the kind and colour it counts.
        if (Counts(t))
        {
            amountRequired++;
        }
    }

    /// <summary>
    /// A tile of the goal's type, or a blinking or mystery tile for a NormalTile goal, of the
    /// goal's colour unless that is None.
    /// </summary>
    private bool Counts(BoardObject t)
    {
        return
            (
                (tileType == typeof(NormalTile) && (t.GetType() == typeof(BlinkingTile) || t.GetType() == typeof(MysteryTile) )) ||
                t.GetType() == tileType
            ) && 
            (
                tileColor == TileColors.None || (t is BaseTile && tileColor == (t as BaseTile).TileColor)
            );
    }
    
    public override bool IsComplete()
    {
        return (currentAmount >= amountRequired);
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

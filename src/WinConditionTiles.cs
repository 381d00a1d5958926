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
        else if(
            (
                (tileType == typeof(NormalTile) && (t.GetType() == typeof(BlinkingTile) || t.GetType() == typeof(MysteryTile) )) ||
                t.GetType() == tileType
            ) && 
            (
                tileColor == TileColors.None || (t is BaseTile && tileColor == (t as BaseTile).TileColor)
            ))
        {
            currentAmount++;
        }
    }

    public void OnTileSpawned(BoardObject t)
    {
        // A NormalTile goal grows for spawned normal, blinking or mystery
        // tiles.
        if ((tileType == typeof(NormalTile) && (t.GetType() == typeof(BlinkingTile) || t.GetType() == typeof(MysteryTile))) || t.GetType() == tileType)
        {
            if (tileColor == TileColors.None || (t is BaseTile && tileColor == (t as BaseTile).TileColor))
            {
                amountRequired++;
            }
        }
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

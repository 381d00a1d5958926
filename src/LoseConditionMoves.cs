/*
 * Tracks a move budget: Init activates it, RegisterMove spends one move, AddAmount grants more,
 * and IsComplete reports the loss.
 */
using UnityEngine;

public class LoseConditionMoves : LoseCondition
{
    protected int moves;
    public float magnified_time;
    public bool few_moves;

    public LoseConditionMoves() {}

    public void Init(int m)
    {
        isActive = true;
        moves = m;

        magnified_time = 0;
        few_moves = false;
    }

    public void RegisterMove()
    {
        moves--;

        // Warning flags switch on at three or fewer moves; e.g. 4 moves then one RegisterMove
        // leaves 3.
        if(moves <= 3)
        {
            magnified_time = 1f;
            few_moves = true;
        }        
    }

    public void AddAmount(int m)
    {
        moves += m;

        // Flags clear only at four or more, the mirror of the threshold above.
        if(moves >= 4)
        {
            magnified_time = 0;
            few_moves = false;
        }
    }

    public override int GetAmountRemaining()
    {
        return moves;
    }

    public override bool IsComplete()
    {    
        return isActive && moves <= 0;
    }
}

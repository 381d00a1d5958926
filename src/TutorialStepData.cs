/*
 * Holds one tutorial step: a grid of per-tile codes, its text, a mask choice and powerup flags.
 * When every code is zero the step puts no limit on the board; otherwise nonzero codes decide
 * which tiles can be highlighted and selected. Codes 37 to 46 mark an ordered path, whose length
 * GetMaxPath finds and whose tiles GetPathCoord locates.
 */
using UnityEngine;

public class TutorialStepData
{
    /// <summary>
    /// Indexed as [row, column], matching GridCoord's row and col.
    /// </summary>
    public uint[,] layerData;
    public string text;    
    /// <summary>
    /// -1 matches none of the mask constants below, which run from 0 to 4.
    /// </summary>
    public int mask = -1;
    public const int MOVES_MASK = 0;
	public const int OBJECTIVES_MASK = 1;
	public const int POWER1_MASK = 2;
	public const int POWER2_MASK = 3;
	public const int POWER3_MASK = 4;
    public bool needsMagicShape = false;
    public bool forcePowerup = false;
    public Powerup.Types forcePowerupType;
    public bool skipByTap;
    public bool rainbow;
    public bool forceChangePowerUp;
    public bool forceChangePowerUp1;
    public bool forceChangePowerUp2;

    public TutorialStepData()
    {

    }

    /// <summary>
    /// True only when every code is zero; returns false at the first nonzero code found.
    /// </summary>
    public bool FreeSelection()
    {
        for(int j = 0; j < layerData.GetLength(0); j++)
        {
            for(int i = 0; i < layerData.GetLength(1); i++)
            {
                int a = (int)layerData[j,i];
                if(a != 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool CanSelectTile(GridCoord coord)
    {
        if(FreeSelection())
        {
            return true;
        }
        // Code 17 lets a tile be highlighted, as CanHighlightTile allows, but not selected.
        return layerData[coord.row, coord.col] != 0 && layerData[coord.row, coord.col] != 17;
    }

    public bool CanHighlightTile(GridCoord coord)
    {
        if(FreeSelection())
        {
            return true;
        }
        return layerData[coord.row, coord.col] != 0;
    }

    public int GetMaxPath()
    {
        int max = 0;
        int a;
        for(int j = 0; j < layerData.GetLength(0); j++)
        {
            for(int i = 0; i < layerData.GetLength(1); i++)
            {
                a = (int)layerData[j,i];
                if(a >= 37 && a <= 46)
                {
                    // Maps codes 37..46 to path lengths 1..10; e.g. a highest code of 39 gives 3.
                    int n = a - 37 + 1;
                    if(max < n)
                    {
                        max = n;
                    }
                }
            }
        }
        return max;
    }

    public GridCoord GetPathCoord(int idx)
    {
        for(int j = 0; j < layerData.GetLength(0); j++)
        {
            for(int i = 0; i < layerData.GetLength(1); i++)
            {
                uint a = layerData[j,i];
                // Zero-based: idx 0 finds code 37, and (-1, -1) comes back when no tile has the
                // code.
                if(a == 37 + idx)
                {
                    return new GridCoord(j, i);
                }
            }
        }
        return new GridCoord(-1, -1);
    }
}

/*
 * A prince tile walks a path of grid coordinates one cell per step, breaking the tiles it passes
 * and swapping cells with them, and it wins when it steps onto a CindyTile. The expected order is
 * ClearPath, then AddToPath for each waypoint, then StartMoving; an empty path instead fires the
 * stored powers in place. While it walks, the board is locked and walking is set. Afterwards the
 * prince shows a score text, drops its color, unlocks the board and fires any stored butterfly or
 * line powers from its final cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PrinceTile : NormalTile
{
    [System.NonSerialized]
    public int currentTarget;
    /// <summary>
    /// StartMoving clamps start_row; after the walk, rows_moved is end_row minus start_row.
    /// </summary>
    int start_row, end_row;

    public int rows_moved;
    public Sprite[] backColors;
    public SpriteRenderer backColor;

    public SpriteRenderer glowColor;
    public Sprite winSprite;
    public SpriteRenderer Win;
    public GameObject puffPrefab;

    [System.NonSerialized]
    public List<GridCoord> pathCoords = new List<GridCoord>();

    public float moveDuration = 0.2f;
    public GameObject glow;
    public TileColors nextColor;

    bool pulsing =false;
    /// <summary>
    /// finished is set once the prince reaches a CindyTile, and from then on it keeps the glow from
    /// switching on.
    /// </summary>
    bool finished =false;
    /// <summary>
    /// Set while Move walks the path; the board holds its tiles still meanwhile.
    /// </summary>
    [System.NonSerialized]
    public bool walking;

    /// <summary>
    /// Stored powers that fire at the prince's cell when the walk ends, or at once for an empty
    /// path. The line flags are cleared after they fire; ClearPath clears all three.
    /// </summary>
    public bool vertival_line_destroyer;
    public bool horizontal_line_destroyer;
    public bool butterfly;

    public void StartMoving()
    {
        rows_moved = 0;

        if (pathCoords.Count <= 0)
        {
            // Captured before OnSelection(None) wipes TileColor, so the color bomb targets the
            // prince's color.
            TileColors princeColor = TileColor;
            OnSelection(TileColors.None);

            if (butterfly)
            {
                // The bomb is wired to this board and cell by hand and triggered at once.
                ColorBombTile cbt = TilePrefabs.SpawnBoardObject(typeof(ColorBombTile), GridPos.row, GridPos.col, 0, TileColors.None) as ColorBombTile;
                cbt.board = board;
                cbt.GridPos = this.GridPos;
                cbt.baseBoard = baseBoard;
                cbt.targetColor = princeColor;
                // To disable the color overlay during the butterfly explosion
                cbt.GetComponent<SpriteRenderer>().sprite = null;
                cbt.TriggerDestroy(false);
            }

            if (vertival_line_destroyer || horizontal_line_destroyer)
            {
                LineDestroyEffect lineEffect = baseBoard.SpawnLineDestroyEffect(GridPos);
                lineEffect.SetDirections(vertival_line_destroyer, horizontal_line_destroyer);
                vertival_line_destroyer = false;
                horizontal_line_destroyer = false;

                lineEffect.Trigger();
            }

            // Blockers in the four orthogonal neighbours are hit with the color the board reports
            // at this cell, read after OnSelection.
            TileColors tileColor = board.TileAt(GridPos.row, GridPos.col).TileColor;
            
            baseBoard.DestroyNearBlockers(GridPos.row - 1, GridPos.col, tileColor, true, true, true, true);
            baseBoard.DestroyNearBlockers(GridPos.row + 1, GridPos.col, tileColor, true, true, true, true);
            baseBoard.DestroyNearBlockers(GridPos.row, GridPos.col - 1, tileColor, true, true, true, true);
            baseBoard.DestroyNearBlockers(GridPos.row, GridPos.col + 1, tileColor, true, true, true, true);			

            return;
        }

        baseBoard.Lock();

        start_row = GridPos.row;

        // E.g. with StartActiveRows 2, a start on row 1 or 2 counts from row 3.
        if(start_row <= board.StartActiveRows)
        {
            start_row = board.StartActiveRows + 1;
        }

        walking = true;
        StartCoroutine(Move());
    }

    public void ClearPath()
    {
        pathCoords.Clear();
        currentTarget = 0;

        vertival_line_destroyer = false;
        horizontal_line_destroyer = false;
        butterfly = false;
    }

    public void AddToPath(GridCoord coord)
    {
        pathCoords.Add(new GridCoord(coord));
    }

    IEnumerator Move()
    {
        // Copied so that stepping targetPos through later waypoints leaves the stored path entries
        // unchanged.
        GridCoord targetPos = new GridCoord(pathCoords[currentTarget]);

        // Each step moves one cell by the sign of the gap on each axis. From (5,2) toward (5,6) it
        // goes to (5,3); when both row and column differ, it steps diagonally.
        int dr = System.Math.Sign(targetPos.row - GridPos.row);
        int dc = System.Math.Sign(targetPos.col - GridPos.col);
        GridCoord nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
        BaseTile nextTile = board.TileAt(nextSlot);

        CindyTile cindy = null;

        bool moved = false;
        int score = 0;
        TileColors scoreColor = TileColors.Blue;

        while (true)
        {
            BaseTile nextSlotTile = board.TileAt(nextSlot);
            Vector3 newPos = (Vector3)ScreenPosition(nextSlot.row, nextSlot.col);
            Vector3 newTilePos = (Vector3)ScreenPosition(GridPos.row, GridPos.col);

            LeanTween.moveLocal(gameObject, newPos, moveDuration);
            if (!moved)
            {
                moved = true;

                // Only on the first step: blockers around the starting cell are hit with the color
                // of the tile at the current waypoint.
                TileColors tileColor = board.TileAt(targetPos.row, targetPos.col).TileColor;                
                baseBoard.DestroyNearBlockers(GridPos.row - 1, GridPos.col, tileColor, true, true, true, true);
                baseBoard.DestroyNearBlockers(GridPos.row + 1, GridPos.col, tileColor, true, true, true, true);
                baseBoard.DestroyNearBlockers(GridPos.row, GridPos.col - 1, tileColor, true, true, true, true);
                baseBoard.DestroyNearBlockers(GridPos.row, GridPos.col + 1, tileColor, true, true, true, true);
            }

            // Any tile in the next cell other than Cindy is broken, and its score and color are
            // kept for the score text.
            if (nextTile != null && !(nextTile is CindyTile))
            {
                Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.prince_move_sfx[UnityEngine.Random.Range(0, AudioManager.SoundList.prince_move_sfx.Length)], true);
                baseBoard.BreakTile(nextTile, true, true, false, true, true);
                if (nextTile != null)
                {
                    score += nextTile.tileScore;
                    scoreColor = nextTile.TileColor;
                }
            }

            yield return new WaitForSeconds(moveDuration);
        
            // on the very last frame the nextTile is certain to be either cindy or null, so we can avoid stomping the cindy tile here
            if (nextTile == null || !(nextTile is CindyTile))
            {
                // The vacated cell receives the next cell's occupant, or null, so the prince and
                // that tile swap places in the board array.
                board[GridPos] = nextTile;
            }
            
            // On reaching Cindy, the prince takes her cell in the board array and overwrites her
            // there. It is reported destroyed to the board and shut out of selection, matching and
            // moving. cindy keeps her object alive for the win animation.
            if(nextTile != null && nextTile is CindyTile)
            {
                Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.prince_combine_sfx, true);
                baseBoard.OnBoardObjectDestroyed(this);
                backColor.gameObject.SetActive(false);
                
                board[GridPos] = null;
                GridPos.row = nextSlot.row; GridPos.col = nextSlot.col;
                board[GridPos] = this;
                SnapToScreenPosition();

                finished = true;
                this.canBeFirstSelection = false;
                this.canBeMatched = false;
                this.canBeMoved = false;

                cindy = nextTile as CindyTile; // save the cindy tile to destroy later after animation of winning
                nextTile = null; // so that the code will not try to re-handle the next tile

                break;
            }  

            GridPos.row = nextSlot.row; GridPos.col = nextSlot.col;
            board[GridPos] = this;
            SnapToScreenPosition();

            nextTile = null;
            

            // Next step toward the same waypoint. A zero step means the waypoint is reached: the
            // next one is loaded, or the walk ends after the last.
            dr = System.Math.Sign(targetPos.row - GridPos.row);
            dc = System.Math.Sign(targetPos.col - GridPos.col);
            nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
            nextTile = board.TileAt(nextSlot);

            if(dr == 0 && dc == 0)
            {
                currentTarget++;
                if(currentTarget < pathCoords.Count)
                {
                    targetPos.row = pathCoords[currentTarget].row;
                    targetPos.col = pathCoords[currentTarget].col;
                }
                else
                {
                    break;
                }

                dr = System.Math.Sign(targetPos.row - GridPos.row);
                dc = System.Math.Sign(targetPos.col - GridPos.col);
                nextSlot = new GridCoord(GridPos.row + dr, GridPos.col + dc);
                nextTile = board.TileAt(nextSlot);
            }            
        }

        walking = false;
        ((ConnectGame)baseBoard).UpdateSelectionHighlight();
        end_row = GridPos.row;
        // E.g. start_row 3 and a walk ending on row 7 give rows_moved 4; a walk to a lower row
        // gives a negative value.
        rows_moved = end_row - start_row;

        if (score > 0)
        {
            // The color comes from the last tile broken, and the palette is indexed one below the
            // color value, as backColors is.
            baseBoard.SpawnTileScoreText(transform.position, score, baseBoard.scoreBonusColors[(int)scoreColor - 1]);
        }

        if (finished)
        {

            // The puff is placed 5 units toward negative z from the prince. The win sprite fades
            // in over 0.5 s while Cindy and the prince fade out. Cindy is then destroyed and the
            // free fall begins, and the puff is removed half a second later.
            GameObject go = Instantiate(puffPrefab, this.transform.position + Vector3.back * 5, Quaternion.identity) as GameObject;
            Win.sprite = winSprite;
            Win.color = new Color(1, 1, 1, 0);
            LeanTween.alpha(Win.gameObject, 1, 0.5f);
            LeanTween.alpha(cindy.gameObject, 0, 0.5f);
            LeanTween.alpha(gameObject, 0, 0.5f);
            yield return new WaitForSeconds(0.5f);
            Destroy(cindy.gameObject);
            cindy = null; // to remove reference
            StartCoroutine(((ConnectGame)baseBoard).PrinceFreeFall("WIN_SHORT_FREE_FALL"));
            yield return new WaitForSeconds(0.5f);
            Destroy(go);
        }

        // Powers fire only after the board is unlocked, with the bomb aimed at the color held
        // before OnSelection clears it.
        TileColors princeColor = TileColor;
        OnSelection(TileColors.None);
        baseBoard.Unlock();

        if (butterfly)
        {
            ColorBombTile cbt = TilePrefabs.SpawnBoardObject(typeof(ColorBombTile), GridPos.row, GridPos.col, 0, TileColors.None) as ColorBombTile;
            cbt.board = board;
            cbt.GridPos = this.GridPos;
            cbt.baseBoard = baseBoard;
            cbt.targetColor = princeColor;
            // To disable the color overlay during the butterfly explosion
            cbt.GetComponent<SpriteRenderer>().sprite = null;
            cbt.TriggerDestroy(false);
        }

        if (vertival_line_destroyer || horizontal_line_destroyer)
        {
            LineDestroyEffect lineEffect = baseBoard.SpawnLineDestroyEffect(GridPos);
            lineEffect.SetDirections(vertival_line_destroyer, horizontal_line_destroyer);
            vertival_line_destroyer = false;
            horizontal_line_destroyer = false;

            lineEffect.Trigger();
        }
    }
    
    protected void OnDestroy()
    {
        for(int i = 0; i < backColors.Length; i++)
        {
            backColors[i] = null;
        }
        winSprite = null;
    }

    public override void Fade()
    {
        // Fade turns the glow off directly, but UnFade does not turn it back on; UpdateTileVisuals
        // does that when pulsing starts again.
        shineEnabled = false;
        glow.SetActive(false);
        pulsing = false;
        GetComponent<SpriteRenderer>().color = fadeColor;
    }

    public override void UnFade()
    {
        shineEnabled = true;
        GetComponent<SpriteRenderer>().color = Color.white;
    }


    public override void UpdateTileVisuals()
    {
        // While the board accepts selection, the Selected flag is cleared. The glow is switched on
        // only when pulsing starts, and nothing here switches it off; Fade does that.
        if (baseBoard.canSelect)
        {
            Selected = false;
        }

        if (((baseBoard.canSelect && shineEnabled) || (Selected)) && !finished)
        {
            if(!pulsing)
            {
                glow.SetActive(true);
            }
            pulsing = true;
        }
        else
        {
            pulsing = false;
        }
    }

    #region visual interface
    /// Select the color of the tile
    public override void UpdateSprite()
    {
        // Colors without a case leave the glow tint as it was.
        switch (TileColor)
        {
            case TileColors.Blue:
                glowColor.color = new Color(0.0f, 0.415f, 1.0f);
                break;
            case TileColors.Green:
                glowColor.color = new Color(0.0f, 1.0f, 0.0f);
                break;
            case TileColors.Orange:
                glowColor.color = new Color(1.0f, 1.0f, 0.0f);
                break;
            case TileColors.Purple:
                glowColor.color = new Color(1.0f, 0.0f, 1.0f);
                break;
            case TileColors.Red:
                glowColor.color = new Color(1.0f, 0.0f, 0.0f);
                break;
             case TileColors.None:
                glowColor.color = new Color(1.0f, 1.0f, 1.0f);
                break;
       }
    }

    public void OnSelection(TileColors color)
    {
        this.TileColor = color;
        UpdateSprite();

        if(TileColor != TileColors.None)
        {
            // backColors is indexed one below the color value; None clears the back sprite.
            backColor.sprite = backColors[(int)TileColor - 1];
        }
        else
        {
            backColor.sprite = null;
        }
    }
    #endregion
}

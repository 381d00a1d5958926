/*
 * Implements a powerup that, once the player picks a tile, breaks every tile in that tile's row.
 * Activate resets the state, and then the polled UpdatePowerup waits for a valid pick. It calls
 * ActionStarted, gathers the row and starts a coroutine that moves a sword across it. The
 * coroutine hits one tile every moveDelay seconds, then removes the sword and calls Finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sword : UIPowerup
{
    public GameObject swoardPrefab;
    protected BaseTile firstSelection;
    protected List<BaseTile> tilesToBreak = new List<BaseTile>();

    /// <summary>
    /// Both the gap between hits and the sword's travel time per tile. A row of 9 tiles moves the
    /// sword over 0.72 seconds.
    /// </summary>
    protected float moveDelay = 0.08f;

    void Awake()
    {

    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Singleton<UIInputManager>.Instance.DisableScreenRotation();
        firstSelection = null;
        tilesToBreak.Clear();
    }

    /// <summary>
    /// True for two different tiles that are at most one row and one column apart, so diagonal
    /// neighbours count. False when either tile is null or both are the same tile.
    /// </summary>
    protected bool AdjacentTiles(BaseTile a, BaseTile b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }

        int row1 = a.GridPos.row;
        int col1 = a.GridPos.col;

        int row2 = b.GridPos.row;
        int col2 = b.GridPos.col;

        if (Mathf.Abs(col1 - col2) > 1)
        {
            return false;
        }

        if (Mathf.Abs(row1 - row2) > 1)
        {
            return false;
        }

        return true;
    }

    public override void UpdatePowerup()
    {
        // inputDone stops a second pick from starting another sword while the first runs;
        // OnActivate clears it.
        if (inputDone)
        {
            return;
        }

        BaseTile toBreak = gameLogic.GetValidPowerupTile();
        if (toBreak != null)
        {
            ActionStarted();
            SpawnSword(toBreak.GridPos);
            firstSelection = toBreak;
            inputDone = true;
        }
    }

    protected void SpawnSword(GridCoord pos)
    {
        // Collects the non-null tiles of the picked row from column 0 upward, so index 0 is the
        // leftmost tile.
        for (int col = 0; col < gameLogic.board.Cols; col++)
        {
            BaseTile tile = gameLogic.board.TileAt(pos.row, col);
            if (tile != null)
            {
                tilesToBreak.Add(tile);
            }
        }

        // The sword starts one unit left of the first tile and ends three units right of the last,
        // both 2 units back along z.
        Vector3 spawnPos = tilesToBreak[0].transform.position + Vector3.back * 2 + Vector3.left * 1;
        Vector3 finalPos = tilesToBreak[tilesToBreak.Count - 1].transform.position + Vector3.back * 2 + Vector3.right * 3;
        GameObject sword = Instantiate(swoardPrefab, spawnPos, Quaternion.identity) as GameObject;

        StartCoroutine(UpdateSword(sword, finalPos));
    }

    protected IEnumerator UpdateSword(GameObject sword, Vector3 finalPos)
    {
        // The sword sweeps along the row as its tiles break.
        LeanTween.move(sword, finalPos, moveDelay * tilesToBreak.Count);
        ParticleSystem trail = sword.GetComponentInChildren<ParticleSystem>();
        if (trail != null)
        {
            trail.Play();
        }
        for (int i = 0; i < tilesToBreak.Count; ++i)
        {
            if (tilesToBreak[i] != null)
            {
                BaseTile t = tilesToBreak[i];
                // The wait comes before each hit so hits follow the moving sword. The tile may be
                // destroyed meanwhile, which the Unity null check below catches.
                yield return new WaitForSeconds(moveDelay);

                if (t == null)
                {
                    continue;
                }

                // These special tiles get their own one-hit reaction instead of being broken.
                if (t is PumpkinTile)
                {
                    (t as PumpkinTile).Puff();
                } else if (t is Coach)
                {
                    (t as Coach).SubstractConnections(1);
                } else if (t is ReflectiveTile)
                {
                    (t as ReflectiveTile).Reflect(TileColors.Blue);
                } else
                {
                    // Hit points and trap count are forced to 1 before the break call.
                    if (t is BlockerBreakTile)
                    {
                        (t as BlockerBreakTile).hitPoints = 1;
                    }

                    if (t is TrappedTile)
                    {
                        (t as TrappedTile).trapCount = 1;
                    }

                    if (t.canBeDestroyed || t is SpiderTile)
                    {
                        gameLogic.BreakTile(t, false, false, false, true, false, false);
                    }
                }

                // Score text is spawned for every tile still alive, including special tiles and
                // tiles that were not broken.
                if (t != null) {
                	gameLogic.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);
                }
            }
        }

        // Cleared before Finished so the next activation starts with an empty row.
        tilesToBreak.Clear();
        yield return new WaitForSeconds(0.5f);
        Destroy(sword);
        Finished();
    }
}

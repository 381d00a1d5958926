/*
 * Runs a starfall powerup: once the player picks a valid tile, up to five stars land one after
 * another on random plain tiles of the active rows, each leaving a crack. Then every marked tile
 * is broken along with its four orthogonal neighbours. UpdatePowerup starts UpdateStarfall, which
 * picks tiles with GetRandomTile and animates them with SpawnStar, then runs BreakMarkedTiles,
 * which uses BreakPattern and DestroyLine for each marked cell. SpawnStar fills the shared
 * tiles_to_break and cracks lists, BreakTile reads them to remove cracks, and BreakMarkedTiles
 * clears both. User input is blocked when the starfall begins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Pumpkin : UIPowerup
{
    public GameObject puffPrefab;
    public GameObject starPrefab;
    public GameObject crackPrefab;
    /// <summary>
    /// Grid positions marked by stars, in the order the stars began.
    /// </summary>
    private List<GridCoord> tiles_to_break = new List<GridCoord> ();
    /// <summary>
    /// A crack entry stays null until its crack appears and is set back to null once BreakTile
    /// removes it.
    /// </summary>
    private List<GameObject> cracks = new List<GameObject> ();
    
    protected override void OnActivate ()
    {
        base.OnActivate ();
        Singleton<UIInputManager>.Instance.DisableScreenRotation (true);
    }
    
    public override void UpdatePowerup ()
    {
        // inputDone makes the tile pick happen once; later frames return at once while the
        // starfall coroutine runs.
        if (inputDone) {
            return;
        }
        
        // Polled every update; null means no valid tile has been chosen yet, so the powerup keeps
        // waiting.
        BaseTile t = gameLogic.GetValidPowerupTile ();
        if (t != null) {
            inputDone = true;
            ActionStarted ();
            StartCoroutine (UpdateStarfall (t));
        }
    }
    
    /// <summary>
    /// The chosen tile t is only excluded from the random picks; it is not marked, and breaks only
    /// if a neighbour line from a marked cell reaches it.
    /// </summary>
    protected IEnumerator UpdateStarfall (BaseTile t)
    {
        gameLogic.userInputBlocked = true;
        // Each star records its tile as it starts, so a later star never picks the same tile.
        for (int i = 0; i < 5; i++) {
            BaseTile t1 = GetRandomTile (t);
            StartCoroutine (SpawnStar (t1, i));
            // Stars overlap: the next starts 0.3 to 0.6 s later while earlier ones still animate
            // for 1.8 s each.
            yield return new WaitForSeconds (Random.Range (0.3f, 0.6f));
        }
        
        yield return new WaitForSeconds (0.3f);
        
        // Waits for BreakMarkedTiles itself, up to the clearing of the lists; the BreakPattern and
        // DestroyLine coroutines it started are not awaited before Finished.
        yield return StartCoroutine (BreakMarkedTiles ());
        
        Finished (true);
    }

    protected IEnumerator SpawnStar (BaseTile t, int index)
    {
        // A null tile from GetRandomTile marks and spawns nothing, so fewer than five tiles may be
        // broken.
        if (t != null) {
            // tiles_to_break and cracks are appended together, so index x in one matches index x
            // in the other; BreakTile relies on this pairing. The crack is filled in once it appears.
            int slot = tiles_to_break.Count;
            tiles_to_break.Add (new GridCoord (t.GridPos));
            cracks.Add (null);
            // Timeline from the start: star at once, sound at 0.3 s, crack at 0.6 s, puff at 0.8
            // s, star removed at 1.3 s, puff removed at 1.8 s.
            GameObject go = Instantiate (starPrefab, new Vector3 (t.transform.position.x, t.transform.position.y, t.transform.position.z - 15.0f), Quaternion.identity) as GameObject;
            
            yield return new WaitForSeconds (0.3f);
            // Indexes 0, 1 and 2 pick their own sound; 3 and 4 both use entry 3.
            Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.starfalls [(index >= 3) ? 3 : index], true, 1f);
            
            yield return new WaitForSeconds (0.3f);
            
            cracks [slot] = Instantiate (crackPrefab, new Vector3 (t.transform.position.x, t.transform.position.y, t.transform.position.z - 11.0f), Quaternion.identity) as GameObject;
                    
            yield return new WaitForSeconds (0.2f);
            
            GameObject so = Instantiate (puffPrefab, new Vector3 (t.transform.position.x, t.transform.position.y, t.transform.position.z - 5.5f), Quaternion.identity) as GameObject;
            so.GetComponent<ParticleSystem> ().Play ();            
            
            yield return new WaitForSeconds (0.5f);
            
            Destroy (go);
            
            yield return new WaitForSeconds (0.5f);
            
            Destroy (so);
        }
    }
    
    private BaseTile GetRandomTile (BaseTile t1)
    {
        // r is one past the last active row; (_ir, _ic) is a random start cell inside the active
        // rows.
        int r = gameLogic.board.StartActiveRows + gameLogic.board.ActiveRows;
        int _ir = gameLogic.board.StartActiveRows + Random.Range (0, gameLogic.board.ActiveRows);
        int _ic = Random.Range (0, gameLogic.board.Cols);
        
        // Scans row by row from (_ir, _ic) to the end of the active rows, checking row _ir's
        // columns before _ic right after the rest of that row. Example: with 6 columns and start
        // (3, 4), it checks (3,4), (3,5), (3,0) to (3,3), then row 4 onward.
        for (int row = _ir; row < r; row++) {
            int _c = 0;
            if (row == _ir) {
                _c = _ic;
            }
                        
            for (int col = _c; col < gameLogic.board.Cols; col++) {
                BaseTile t = gameLogic.board.TileAt (row, col);
                // Eligible only if the exact type is NormalTile (subclasses fail), there is no
                // attached effect, it is not the player's tile and it is not already marked.
                if (t != null && t.GetType () == typeof(NormalTile) && t.attachedEffect == null && t != t1) {
                    bool _break = true;
                    for (int y = 0; y < tiles_to_break.Count; y++) {
                        if (t.GridPos == tiles_to_break [y]) {
                            _break = false;
                            break;
                        }
                    }
                    
                    if (_break) {
                        return t;
                    }
                }
            }
            
            if (row == _ir) {
                for (int col = 0; col < _ic; col++) {
                    BaseTile t = gameLogic.board.TileAt (row, col);
                    if (t != null && t.GetType () == typeof(NormalTile) && t.attachedEffect == null && t != t1) {
                        bool _break = true;
                        for (int y = 0; y < tiles_to_break.Count; y++) {
                            if (t.GridPos == tiles_to_break [y]) {
                                _break = false;
                                break;
                            }
                        }
                    
                        if (_break) {
                            return t;
                        }
                    }
                }
            }
        }
        
        // Wraps to the active rows above _ir; row _ir's columns before _ic were already rejected
        // above, so rechecking them cannot return a tile.
        for (int row = gameLogic.board.StartActiveRows; row <= _ir; row++) {
            int _c = gameLogic.board.Cols;
            if (row == _ir) {
                _c = _ic;
            }
                        
            for (int col = 0; col < _c; col++) {
                BaseTile t = gameLogic.board.TileAt (row, col);
                if (t != null && t.GetType () == typeof(NormalTile) && t.attachedEffect == null && t != t1) {
                    bool _break = true;
                    for (int y = 0; y < tiles_to_break.Count; y++) {
                        if (t.GridPos == tiles_to_break [y]) {
                            _break = false;
                            break;
                        }
                    }
                    
                    if (_break) {
                        return t;
                    }
                }
            }
        }
        
        // Reached only when no eligible tile exists in the active rows.
        return null;
    }
    
    private void BreakTile (int row, int col)
    {
        BaseTile t = gameLogic.board.TileAt (row, col);
        GridCoord pos = new GridCoord (row, col);
        // Each marked entry at this cell with a live crack gets an explosion sound and loses its
        // crack; cracks not yet spawned are skipped.
        for (int x = 0; x < tiles_to_break.Count; x++) {
            if (pos == tiles_to_break [x] && cracks [x] != null) {
                Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.starfall_exposions [Random.Range (0, AudioManager.SoundList.starfall_exposions.Length)], false, 1f);
                Destroy (cracks [x]);
                cracks [x] = null;
            }
        }        
        
        if (t != null) {
            // Pumpkin, coach and reflective tiles react with one call each and are not passed to
            // gameLogic.BreakTile.
            if (t is PumpkinTile) {
                (t as PumpkinTile).Puff ();
            } else if (t is Coach) {
                (t as Coach).SubstractConnections (1);
            } else if (t is ReflectiveTile) {
                (t as ReflectiveTile).Reflect (TileColors.Blue);   
            } else {  
                // Blocker hit points and trap counts are set to 1 before the break call, whatever
                // their previous value.
                if (t is BlockerBreakTile)
                    (t as BlockerBreakTile).hitPoints = 1;
                
                if (t is TrappedTile) {
                    (t as TrappedTile).trapCount = 1;
                }
                // Spider tiles are broken even when canBeDestroyed is false.
                if (t.canBeDestroyed || t is SpiderTile) {
                    gameLogic.BreakTile (t, false, false, false, true, false, false);
                }
            }
        }
    }
    
    /// <summary>
    /// Breaks the marked cell, then its four orthogonal neighbours one step each (max is 1), a plus
    /// shape of five cells.
    /// </summary>
    private IEnumerator BreakPattern (GridCoord pos)
    {
        BaseTile t = gameLogic.board.TileAt (pos);
        GameObject so = null;
        // With no tile at pos, no puff is shown and the break starts without the 0.3 s delay.
        if (t != null) {
            so = Instantiate (puffPrefab, new Vector3 (t.transform.position.x, t.transform.position.y, t.transform.position.z - 5.5f), Quaternion.identity) as GameObject;
            so.GetComponent<ParticleSystem> ().Play ();
            yield return new WaitForSeconds (0.3f);
        }

        BreakTile (pos.row, pos.col);
        StartCoroutine (DestroyLine (pos, -1, 0, 1));
        StartCoroutine (DestroyLine (pos, 0, -1, 1));
        StartCoroutine (DestroyLine (pos, 1, 0, 1));
        StartCoroutine (DestroyLine (pos, 0, 1, 1));
        
        if (so != null) {
            yield return new WaitForSeconds (0.5f);
            Destroy (so);
        }
    }
        
    protected IEnumerator BreakMarkedTiles ()
    {
        // Patterns start 0.2 to 0.5 s apart and overlap, each in its own coroutine.
        for (int i = 0; i < tiles_to_break.Count; i++) {
            StartCoroutine (BreakPattern (tiles_to_break [i]));
            
            yield return new WaitForSeconds (Random.Range (0.2f, 0.5f));
        }
        
        yield return new WaitForSeconds (0.3f);
        // Emptying both lists lets the next starfall begin with no marks and no stale crack slots.
        tiles_to_break.Clear ();
        cracks.Clear ();
    }
    
    /// <summary>
    /// Moves a pooled trail effect from pos along (dr, dc), one cell per 0.05 s for max steps,
    /// breaking each cell it reaches; the effect returns to the pool 0.5 s after the last step.
    /// </summary>
    protected IEnumerator DestroyLine (GridCoord pos, int dr, int dc, int max)
    {
        GameObject trailEffect = SpawnMainDestroyEffect (pos);
        
        int row = pos.row;
        int col = pos.col;
        
        int r = row;
        int c = col;
        for (int i = 0; i < max; i++) {
            r += dr;
            c += dc;
            
            // Vector3.back places the trail one unit lower in z than the cell's board-local
            // position.
            Vector3 newTrailPos = gameLogic.board.GetLocalPos (r, c, 0f) + Vector3.back;
            LeanTween.moveLocal (trailEffect, newTrailPos, 0.05f);
            yield return new WaitForSeconds (0.05f);
            
            BreakTile (r, c);
        }
        
        yield return new WaitForSeconds (0.5f);
        ObjectPoolManager.Instance.Destroy (PoolId.LineDestroyerEffect, trailEffect);
    }
    
    protected GameObject SpawnMainDestroyEffect (GridCoord pos)
    {
        NormalSlot slot = gameLogic.board.SlotAt (pos);
        // The trail starts one unit lower in z than the slot's world position.
        Vector3 trailPos = slot.transform.position + Vector3.back;
        GameObject goc = ObjectPoolManager.Instance.Spawn (PoolId.LineDestroyerEffect, trailPos, Quaternion.identity, true);
        return goc;
    }
}

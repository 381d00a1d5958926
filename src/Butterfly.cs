/*
 * Lets the player pick one destroyable tile of four exact types and turns it into a colour bomb
 * aimed at that tile's colour, or clears the whole board if a colour bomb is picked. UpdatePowerup
 * polls the game logic for a tile, sets inputDone so only one tile is taken, and starts a
 * coroutine that calls Finished when done.
 */
using UnityEngine;
using System.Collections;

//Turns the selected tile into a colour bomb and detonates it
public class Butterfly : UIPowerup
{
	protected override void OnActivate ()
	{
		base.OnActivate ();
		
		Singleton<UIInputManager>.Instance.DisableScreenRotation (true);
	}

	public override void UpdatePowerup ()
	{
		if (inputDone)
			return;
		
		BaseTile buttTile = gameLogic.GetValidPowerupTile ();
		if (buttTile != null && buttTile.canBeDestroyed) {
			if (buttTile.GetType () == typeof(NormalTile) || buttTile.GetType () == typeof(BlinkingTile) || buttTile.GetType () == typeof(TrappedTile) || buttTile.GetType () == typeof(ColorBombTile) ) {
				inputDone = true;

				Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.power_up_butterflytile_sfx);

				ActionStarted ();
				StartCoroutine (SpawnAndDetonateColorBomb (buttTile));
			}
		}
	}
		
	IEnumerator SpawnAndDetonateColorBomb (BaseTile t)
	{
		if (t is ColorBombTile) {
			Object.Destroy( t.gameObject );
			yield return StartCoroutine (gameLogic.DestroyAllTiles ());
			Finished(true);	// We do DestroyAllTiles here, not using the fall step. Tell gamelogic we're done
		}
		else
		{
			// Each direction of an attached line-destroy effect adds one to effCount before the
			// effect goes back to its pool; the bomb inherits it at 74, so both directions give
			// size 2 and one direction gives size 1.
			LineDestroyEffect lde = t.attachedEffect as LineDestroyEffect;
			int effCount = 0;
			if (lde != null) {
				if (lde.vertical)
					effCount ++;
				if (lde.horizontal)
					effCount ++;
				lde.ReturnToObjectPool();
				t.attachedEffect = null;
			}
			
			// A trapped tile is set to one remaining trap with no tile spawned before it is
			// broken.
			if (t is TrappedTile) {
				(t as TrappedTile).trapCount = 1;
				(t as TrappedTile).spawnTile = false;
			}
			gameLogic.BreakTile (t,playSound:true,animateSadface:true,useAnimation:false);

			
			ColorBombTile cbt = gameLogic.SpawnTile<ColorBombTile> (t.GridPos.row, t.GridPos.col, TileColors.None,true);
			float time = cbt.projectileTravelTime + 0.1f;
			cbt.targetColor = t.TileColor;
			cbt.canBeMatched = false;
			cbt.canBeFirstSelection = false;
			cbt.canBeMoved = false;
			// A Coach keeps its GameObject; the bomb sits 0.5 units along negative z, and the
			// Coach is written back into the board after the wait.
			if (t is Coach) {
				cbt.gameObject.transform.position += Vector3.back *0.5f;
			} else {
				Object.Destroy (t.gameObject);	
			}
			
			if (cbt != null && effCount > 0) {
				cbt.spawnLineDestroyers = true;
				cbt.lineDestroySize = effCount > 1 ? 2 : 1;
			}
			
			gameLogic.BreakTile (cbt, false, false, false, false, false, true);
			
			// Waits the bomb's projectile travel time plus 0.1 seconds, taken at 61.
			yield return new WaitForSeconds (time);

			// The coach is put back on the board after the bomb has gone off
			if (t is Coach) {
				gameLogic.board[t.GridPos.row,t.GridPos.col] = t;
			}

			Finished(true);
		}
	}
}

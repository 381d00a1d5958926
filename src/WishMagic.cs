/*
 * Powerup that lets the player pick one tile and hit it with a wand animation. UpdatePowerup polls
 * for a selected tile, accepts the first valid one and starts UpdateWand. After a short delay,
 * UpdateWand applies the hit, shows the score, plays a puff and then calls Finished. ActionStarted
 * and Finished bracket the whole animation.
 */
using UnityEngine;
using System.Collections;

public class WishMagic : UIPowerup 
{
	public GameObject wandPrefab;
	public GameObject puffPrefab;
	
	protected override void OnActivate()
	{
		base.OnActivate();
		
		Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
	}
	
	public override void UpdatePowerup()
	{
		// Set once a tile is accepted, so later polls ignore further selections while the wand
		// plays.
		if (inputDone)
		{
			return;
		}
		
		BaseTile selectedTile =	gameLogic.GetValidPowerupTile();
		
		if(selectedTile != null)
		{
			// Spider and Reflective tiles qualify even when they cannot be destroyed.
			if( selectedTile.canBeDestroyed || selectedTile is SpiderTile || selectedTile is ReflectiveTile)
			{
				inputDone = true;
				
				Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.power_up_wishmagictile_sfx, false, 1.0f);
				
				GameObject wand = Instantiate(wandPrefab, selectedTile.transform.position + Vector3.back * 5.0f, Quaternion.identity) as GameObject;
				ActionStarted();
				StartCoroutine( UpdateWand(wand, selectedTile) );
			}
		}
	}
	
	protected IEnumerator UpdateWand(GameObject wand, BaseTile t)
	{
	    yield return new WaitForSeconds(.05f);
		wand.GetComponentInChildren<ParticleSystem>().Play();	
	
			yield return new WaitForSeconds(.65f);	
			
			// Only the first matching type is handled, so a PumpkinTile, Coach or ReflectiveTile
			// never reaches BreakTile here.
			if(t is PumpkinTile)
			{
				(t as PumpkinTile).Puff();
			}
			else if (t is Coach)
			{
				(t as Coach).SubstractConnections(1);
			}
			else if (t is ReflectiveTile)
			{
				(t as ReflectiveTile).Reflect(TileColors.Blue);
			}
			else
			{
				
				// Hit points and trap count are set to 1 just before the BreakTile call below.
				if(t is BlockerBreakTile)
				{
					(t as BlockerBreakTile).hitPoints = 1;
				}
				if(t is TrappedTile)
				{
					(t as TrappedTile).trapCount = 1;
				}
				if( t.canBeDestroyed || t is SpiderTile)
				{
					gameLogic.BreakTile(t);
				}
			}
			// Score is shown and added for every accepted tile, including ones that were not
			// broken.
			if(t != null)
			{
				gameLogic.SpawnTileScoreText(t.transform.position, t.tileScore, t.tileScoreColor);
				
				t.baseBoard.AddTileScore( t.tileScore );
			}
			
			GameObject puffEffect = Instantiate(puffPrefab, wand.transform.position, Quaternion.identity) as GameObject;
			puffEffect.GetComponent<ParticleSystem>().Play();
			
			LeanTween.alpha(wand, 0, 0.5f);
			
			// Timing is 0.05 s to start the sparkles, 0.65 s to the hit, a 0.5 s fade and 0.1 s
			// more before the puff is removed, about 1.3 s in all.
			yield return new WaitForSeconds(0.5f);
			Destroy(wand);
			
			yield return new WaitForSeconds(0.1f);
			Destroy(puffEffect);
		
		
		Finished();
		yield return null;
	}
}

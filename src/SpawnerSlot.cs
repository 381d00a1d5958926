/*
 * Spawner slot whose arrow sprite bobs up and down each frame while shown.
 */
using UnityEngine;

public class SpawnerSlot : NormalSlot
{
	public const float UP_ARROW_SPEED = 0.7f;

	private void Update()
	{
		if( arrowSprite != null && arrowSprite.enabled == true )
		{
			// arrow_down means moving up: y rises at 0.7 per second to 1.05, then falls to 0.6;
			// each bound snaps x to 0 and z to -2.7 and flips direction.
			if( arrow_down == true ) {
				arrowSprite.transform.localPosition += new Vector3( 0f, UP_ARROW_SPEED * Time.deltaTime, 0f );

				if( arrowSprite.transform.localPosition.y >= 1.05f ) {
					arrowSprite.transform.localPosition = new Vector3( 0f, 1.05f, -2.7f );
					arrow_down = false;
				}
			}
			else {
				arrowSprite.transform.localPosition -= new Vector3( 0f, UP_ARROW_SPEED * Time.deltaTime, 0f );

				if( arrowSprite.transform.localPosition.y <= 0.6f ) {
					arrowSprite.transform.localPosition = new Vector3( 0f, 0.6f, -2.7f );
					arrow_down = true;
				}
			}
		}
	}
}

/*
 * Moves the object's Anchor every frame by screen aspect ratio. On landscape and square screens it
 * centres both axes and restores the offset read in Start. On portrait screens it centres
 * horizontally and scales that offset by ratio band.
 */
using UnityEngine;

public class MainLogosPlacement : MonoBehaviour {
	
	private Vector2 initialOffset;
	private Vector3 initialScale;
	
	void Start () {
		Anchor anchor = GetComponent<Anchor>();
		initialOffset = anchor.offset;
		initialScale = transform.localScale;
	}
	
	void Update () {
		
		float ratio = (float)Screen.width / (float)Screen.height;
		if( ratio < 1 )
		{
			Anchor anchor = GetComponent<Anchor>();
			anchor.horizontalAlign = Anchor.HAlign.Center;
			
			// For example, 1080×1920 gives about 0.56, which is below 0.57, so the vertical offset
			// is multiplied by 3.2.
			if( ratio < 0.57f ) {
				// 4:7
				anchor.offset = new Vector2( 0, initialOffset.y * 3.2f );
			} else if( ratio < 0.67f ) {
				// 2:3
				anchor.offset = new Vector2( 0, initialOffset.y * 2.8f );
			} else {
				// 4:5 and ipads
				anchor.offset = new Vector2( initialOffset.x * 0.65f, initialOffset.y * 1.3f );
			}
		}
		else
		{
			Anchor anchor = GetComponent<Anchor>();
			anchor.horizontalAlign = Anchor.HAlign.Center;
			anchor.verticalAlign = Anchor.VAlign.Center;
			anchor.offset = initialOffset;
		}
	}
}

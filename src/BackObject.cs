/*
 * Board object that caches its own SpriteRenderer in Start, after base setup.
 */
using UnityEngine;

public class BackObject : BoardObject
{
	
	public SpriteRenderer mainSprite;
	
	protected override void Start()
	{
		base.Start();
		
		mainSprite = GetComponent<SpriteRenderer>();
	}
}

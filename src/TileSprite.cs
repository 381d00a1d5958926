/*
 * Serializable pairing of a sprite and a tile type with transform values, built empty or from
 * given values.
 */
using UnityEngine;

[System.Serializable]
public class TileSprite
{
	public string Name;
	public Sprite TileImage;
	public Tiles TileType;
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;

	public TileSprite()
	{
		Name="Unset";
		TileImage=new Sprite();
		TileType=Tiles.Unset;
		position=new Vector3();
		rotation=new Vector3();
		// Scale starts as the zero vector, not one, here and in the other constructor's defaults.
		scale=new Vector3();
		
	}
	public TileSprite(string name, Sprite image, Tiles tile, Vector3 position = new Vector3(), Vector3 rotation = new Vector3(), Vector3 scale = new Vector3())
	{
		Name=name;
		TileImage=image;
		TileType=tile;
		this.position=position;
		this.rotation=rotation;
		this.scale=scale;
	}
}

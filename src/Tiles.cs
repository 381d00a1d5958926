/// <summary>
/// Kind of a decoration sprite record (TileSprite); Unset marks a record not yet given one.
/// </summary>
public enum Tiles
{
	Unset
}

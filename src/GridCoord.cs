using System;

/// <summary>
/// A cell of the board grid: row 0 is the top row and rows grow downward. It is a class, not a
/// struct: tiles share one instance with their attached effect and move it in place, so a null
/// value and aliasing are both meaningful. Two coordinates compare equal when row and col match.
/// </summary>
public class GridCoord
{
	public int row;
	public int col;

	public GridCoord(int row, int col)
	{
		this.row = row;
		this.col = col;
	}

	/// <summary>
	/// Copy constructor, for a coordinate that must not follow later changes of the original.
	/// </summary>
	public GridCoord(GridCoord other)
	{
		row = other.row;
		col = other.col;
	}

	public static bool operator ==(GridCoord a, GridCoord b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.row == b.row && a.col == b.col;
	}

	public static bool operator !=(GridCoord a, GridCoord b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as GridCoord);
	}

	public override int GetHashCode()
	{
		return row * 397 ^ col;
	}
}

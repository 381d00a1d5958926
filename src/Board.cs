using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The grid model of a level: one tile layer and one slot layer of Rows x Cols cells, row 0 at the
/// top. Only rows StartActiveRows to StartActiveRows + ActiveRows - 1 are in play and on screen;
/// rows above them hold tiles waiting to drop in. Reading a cell off the grid gives null, so
/// callers can look at neighbours without bounds checks. Positions are local to the tile root,
/// centred on the active window, one tileSpacing per cell, with y going down as the row grows.
/// </summary>
public class Board
{
	protected BaseTile[,] tiles;
	protected NormalSlot[,] slots;
	protected Vector2 tileSpacing;

	public int Rows { get; protected set; }
	public int Cols { get; protected set; }
	public int StartActiveRows { get; protected set; }
	public int ActiveRows { get; protected set; }

	/// <summary>
	/// Distance between neighbouring cells, in tile root units.
	/// </summary>
	public Vector2 TileSpacing
	{
		get { return tileSpacing; }
	}

	public Board(int rows, int cols, int startActiveRows, int activeRows, Vector2 spacing)
	{
		Rows = rows;
		Cols = cols;
		StartActiveRows = startActiveRows;
		ActiveRows = activeRows;
		tileSpacing = spacing;
		tiles = new BaseTile[rows, cols];
		slots = new NormalSlot[rows, cols];
	}

	public BaseTile this[GridCoord pos]
	{
		get { return TileAt(pos); }
		set { this[pos.row, pos.col] = value; }
	}

	/// <summary>
	/// Writing off the grid is ignored; writing null empties the cell.
	/// </summary>
	public BaseTile this[int row, int col]
	{
		get { return TileAt(row, col); }
		set
		{
			if (InGrid(row, col))
			{
				tiles[row, col] = value;
			}
		}
	}

	/// <summary>
	/// Null off the grid, for an empty cell, and for a tile whose object was destroyed.
	/// </summary>
	public BaseTile TileAt(int row, int col)
	{
		if (!InGrid(row, col))
		{
			return null;
		}
		BaseTile t = tiles[row, col];
		return t == null ? null : t;
	}

	public BaseTile TileAt(GridCoord pos)
	{
		return TileAt(pos.row, pos.col);
	}

	/// <summary>
	/// Null off the grid and where the level has no cell.
	/// </summary>
	public NormalSlot SlotAt(int row, int col)
	{
		if (!InGrid(row, col))
		{
			return null;
		}
		NormalSlot s = slots[row, col];
		return s == null ? null : s;
	}

	public NormalSlot SlotAt(GridCoord pos)
	{
		return SlotAt(pos.row, pos.col);
	}

	/// <summary>
	/// Puts a slot in the slot layer, replacing whatever slot was there.
	/// </summary>
	public void SetSlot(int row, int col, NormalSlot slot)
	{
		if (InGrid(row, col))
		{
			slots[row, col] = slot;
		}
	}

	/// <summary>
	/// True inside the active window: sweeps and slides stop at its edges.
	/// </summary>
	public bool ValidTilePos(int row, int col)
	{
		return col >= 0 && col < Cols && row >= StartActiveRows && row < StartActiveRows + ActiveRows;
	}

	public bool ValidTilePos(GridCoord pos)
	{
		return ValidTilePos(pos.row, pos.col);
	}

	/// <summary>
	/// Linear in row and col, so cells outside the grid (the frame around it) get positions too.
	/// </summary>
	public Vector3 GetLocalPos(int row, int col, float z)
	{
		float x = (col - (Cols - 1) * 0.5f) * tileSpacing.x;
		float y = (StartActiveRows + (ActiveRows - 1) * 0.5f - row) * tileSpacing.y;
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// The inverse of GetLocalPos: the cell nearest to a position local to the tile root, which
	/// may lie off the grid.
	/// </summary>
	public GridCoord GetCoord(Vector3 localPos)
	{
		int col = Mathf.RoundToInt(localPos.x / tileSpacing.x + (Cols - 1) * 0.5f);
		int row = Mathf.RoundToInt(StartActiveRows + (ActiveRows - 1) * 0.5f - localPos.y / tileSpacing.y);
		return new GridCoord(row, col);
	}

	/// <summary>
	/// Calls f once for every tile, top row first, or only for those in the active window when
	/// activeRowsOnly is set. The tiles are gathered first, so f may change the grid.
	/// </summary>
	public void RunOnAllTiles(Action<BaseTile> f, bool activeRowsOnly)
	{
		int first = activeRowsOnly ? StartActiveRows : 0;
		int last = activeRowsOnly ? Mathf.Min(Rows, StartActiveRows + ActiveRows) : Rows;
		List<BaseTile> found = new List<BaseTile>();
		for (int row = first; row < last; row++)
		{
			for (int col = 0; col < Cols; col++)
			{
				BaseTile t = TileAt(row, col);
				if (t != null && !found.Contains(t))
				{
					found.Add(t);
				}
			}
		}
		foreach (BaseTile t in found)
		{
			if (t != null)
			{
				f(t);
			}
		}
	}

	protected bool InGrid(int row, int col)
	{
		return row >= 0 && row < Rows && col >= 0 && col < Cols;
	}
}

/*
 * Loads every BoardObject prefab from the Resources folder "BoardObjects" into a table keyed by
 * component type and color. It then instantiates those prefabs under the tile root or a given back
 * root, placing them through the shared Board's GetLocalPos. The static spawn methods use the
 * private instance field, so before spawning, Instance must be read (which builds the table), and
 * SetBoard and SetTileRoot must be called. OnDestroy clears the static board and instance.
 */
using UnityEngine;
using System;
using SimpleJSON;
using System.Collections.Generic;

// This component is meant to hold the Tile prefabs.
public class TilePrefabs : MonoBehaviour
{
	private static TilePrefabs instance;
	protected Transform tileRoot;
	protected static Board  board;
	/// <summary>
	/// Each array has six slots indexed by (int)TileColor, and slots with no prefab stay null.
	/// </summary>
	protected Dictionary< Type, BoardObject[] > tilePrefabs;
	protected Vector2 tileSpacing = Vector2.one;

	public static TilePrefabs Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("Tile Prefabs");
				instance = go.AddComponent<TilePrefabs>();
				instance.InitPrefabs();
			}
			return instance;
		}
	}

	public void SetBoard(Board b) {
		board = b;
	}

	public void SetTileRoot(Transform root, Vector2 spacing)
	{
		tileRoot = root;
		tileSpacing = spacing;
	}

	protected void Awake()
	{
		InitPrefabs();
	}

	protected void InitPrefabs()
	{
		GameObject[] tilePrefabsList = Resources.LoadAll<GameObject>("BoardObjects");
		tilePrefabs = new Dictionary< Type, BoardObject[] >();
		foreach( GameObject obj in tilePrefabsList ) {
			BoardObject b = obj.GetComponent<BoardObject>();
			BoardObject[] list;
			if (!tilePrefabs.TryGetValue( b.GetType(), out list) ) {
				list = new BoardObject[ 6 ];
			}
			// A later prefab with the same type and color overwrites the earlier one in its slot.
			list[ (int)b.TileColor ] = b;
			tilePrefabs[ b.GetType() ] = list;
		}
	}

	public GameObject GetBoardObjectPrefab(Type type, TileColors color )
	{
		if (tilePrefabs.ContainsKey( type )) {
			if (tilePrefabs[type][(int)color] == null) {
				Debug.LogError("cant find requested prefab for type " +  type + " of color " + color);
			}
			return tilePrefabs[type][ (int)color ].gameObject;
		}
		return null;
	}

	public static BoardObject SpawnBoardObject( Type boType, int row, int col, float z = 0, TileColors color = TileColors.None )
	{
		GameObject prefab = instance.GetBoardObjectPrefab(boType, color);
		GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		BoardObject bo = obj.GetComponent<BoardObject>();
		// The object is parented to tileRoot before localPosition is set, so the board coordinates
		// are relative to that root.
		bo.transform.parent = instance.tileRoot;
		bo.transform.localScale = Vector3.one;
		bo.transform.localPosition = board.GetLocalPos( row, col, z );
		return bo;
	}

	public static BoardObject SpawnBoardBackObject( Transform backRoot, Type boType, int row, int col, bool even_rows, bool even_cols, float z = 0 )
	{
		GameObject prefab = instance.GetBoardObjectPrefab(boType, TileColors.None);
		GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		BoardObject bo = obj.GetComponent<BoardObject>();
		bo.transform.parent = backRoot;
		bo.transform.localScale = Vector3.one;
		// These offsets shift the back object's cell index, and integer division truncates. With
		// Cols 6 and even_cols true the offset is -(8-6+0)/2 = -1; with Cols 7 and even_cols false
		// it is -(8-7+1)/2 = -1.
		int delta_col = - (8 - board.Cols + (even_cols? 0 : 1)) / 2; 
		int delta_row = - (8 - board.ActiveRows + (even_rows? 0 : 1)) / 2;
		bo.transform.localPosition = board.GetLocalPos(delta_row + row, delta_col + col, z );
		return bo;
	}
	
	public void OnDestroy()
	{
		board = null;
		tileRoot = null;
		tilePrefabs.Clear();
		tilePrefabs = null;
		instance = null;
	}
}

/*
 * Builds a pool of tile types for each board column from a level rule string, then draws random
 * tiles from those pools. generateTilePool parses the string into spawnedPoolMatrix and records
 * the colors it saw in possibleColors. The getters sample a column's list uniformly, so a type
 * listed twice is drawn twice as often. clearTilePool empties both lists and is expected before a
 * new pool is generated.
 */
using UnityEngine;


using System.Collections.Generic;


public class TileSpawner {


	private static Dictionary<string,int> cox;

	//This is the generated pool matrix
	private List<List<TileTypes>> spawnedPoolMatrix = new List< List<TileTypes>>();
	private List<TileColors> possibleColors = new List<TileColors>();

	public enum TileTypes  {
		Orange = 0,
		White,
		Red,
		Purple,
		Green,
		Blue,
		Blink = 28,
		Pumpkin,
		MysteryTileOrange,
		MysteryTileWhite,
		MysteryTileRed,
		MysteryTilePurple,
		MysteryTileGreen,
		MysteryTileBlue,
		
		Invalid = 99
	}
	
	public TileTypes getNormalTileAt(int colNum){
		if (colNum < 0 || colNum >= spawnedPoolMatrix.Count){
			Debug.LogError( "TileSpawner: Requested tile column is not inside the ["+ 0 + ", " + (spawnedPoolMatrix.Count-1) + "] interval");
			return TileTypes.Invalid;

		}else{
			// UnityEngine.Random.Range with int arguments excludes the upper bound, so d is always
			// a valid index into the column list.
			int d = UnityEngine.Random.Range(0,spawnedPoolMatrix[colNum].Count);
			// Redraws until it gets a type below 28, the value of Blink. By the enum order this
			// excludes Blink, Pumpkin and every mystery tile.
			while ((int)spawnedPoolMatrix[colNum][d]>=28){
				d = UnityEngine.Random.Range(0,spawnedPoolMatrix[colNum].Count);
			}
			return spawnedPoolMatrix[colNum][d];
		}
	}

	public TileTypes getTileAt(int colNum){
		if (colNum < 0 || colNum >= spawnedPoolMatrix.Count){
			Debug.LogError( "TileSpawner: Requested tile column is not inside the ["+ 0 + ", " + (spawnedPoolMatrix.Count-1) + "] interval");
			return TileTypes.Invalid;
			
		}else{
			int d = UnityEngine.Random.Range(0,spawnedPoolMatrix[colNum].Count);
			return spawnedPoolMatrix[colNum][d];
		}
	}


	public int GetTileCount(int colNum){
		return spawnedPoolMatrix[colNum].Count;
	}

	/// <summary>
	/// Counts distinct tile types across all columns, so special types and White are counted along
	/// with the colored ones.
	/// </summary>
	public int GetNumColorsUsed()
	{
		List<TileTypes> tileTypes = new List<TileTypes>();
		foreach( List<TileTypes> colPool in spawnedPoolMatrix ) {
			foreach( TileTypes type in colPool ) {
				if ( !tileTypes.Contains( type ) )
				{
					tileTypes.Add( type );
				}
			}
		}
		return tileTypes.Count;
	}
	
	public void clearTilePool(){
		foreach (List<TileTypes> colPool in spawnedPoolMatrix){
			colPool.Clear();
		}
		spawnedPoolMatrix.Clear();
		possibleColors.Clear();
	}

	/// <summary>
	/// Columns are separated by '|' and tokens within a column by '.'. For colNum 2, "A|R.R.G"
	/// gives column 0 all six basic types and column 1 Red, Red, Green, so Red comes up two times
	/// in three in that column.
	/// </summary>
	public void generateTilePool(int colNum, string ruleString, string fileName ){
		string[] colTileArrs = ruleString.Split('|');
		possibleColors.Clear();
		if (colTileArrs.Length != colNum){
			Debug.LogError( " ["+ fileName +"]  TileSpawner: rule string has an incorrect number of rules. More or less than the actual board column number.");
			
		}else{
			for (int i=0; i<colTileArrs.Length; i++){
				// Tokens are added at index i, which assumes the matrix starts empty. Without
				// clearTilePool first, new lists are appended after the old ones while the tokens
				// go into the old lists.
				spawnedPoolMatrix.Add(new List<TileTypes>());
				foreach ( string val in colTileArrs[i].Split('.')) {

					switch (val)
					{
					case "A":
						spawnedPoolMatrix[i].Add(TileTypes.Orange);
						spawnedPoolMatrix[i].Add(TileTypes.White);
						spawnedPoolMatrix[i].Add(TileTypes.Red);
						spawnedPoolMatrix[i].Add(TileTypes.Purple);
						spawnedPoolMatrix[i].Add(TileTypes.Green);
						spawnedPoolMatrix[i].Add(TileTypes.Blue);
						// White goes into the pool but never into possibleColors, either here or
						// for "W".
						if ( !possibleColors.Contains( TileColors.Blue ) )
							possibleColors.Add (TileColors.Blue);
						if ( !possibleColors.Contains( TileColors.Green ) )
							possibleColors.Add (TileColors.Green);
						if ( !possibleColors.Contains( TileColors.Orange ) )
							possibleColors.Add (TileColors.Orange);
						if ( !possibleColors.Contains( TileColors.Purple ) )
							possibleColors.Add (TileColors.Purple);
						if ( !possibleColors.Contains( TileColors.Red ) )
							possibleColors.Add (TileColors.Red);
						break;
						
					case "O":
						spawnedPoolMatrix[i].Add(TileTypes.Orange);
						if ( !possibleColors.Contains( TileColors.Orange ) )
							possibleColors.Add (TileColors.Orange);
						break;
					case "W":
						spawnedPoolMatrix[i].Add(TileTypes.White);
						break;
					case "R":
						spawnedPoolMatrix[i].Add(TileTypes.Red);
						if ( !possibleColors.Contains( TileColors.Red ) )
							possibleColors.Add (TileColors.Red);
						break;
					case "P":
						spawnedPoolMatrix[i].Add(TileTypes.Purple);
						if ( !possibleColors.Contains( TileColors.Purple ) )
							possibleColors.Add (TileColors.Purple);
						break;
					case "G":
						spawnedPoolMatrix[i].Add(TileTypes.Green);
						if ( !possibleColors.Contains( TileColors.Green ) )
							possibleColors.Add (TileColors.Green);
						break;
					case "B":
						spawnedPoolMatrix[i].Add(TileTypes.Blue);
						if ( !possibleColors.Contains( TileColors.Blue ) )
							possibleColors.Add (TileColors.Blue);
						break;

						//Special case
					case "K":
						spawnedPoolMatrix[i].Add(TileTypes.Blink);
						break;
						
					case "D":
						spawnedPoolMatrix[i].Add(TileTypes.Pumpkin);
						break;
						
						
						// loot box cases
						
					case "MO":
						spawnedPoolMatrix[i].Add(TileTypes.MysteryTileOrange);
						break;
					case "MR":
						spawnedPoolMatrix[i].Add(TileTypes.MysteryTileRed);
						break;
					case "MP":
						spawnedPoolMatrix[i].Add(TileTypes.MysteryTilePurple);
						break;
					case "MG":
						spawnedPoolMatrix[i].Add(TileTypes.MysteryTileGreen);
						break;
					case "MB":
						spawnedPoolMatrix[i].Add(TileTypes.MysteryTileBlue);
						break;	
						
					default:
						// An unknown token is logged with a one-based column number and otherwise
						// skipped.
						Debug.LogError(" ["+ fileName +"]  TileSpawner: rule string has an incorrect format on column: "+ (i+1) );
						
						break;
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Starts at a random index, scans to the end, then wraps from 0, returning the first color
	/// that differs from forbiddenColor. With [Blue, Green, Red], index 2 and Red forbidden, it
	/// returns Blue. The color just after the forbidden one therefore has a doubled chance, and if
	/// every entry equals forbiddenColor, the entry at the random index is returned.
	/// </summary>
	public TileColors GetRandomColor( TileColors forbiddenColor ) {
		int randomIndex = UnityEngine.Random.Range(0,possibleColors.Count);
		int i = randomIndex;
		for (; i<possibleColors.Count; ++i) {
			if ( possibleColors[i] != forbiddenColor )
				return possibleColors[i];
		}
		i = 0;
		for (; i<randomIndex; ++i) {
			if ( possibleColors[i] != forbiddenColor )
				return possibleColors[i];
		}
		return possibleColors[randomIndex];
	}
}

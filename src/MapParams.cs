/*
 * Serializable map settings: zoom limits, current zoom and sensitivity, map size and two offsets.
 */
using UnityEngine;

[System.Serializable]
public class MapParams
{
	public float zoomMin;
	public float zoomMax;
	public float zoomLevel;
	public float zoomSensitivity;

	public float mapWidth;
	public float mapHeight;

	public float chapterLevelsOffset;
	[Space]
	public float backGroundOffset;
}

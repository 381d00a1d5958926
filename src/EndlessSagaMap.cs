/*
 * Scales and positions a 2D map object so it always covers the main orthographic camera's view,
 * and lets the player pan it with drag and inertia and zoom it with pinch events. Awake loads the
 * map size and zoom limits from a downloaded JSON file or a bundled resource, calls DoScale, then
 * subscribes to screen-size events that call it again. DoScale caches the screen size and
 * orientation, recomputes scale and pan bounds only when they change, and stores those bounds for
 * Reposition, which every move passes through. Callers must call UpdateSagaMap each frame to
 * handle input.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessSagaMap : MonoBehaviour
{
	public float zoomMin;
	public float zoomMax;
	/// <summary>
	/// Multiplier on the cover scale computed in DoScale, so 1 makes the map exactly cover the view
	/// along its tighter axis.
	/// </summary>
	public float zoomLevel;
	public float zoomSensitivity;
	
	ScreenOrientation oldOrientation;
	/// <summary>
	/// A value of -1 forces the next DoScale to recompute and skips its aspect-ratio zoom reset.
	/// </summary>
	int oldScreenWidth = -1;
	int oldScreenHeight = -1;

	public float mapWidth;
	public float mapHeight;

	public float chapterLevelsOffset;
	public float backGroundOffset;

	public float ZoomMin
	{
		get { return zoomMin; }
		set { zoomMin = value; }
	}
    public float ZoomMax
    {
		get { return zoomMax; }
		set { zoomMax = value; }
    }
    public float ZoomSensitivity
    {
		get { return zoomSensitivity; }
		set { zoomSensitivity = value; }
    }
    public float MapWidth
    {
		get { return mapWidth; }
		set { mapWidth = value; }
    }
    public float MapHeight
    {
		get { return mapHeight; }
		set { mapHeight = value; }
    }
    public float ChapterLevelsOffset
    {
		get { return chapterLevelsOffset; }
		set { chapterLevelsOffset = value; }
    }
    public float BackGroundOffset
    {
		get { return backGroundOffset; }
		set { backGroundOffset = value; }
	}

	public void DoScale()
	{
		if (oldOrientation != Screen.orientation || oldScreenWidth != Screen.width || oldScreenHeight != Screen.height)
		{
			float cameraHeight = Camera.main.orthographicSize * 2.0f;
			float cameraWidth = cameraHeight / Screen.height * Screen.width;
			// Max of the two ratios makes the map cover both axes; e.g. orthographicSize 5 on
			// 1080x1920 gives a 5.625x10 view, and a 20x40 map gets max(0.28125, 0.25) = 0.28125.
			float miniScale = Mathf.Max(cameraWidth / mapWidth, cameraHeight / mapHeight);
			
			if (oldScreenWidth > 0 && oldScreenHeight > 0) {
				float old_scr_ratio = (float)oldScreenWidth / (float)oldScreenHeight;
				float new_scr_ratio = (float)Screen.width / (float)Screen.height;
				
				// A new aspect ratio resets the zoom to zoomMin; a plain resize at the same ratio
				// keeps it.
				if (old_scr_ratio != new_scr_ratio) {
					zoomLevel = zoomMin;
				}
			}

			transform.localScale = new Vector3(miniScale * zoomLevel, miniScale * zoomLevel, miniScale * zoomLevel);


			// Determine current extents of mapHandler
			// Extents are in world coordinates, so take current screen size into account
			Vector2 mapHalfs = Vector2.Scale(new Vector2(mapWidth, mapHeight), transform.lossyScale) / 2.0f;

			Vector2 screenSizePixels = new Vector2(Screen.width, Screen.height);

			// Screen pixel (0,0) is the bottom-left, so this bound is bottom-left plus half the
			// map and the next is top-right minus half; treating position as the map's centre,
			// clamping between them keeps the map's edges outside the view.
			camTopLeft = (Vector2)Camera.main.ScreenToWorldPoint(Vector3.zero) + mapHalfs;
			camBottomRight = (Vector2)Camera.main.ScreenToWorldPoint(screenSizePixels) - mapHalfs;
			screenCenter = (Vector2)Camera.main.ScreenToWorldPoint(screenSizePixels / 2);

			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
			oldOrientation = Screen.orientation;

			// Re-clamps the current position against the new bounds.
			Reposition(transform.position);
		}
	}

	public void OnScreenSizeChanged(int w, int h)
	{
		DoScale();
	}

	public void OnScreenSizeChangedSecondary(int w, int h)
	{
		// Clearing the cache forces a rescale even when the size matches.
		oldScreenWidth = oldScreenHeight = -1;
		DoScale();
	}
	
	void Awake()
	{
		zoomLevel = GlobalVars.mapZoom;
        string filepath = OnlineContentServerManager.Instance.endlessSagaDataServerManager.GetFilePath("EndlessSagaMapParams.json");

        string endlessSagaMapData = string.Empty;

        if (filepath == string.Empty)
        {
            filepath = "EndlessSagaMapParams";
            TextAsset tx_texts = Resources.Load(filepath) as TextAsset;
            endlessSagaMapData = tx_texts.text;
        }
        else
        {
            endlessSagaMapData = StorageUtility.FileReadAllText(filepath);
        }

		// On empty data, Awake returns before scaling and subscribing to screen-size events.
		if (endlessSagaMapData == string.Empty)
		{
			Debug.Log("Cannot load texts for Endless Saga from file " + filepath);
			return;
		}

		var mapParamList = JsonHelper.FromJson<MapParams>(endlessSagaMapData);
		// Each entry overwrites the previous one, so the last entry in the list wins.
		foreach (var mapParams in mapParamList)
		{
			ZoomMin = mapParams.zoomMin;
			ZoomMax = mapParams.zoomMax;
			ZoomSensitivity = mapParams.zoomSensitivity;
			MapWidth = mapParams.mapWidth;
			MapHeight = mapParams.mapHeight;
            ChapterLevelsOffset = mapParams.chapterLevelsOffset;
            BackGroundOffset = mapParams.backGroundOffset;
		}

        DoScale();

        Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged += OnScreenSizeChanged;
		Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary += OnScreenSizeChangedSecondary;
	}
	
	// Use this for initialization
	void Start()
	{
		Locale.SetFonts(gameObject);
	}
	
	public void UpdateSagaMap()
	{
		UpdateZoom();
		UpdateDrag();
	}
	
	#region Drag
	Vector3 lastTouchPos;
	Vector3 firstTouchPos;
	float firstTouchMoment;
	
	Vector2 camTopLeft;
	Vector2 camBottomRight;
	Vector2 screenCenter;

	Vector3 inertia = Vector3.zero;

	void UpdateDrag()
	{
		UIInputEvent downEvent = Singleton<UIInputManager>.Instance.GetDownEvent();

		if (downEvent != null)
		{
			lastTouchPos = Camera.main.ScreenToWorldPoint(downEvent.position);

			if (!Singleton<UIInputManager>.Instance.MustIgnoreEvent(downEvent))
			{
				firstTouchPos = downEvent.position;
				firstTouchMoment = Time.timeSinceLevelLoad;
			}
		}
		else
		{
			UIInputEvent dragEvent = Singleton<UIInputManager>.Instance.GetDragEvent();

			if (dragEvent != null)
			{
				// Delta is measured in world units, so the point under the finger follows it.
				Vector3 delta = Camera.main.ScreenToWorldPoint(dragEvent.position) - lastTouchPos;
				lastTouchPos = Camera.main.ScreenToWorldPoint(dragEvent.position);

				inertia = delta;

				Reposition(transform.position + delta);

				Singleton<UIInputManager>.Instance.ConsumeEvent(dragEvent);
			}
			else
			{
				// Without a drag the last delta decays by 10% per call, e.g. 1.0, 0.9, 0.81;
				// Unity's approximate Vector3 comparison eventually reads it as zero and stops.
				inertia = inertia * 0.9f;

				if (inertia != Vector3.zero)
				{
					Reposition(transform.position + inertia);
				}
			}
		}
	}
	#endregion

	#region Zoom
	public void UpdateZoom()
	{
		UIInputEvent zoomEvent = Singleton<UIInputManager>.Instance.GetZoomEvent();

		if (zoomEvent != null)
		{
			float zoom = zoomEvent.touchDelta.x;
			Vector2 pos = (Vector2)zoomEvent.position;

			Vector2 oldZoomCenter = (Vector2)Camera.main.ScreenToWorldPoint(pos) - screenCenter;
			float oldZoomLevel = zoomLevel;

			// Zoom input only changes the level in portrait, though the rescale below always runs.
			if (Screen.width < Screen.height) {
				zoomLevel = Mathf.Clamp (zoomLevel + zoom * zoomSensitivity, zoomMin, zoomMax);
			}
		
			oldScreenWidth = oldScreenHeight = -1;
			// The zero orientation and -1 sizes force DoScale to run.
			oldOrientation = (ScreenOrientation)0;
			DoScale();

			float zoomDelta = zoomLevel / oldZoomLevel;
			// Scales the map's position about the pinch offset by the zoom ratio so the pinched
			// content stays roughly in place.
			Vector2 repos = ((Vector2)transform.position - oldZoomCenter) * zoomDelta + oldZoomCenter;

			Reposition((Vector3)repos);

			Singleton<UIInputManager>.Instance.ConsumeEvent(zoomEvent);
		}
	}
	#endregion

	void Reposition(Vector3 newPos)
	{
		newPos.x = Mathf.Clamp (newPos.x, camBottomRight.x, camTopLeft.x);
		newPos.y = Mathf.Clamp (newPos.y, camBottomRight.y, camTopLeft.y);
		newPos.z = 0;
		transform.position = newPos;
	}

	public void CenterOnPoint(Vector3 target)
	{
		// Shifts the map by screenCenter minus target so the world point target lands at screen
		// centre, subject to the clamp.
		Vector3 newPos = (Vector3)screenCenter + transform.position - target;
		Reposition(newPos);
	}

	public void Zoom(float new_zoomLevel)
	{
		// This level is not clamped to zoomMin/zoomMax.
		zoomLevel = new_zoomLevel;
		
		oldScreenWidth = oldScreenHeight = -1;
		oldOrientation = (ScreenOrientation)0;
		DoScale();
	}

	void OnDestroy() {
        // Unsubscribes only if the listener still exists.
        if (Singleton<ScreenSizeListener>.HasInstance()) {
            Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= OnScreenSizeChanged;
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary -= OnScreenSizeChangedSecondary;
        }
	}
}

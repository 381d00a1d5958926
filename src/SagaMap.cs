/*
 * Pans and zooms a map object under the main orthographic camera, scaling it so it always fills
 * the view. DoScale recomputes the scale and the allowed position range only when screen size or
 * orientation differs from the cached values, so the zoom paths reset that cache to force a
 * recompute. UpdateSagaMap runs zoom before drag. All movement goes through Reposition, which
 * clamps to the bounds DoScale last stored, so DoScale must run first, as Awake does.
 */
using UnityEngine;

public class SagaMap : MonoBehaviour
{
	public float zoomMin = 1;
	public float zoomMax = 2;
	public float zoomSensitivity = 1.0f;
	public float zoomLevel;
	// used to avoid scaling at every frame
	private int oldScreenWidth = -1;
	private int oldScreenHeight = -1;
	private ScreenOrientation oldOrientation;
	
	private Vector3 inertia = Vector3.zero;
	
	// used for dragging the map
	private Vector3 lastTouchPos;
	// used for click detection
	private Vector3 firstTouchPos;
	private float firstTouchMoment;

	const float mapWidth = 20.48f;
	const float mapHeight = 40.96f;
	
	private Vector2 camTopLeft;
	private Vector2 camBottomRight;
	private Vector2 screenCenter;
	
	public SpriteRenderer topImage;
	public SpriteRenderer bottomImage;
	public SpriteRenderer transitionTopImage;
	public SpriteRenderer transitionBottomImage;
	public Sprite originalTopSprite;
	public Sprite originalBottomSprite;
	public TutorialMask tutorialMask;
	public GameObject FGMArrow;

	public void DoScale()
	{
		if( oldOrientation != Screen.orientation || oldScreenWidth != Screen.width || oldScreenHeight != Screen.height )
		{
			// scale both the background and all sprites on the map
			float camH		= Camera.main.orthographicSize * 2;
			float camW 		= camH / Screen.height * Screen.width;
			// Taking the larger ratio makes the map cover both axes: with camH 10 and camW 6,
			// 6/20.48 ≈ 0.293 beats 10/40.96 ≈ 0.244, so the map is 12 units tall and overflows
			// vertically.
			float scale 	= Mathf.Max( camW / mapWidth, camH / mapHeight );
			// A cached size of -1 marks a first or forced run, so the aspect test is skipped and
			// the current zoomLevel survives; only a real aspect change resets zoom to zoomMin.
			if( oldScreenWidth > 0 && oldScreenHeight > 0 )
			{
				float oldAspect = (float)oldScreenWidth / (float)oldScreenHeight;
				float newAspect = (float)Screen.width / (float)Screen.height;
	
				if ( oldAspect != newAspect)
				{
					zoomLevel = zoomMin;
				}			
			}

			transform.localScale = new Vector3( scale * zoomLevel, scale * zoomLevel, scale * zoomLevel );
			
			// make sure the camera is always inside the map (cam top left can't be higher than mapTopLeft + camSize * mapScale / 2)	
			Vector2 realCamSize = Vector2.Scale( new Vector2( mapWidth, mapHeight ), transform.lossyScale ) / 2.0f; 
			Vector2 resolution	= new Vector2( Screen.width, Screen.height );
			// Screen bottom-left plus half the scaled map size is the largest position allowed,
			// and screen top-right minus it is the smallest, so an edge of the map never moves
			// inside the view.
			camTopLeft      	= ( Vector2 )Camera.main.ScreenToWorldPoint( Vector3.zero ) + realCamSize;
			camBottomRight  	= ( Vector2 )Camera.main.ScreenToWorldPoint( ( Vector3 )resolution ) - realCamSize;
			screenCenter    	= ( Vector2 )Camera.main.ScreenToWorldPoint( ( Vector3 )( resolution / 2.0f ) );
			
			oldScreenWidth  = Screen.width;
			oldScreenHeight = Screen.height;
			oldOrientation  = Screen.orientation;
			// Re-clamps the current position against the freshly computed bounds.
			Reposition( transform.position );

			if(tutorialMask!= null && tutorialMask.gameObject.activeInHierarchy)
				tutorialMask.ScaleToScreen(false);
		}
	}	

	public void OnScreenSizeChanged(int w, int h)
	{
		DoScale();
	}

	public void OnScreenSizeChangedSecondary(int w, int h)
	{
		// Clearing the cache forces a full rescale even when the size looks unchanged.
		oldScreenWidth  = oldScreenHeight = -1;
		DoScale();
	}
	
	void Awake()
	{
		zoomLevel = GlobalVars.mapZoom;
		DoScale();
		Reposition( Vector3.zero );
		ScreenSizeListener.Instance.OnScreenSizeChanged 			+= this.OnScreenSizeChanged;
		ScreenSizeListener.Instance.OnScreenSizeChangedSecondary 	+= this.OnScreenSizeChangedSecondary;
	}

	void Start()
	{
		Locale.SetFonts(gameObject);
	}
	
	public void UpdateSagaMap()
	{
		UpdateZoom();
		UpdateDrag();
	}
	
	
	void UpdateDrag()
	{
		UIInputEvent eventData = UIInputManager.Instance.GetDownEvent();
		if( eventData != null )
		{
			// Stored for every press, ignored or not, so the next drag measures its delta from the
			// press point.
			lastTouchPos = Camera.main.ScreenToWorldPoint( eventData.position );
			if( !UIInputManager.Instance.MustIgnoreEvent( eventData ) )
			{
				firstTouchPos    	= eventData.position;
				firstTouchMoment   	= Time.timeSinceLevelLoad;
			}
		}
		else
		{
			eventData = UIInputManager.Instance.GetDragEvent();
			if( eventData != null )
			{
				Vector3 delta = Camera.main.ScreenToWorldPoint( eventData.position ) - lastTouchPos;
				lastTouchPos  = Camera.main.ScreenToWorldPoint( eventData.position );
				// The last drag step becomes the starting velocity for coasting once the drag
				// ends.
				inertia 	  = delta;
				Reposition( transform.position + delta );
				UIInputManager.Instance.ConsumeEvent( eventData );
			}
			else
			{
				// Decays by 10% per call: a step of 1 shrinks to about 0.35 after ten calls.
				inertia = inertia * 0.9f;
				if( inertia != Vector3.zero )
				{
					Reposition( transform.position + inertia );
				}
			}
		}
	}	
	
	public void UpdateZoom()
	{
		UIInputEvent eventData = UIInputManager.Instance.GetZoomEvent();
		if( eventData != null )
		{
			float delta = eventData.touchDelta.x;	
			Vector2 midTouch = eventData.position;
			Vector2 midTouchInWorld   = ( Vector2 )(Camera.main.ScreenToWorldPoint( ( Vector3 )midTouch ));
			Vector2 screenOffset	  = midTouchInWorld - screenCenter;
			
			float oldZoom = zoomLevel;
			zoomLevel = Mathf.Clamp( zoomLevel + delta * zoomSensitivity, zoomMin, zoomMax );
			// Clearing the cache makes DoScale rescale now, and its aspect check is skipped so the
			// new zoomLevel is kept.
			oldScreenWidth = oldScreenHeight = -1;
			oldOrientation = ( ScreenOrientation )0;
			DoScale();
			float zoomFactor = zoomLevel / oldZoom;
			
			// fine tuning
			// this has been worked out with tests and adjustments
			// unity should provide a much simpler way to do this

			Vector2 newPos = ( ( Vector2 ) transform.position - screenOffset ) * zoomFactor + screenOffset;	
			// Scales the map's offset from the pinch point by zoomFactor: position (0,0), offset
			// (2,0) and factor 2 give (-2,0).
			Reposition( ( Vector3 ) newPos );
			
			UIInputManager.Instance.ConsumeEvent( eventData );
		}
	}

	void Reposition( Vector3 newPos )
	{
		newPos.x = Mathf.Clamp( newPos.x, camBottomRight.x, camTopLeft.x );
		newPos.y = Mathf.Clamp( newPos.y, camBottomRight.y, camTopLeft.y );
		// The map stays on the z = 0 plane whatever the input.
		newPos.z = 0;
		transform.position = newPos;
	}
	
	public void CenterOnPoint( Vector3 target )
	{
		// Shifts the map by screenCenter minus target; near the map edges the clamp can stop the
		// target short of the centre.
		Vector3 newPos = ( Vector3 )screenCenter + transform.position - target;
		Reposition( newPos );
	}

	public void Zoom(float new_zoomLevel)
	{
		// Unlike UpdateZoom, this value is not clamped to zoomMin and zoomMax.
		zoomLevel = new_zoomLevel;

		oldScreenWidth  = oldScreenHeight = -1;
		oldOrientation = (ScreenOrientation)0;
		DoScale();
	}

	void OnDestroy()
	{
		// Unsubscribes only when the listener still exists.
		if( ScreenSizeListener.HasInstance() )
		{
			ScreenSizeListener.Instance.OnScreenSizeChanged 			-= this.OnScreenSizeChanged;
			ScreenSizeListener.Instance.OnScreenSizeChangedSecondary 	-= this.OnScreenSizeChangedSecondary;
		}

		topImage = null;
		bottomImage = null;
	}

}

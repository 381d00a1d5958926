/*
 * Performs the same fit-to-camera scaling as a per-frame scaler, but runs it only on start and
 * when the screen size listener raises the event that rescaleLevel selects, primary or secondary.
 * Awake subscribes and OnDestroy unsubscribes using rescaleLevel, so changing it in between would
 * remove the handler from the wrong event.
 */
using UnityEngine;

public class ScaleToScreenOnEvent : MonoBehaviour
{
	public ScreenSizeListener.RescaleLevel rescaleLevel = ScreenSizeListener.RescaleLevel.PRIMARY;
	private int oldScreenWidth = -1;
	private int oldScreenHeight = -1;

	private void Start()
	{
		DoScale();
	}
	
	public void DoScale()
	{
		// The cached size makes repeated events for an unchanged screen do nothing, and the -1
		// starting values make the first call always scale.
		if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height)
		{
			float desiredScaleX;
			float desiredScaleY;
			
			if (Screen.width > Screen.height)
			{
				desiredScaleX = 20.48f;
				desiredScaleY = 15.36f;
			}
			else
			{
				desiredScaleX = 15.36f;
				desiredScaleY = 20.48f;
			}
			
			float height = Camera.main.orthographicSize * 2.0f;
			float width = height / Screen.height * Screen.width;
			
            
			float scaleX = width / desiredScaleX;
			float scaleY = height / desiredScaleY;
			// Example: orthographicSize 5 on 1920x1080 gives height 10 and width about 17.78, so
			// scaleX is about 0.87 and scaleY about 0.65, and the smaller value, 0.65, is used.
			float scale = scaleX < scaleY ? scaleX : scaleY;
			transform.localScale = new Vector3(scale, scale, 1);
            
			
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
	}

	private void OnScreenSizeChanged(int w, int h)
	{
		DoScale();
	}

	private void Awake()
	{
		if (rescaleLevel == ScreenSizeListener.RescaleLevel.PRIMARY) 
		{
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged += OnScreenSizeChanged;
		} 
		else
		{
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary += OnScreenSizeChanged;
		}
	}

	private void OnDestroy()
	{
		// Unsubscribes only when a listener instance still exists.
		if (Singleton<ScreenSizeListener>.HasInstance())
		{
			if (rescaleLevel == ScreenSizeListener.RescaleLevel.PRIMARY) 
			{
				Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= OnScreenSizeChanged;
			}
			else
			{
				Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary -= OnScreenSizeChanged;
			}
		}
	}
}

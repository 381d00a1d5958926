/*
 * Shows its game object only while the screen's width divided by height exceeds minimumAspect,
 * rechecking each time the screen size changes.
 */
using UnityEngine;

public class HideByAspect : MonoBehaviour 
{
	public float minimumAspect = 1f;

	void Awake()
	{
		Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged += OnScreenSizeChanged;
	}

	private void OnDestroy()
	{
		if(Singleton<ScreenSizeListener>.HasInstance())
		{
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= OnScreenSizeChanged;
		}	
	}

	public void OnScreenSizeChanged(int w, int h)
	{
		float aspect = (float)w / (float)h;

		// A 1920x1080 screen gives about 1.78, above the default 1, so it stays active.
		gameObject.SetActive(aspect > minimumAspect);
	}
}

using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Persists across scene loads and reports size changes in two passes: primary listeners in the
/// same frame, secondary ones at the end of that frame.
/// </summary>
public class ScreenSizeListener : Singleton<ScreenSizeListener>
{
    public enum RescaleLevel
    {
        PRIMARY,
        SECONDARY
    }
    public delegate void OnScreenSizeChangedDelegate(int w, int h);
    public delegate void OnScreenSizeChangedSecondaryDelegate(int w, int h);
    public event OnScreenSizeChangedDelegate OnScreenSizeChanged;
    public event OnScreenSizeChangedSecondaryDelegate OnScreenSizeChangedSecondary;

    private int screenWidth;
    private int screenHeight;
    private ScreenOrientation lastScreenOrientation;
    private bool bInited;

    void Awake()
    {
        // Kept alive across scene loads so listeners stay subscribed.
        DontDestroyOnLoad(gameObject);
        bInited = false;

        //This acquires a java class so we can call its methods. 
        // In this case we are getting the current jar or UnityPlayerNativeActivity
        AndroidJavaClass jc = new AndroidJavaClass("com.prime31.UnityPlayerNativeActivity");

        //if the jar or class is available
        if (jc != null)
        {
            //We call the UnityPlayerNativeActivity for a message
            //We pass in no extra arguments to the jar
            jc.CallStatic("notifyUnityLockRotation");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Size changes always fire, so the first Update fires because the stored size starts at
        // zero. Orientation changes count only after HandleLockRotation has run.
        if ((bInited && (lastScreenOrientation != Screen.orientation)) ||
            (screenWidth != Screen.width) || (screenHeight != Screen.height))
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            lastScreenOrientation = Screen.orientation;
            if (OnScreenSizeChanged != null)
                OnScreenSizeChanged(screenWidth, screenHeight);
            // Secondary listeners wait until the end of the frame, so they run after every primary
            // listener has reacted.
            StartCoroutine(SecondaryCall());
        }
    }

    IEnumerator SecondaryCall()
    {
        yield return new WaitForEndOfFrame();

        if (OnScreenSizeChangedSecondary != null)
            OnScreenSizeChangedSecondary(screenWidth, screenHeight);
    }

    /// <summary>
    /// The argument is ignored.
    /// </summary>
    public void closeGame(string dummy)
    {
        Application.Quit();
    }

    public void HandleLockRotation(string isRotationEnabled)
    {
        Debug.Log("ScreenSizeListener HandleLockRotation " + isRotationEnabled);

        // "0" locks to the current shape: wider than tall gives LandscapeLeft, otherwise Portrait.
        // Any other value allows auto rotation.
        if (isRotationEnabled.Equals("0"))
        {
            if (Screen.width > Screen.height)
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            else
                Screen.orientation = ScreenOrientation.Portrait;
            lastScreenOrientation = Screen.orientation;
        }
        else
        {
            lastScreenOrientation = Screen.orientation;
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        // Stores the state after this call so the next Update compares against it.
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        lastScreenOrientation = Screen.orientation;
        bInited = true;

    }

    /// <summary>
    /// Runs only on resume, not on pause.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (!paused)
        {

            //This acquires a java class so we can call its methods. 
            // In this case we are getting the current jar or UnityPlayerNativeActivity
            AndroidJavaClass jc = new AndroidJavaClass("com.prime31.UnityPlayerNativeActivity");

            //if the jar or class is available
            if (jc != null)
            {
                //We call the UnityPlayerNativeActivity for a message
                //We pass in no extra arguments to the jar
                jc.CallStatic("tryEnableImmersiveMode");
            }
        }
    }
}

/*
 * Shows an averaged frame rate on a TextMesh, refreshed every updateInterval seconds and colored
 * by threshold; the object survives scene loads.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    
    float accum = 0; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    float timeleft; // Left time for current interval
    public float updateInterval = 0.5f;
    public float yellowWarning = 20f;
    public float redWarning = 15;
    TextMesh fpsText;



    // Use this for initialization
    void Start ()
    {
        fpsText = GetComponent<TextMesh>();
        // Without a TextMesh the component disables itself, so Update never runs.
        if( !fpsText )
        {
            Debug.Log("FPSDisplay needs a TextMesh component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
        DontDestroyOnLoad(gameObject);
    }
	
    // Update is called once per frame
    void Update ()
    {
        timeleft -= Time.deltaTime;
        // Each frame adds its instantaneous rate scaled by timeScale; dividing by the frame count
        // later gives the mean of those rates over the interval.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;

        if( timeleft <= 0.0 )
        {
            float fps = accum / frames;
            string format = string.Format("{0:F2} FPS",fps);
            fpsText.text = format;

            // With the defaults, 14 FPS shows red, 18 shows yellow, and 20 or more shows green.
            if(fps < redWarning)
            {
                fpsText.color = Color.red;
            }
            else if(fps < yellowWarning)
            {
                fpsText.color = Color.yellow;
            }
            else
            {
                fpsText.color = Color.green;
            }


            timeleft = updateInterval;
            accum = 0;
            frames = 0;
        } 
    }
}

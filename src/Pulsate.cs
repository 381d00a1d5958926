/*
 * Makes the object pulse in scale: every 2 × duration seconds Update starts a coroutine that
 * tweens the scale to base × scaling over duration, then back over another duration. A scaling of
 * 1 stops the pulses and lets the base follow the current scale, and SetScaling changes the factor
 * after an optional delay.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class Pulsate : MonoBehaviour
{
    private Vector3 initialScale;

    public float scaling = 1f;

    public float duration = .5f;

    /// <summary>
    /// Starts far above 2 × duration so the first Update already meets the threshold and pulses at
    /// once.
    /// </summary>
    float timer = 1000.0f;

    // Use this for initialization
    void Start()
    {
        initialScale = transform.localScale;
    }
    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= 2f * duration && scaling !=1f )
        {
            StartCoroutine(_DoPulsate());

            
            timer = 0.0f;
        }

        if(scaling==1f)
        {
            initialScale = this.transform.localScale;
        }
    }

    IEnumerator _DoPulsate()
    {
        Vector3 baseScale = initialScale;
        LeanTween.scale(gameObject, baseScale * scaling, duration);
        yield return new WaitForSeconds(duration);
        LeanTween.scale(gameObject, baseScale, duration);

    }

    IEnumerator _SetScaling(float s, float delay=0f)
    {
        yield return new WaitForSeconds(delay);
        this.scaling = s;
        initialScale = this.transform.localScale;
        timer = 10000.0f;
    }

    public void SetScaling(float s, float delay = 0f)
    {
        StartCoroutine(_SetScaling(s, delay));

    }
}

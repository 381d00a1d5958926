/*
 * Displays the user's fairy dust count and animates it toward the stored total. With sync on, the
 * text jumps straight to the total. Otherwise Update counts toward it in timed steps and pulses
 * the bag's scale while dust is added. ActivateTutorial and StopTutorial toggle the arrow, the
 * glow and the Animator.
 */
using UnityEngine;

public class DustContainer : MonoBehaviour
{
    public TextMesh text;
    public GameObject button;
    public GameObject bag;

    float button_scale;
    float bag_scale;
    float targetScale;

    public bool sync = true;

    float timer;
    public float delay = 4;
    public float updateInterval = 0.2f;

    float dust;
    float dustToAdd;
    float dustPerStep;
    

	// Use this for initialization
    void Start()
    {
        dust = UserData.Instance.GetFairyDust();
        text.text = dust.ToString();

        button_scale = button.transform.localScale.x;
        bag_scale = bag.transform.localScale.x;
        
        ResetTargetScale();
    }

    void ResetTargetScale()
    {
        targetScale = bag_scale;
    }

    // Update is called once per frame
    void Update()
    {
        // Scale bag gradually
        float s = bag.transform.localScale.x;
        // The bag eases toward targetScale while targetScale itself eases back to the resting
        // scale, so each bump decays into a short pulse.
        s = Mathf.Lerp(s,targetScale,Time.deltaTime * 6);
        bag.transform.localScale = Vector3.one * s;

        targetScale = Mathf.Lerp(targetScale,bag_scale,Time.deltaTime * 3);
        
        int dust_total = UserData.Instance.GetFairyDust();

        if((int)dust != dust_total)
        {
            if (sync)
            {
                dust = dust_total;
                text.text = dust.ToString();
            }
            else
            {
                if (dustToAdd == 0)
                {
                    dustToAdd = dust_total - dust;
                    // A run's step is fixed at a tenth of the gap when the run starts: going from
                    // 100 to 125 gives 2.5 per tick over ten ticks. Gaps under 10 round the step
                    // to plus or minus 1, so going from 100 to 105 takes five ticks.
                    dustPerStep = dustToAdd / 10;

                    if (Mathf.Abs(dustPerStep) < 1)
                    {
                        dustPerStep = Mathf.Sign(dustPerStep);
                    }
                }

                timer += Time.deltaTime;
                if (timer >= updateInterval)
                {
                    dust += dustPerStep;

                    int shownDust = (int)dust;

                    // Make sure we don't exceed the target
                    if ((dustPerStep > 0 && dust > dust_total) || (dustPerStep < 0 && dust < dust_total))
                    {
                        dust = dust_total;
                        shownDust = (int)dust;
                        text.text = shownDust.ToString();

                        return;
                    }

                    text.text = shownDust.ToString();
                    timer = 0f;

                    // When we add dust, scale bag up
                    if (dustToAdd > 0)
                    {
                        // Each adding tick raises the target by 0.2, kept between the resting
                        // scale and 1.5 times it.
                        targetScale += 0.2f;
                        targetScale = Mathf.Clamp(targetScale, bag_scale, bag_scale * 1.5f);
                    }
                }
            }
        }
        else
        {
            dustToAdd = 0;
            dust = UserData.Instance.GetFairyDust();
            timer = 0;
        }
    }

    public void ActivateTutorial()
    {
        transform.Find("Arrow").gameObject.SetActive(true);
        transform.Find("BackGlow").gameObject.SetActive(true);
        GetComponent<Animator>().enabled = true;
    }

    public void StopTutorial()
    {
        GetComponent<Animator>().enabled = false;
        transform.Find("Arrow").gameObject.SetActive(false);
        transform.Find("BackGlow").gameObject.SetActive(false);
        transform.localScale = Vector3.one;
    }
}

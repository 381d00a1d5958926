/*
 * A lives button that shows the current lives count every frame. When lives are below the maximum,
 * it also shows a countdown to the next life as mm:ss, together with a plus marker. Presses and
 * downs reach the base button only while lives are below the maximum. At full lives it shows the
 * localized full text and hides the plus.
 */
using UnityEngine;

public class LivesContainerScript : UIButton
{
    private TextMesh livesText;
    private TextMesh timerText;

	public LivesContainerScript()
	{
	}

	private void Start()
	{
		// The Circle/LivesText child is required; the timer child is optional, and timerText stays
		// null when it is absent.
		this.livesText = base.gameObject.transform.FindChild("Circle/LivesText").GetComponent<TextMesh>();
        if (base.gameObject.transform.FindChild("TimerContainer/Timer") != null)
        {
			this.timerText = base.gameObject.transform.FindChild("TimerContainer/Timer").GetComponent<TextMesh>();
        }
        else 
        {
            timerText = null;
        }
        this.UpdateLives();
	}

	public override void OnPressed()
	{
		if (UserData.Instance.GetLives() < GlobalVars.maxLives)
		{
			base.OnPressed();
		}
	}

	public override void OnDown()
	{
		if (UserData.Instance.GetLives() < GlobalVars.maxLives)
		{
			base.OnDown();
		}
	}

	private void Update()
	{
		UpdateLives();
	}

	private void UpdateLives()
	{
		this.livesText.text = "∞";
		int lives = UserData.Instance.GetLives();
		this.livesText.text = lives.ToString();
        if (this.timerText != null)
        {
            if (lives < GlobalVars.maxLives)
            {
                base.gameObject.transform.FindChild("TimerContainer").gameObject.SetActive(true);
                // The remaining seconds are clamped at 0; for example, 125 gives 2 minutes and 5
                // seconds, shown as "02:05", and 100 or more minutes show three digits.
                int lifeTime = GlobalVars.liveReplenishTimeSeconds - UserData.Instance.GetElapsedLifesSeconds();
                if (lifeTime < 0) 
                {
                    lifeTime = 0;
                }
                int minutes = lifeTime / 60;
                lifeTime -= minutes * 60;
                int seconds = lifeTime;

                string text = string.Empty;
                if (minutes < 10)
                    text += "0";
                text += minutes.ToString();
                text += ":";

                if (seconds < 10)
                    text += "0";
                text += seconds.ToString();
                this.timerText.text = text;
                base.gameObject.transform.FindChild("plus").gameObject.SetActive(true);
            }
            else
            {
                this.timerText.text = Locale.GetString("HEARTS_FULL");
                base.gameObject.transform.FindChild("plus").gameObject.SetActive(false);
            }
        }
	}
}

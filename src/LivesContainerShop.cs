/*
 * A shop version of the lives display with no button behaviour. Each frame it writes the lives
 * count and, below the maximum, an mm:ss countdown to the next life. Both text children are
 * optional, and each one is skipped when missing. At full lives the timer container is hidden
 * instead of showing a message.
 */
using UnityEngine;

public class LivesContainerShop : MonoBehaviour
{
    private TextMesh livesText;
    private TextMesh timerText;

	public LivesContainerShop()
	{
	}

	private void Start()
	{
        if (base.gameObject.transform.FindChild("Circle/LivesText") != null)
        {
		    this.livesText = base.gameObject.transform.FindChild("Circle/LivesText").GetComponent<TextMesh>();
        }
        else
        {
            livesText = null;
        }
        if (base.gameObject.transform.FindChild("TimerContainer/Timer") != null)
        {
            this.timerText = base.gameObject.transform.FindChild("TimerContainer/Timer").GetComponent<TextMesh>();
        }
        else
        {
            timerText = null;
        }
	}

    
	private void Update()
	{
		int lives = UserData.Instance.GetLives();
        if (this.livesText != null)
        {
            this.livesText.text = lives.ToString();
        }
        if (this.timerText != null)
        {
            if (lives < GlobalVars.maxLives)
            {
                base.gameObject.transform.FindChild("TimerContainer").gameObject.SetActive(true);
                // This is the same countdown as the lives button: 59 seconds left gives "00:59",
                // and an overdue life is clamped to "00:00".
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
            }
            else
            {
                // Hiding the container here pairs with re-activating it above whenever lives drop.
                base.gameObject.transform.FindChild("TimerContainer").gameObject.SetActive(false);
            }
        }
	}
}

/*
 * Runs the startup screen. Awake hides the logo, gem and butterfly sprites and forces several
 * singletons into existence, and Start loads saved data and configures services. Start then opens
 * a chain of gates: the purchase disclaimer, the age gate, then an optional wait for content
 * download. Each gate continues through a callback until StartIntroSequence runs. That method
 * launches timed coroutines that fade in the title, gems and small logo, sweep the wand across
 * with a shine, and finally show the main menu window.
 */
using System.Collections;
using UnityEngine;

public class Intro : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key; the disclaimer is skipped only when its stored value is exactly 1.
	/// </summary>
	public const string IAP_DISCLAIMER_SHOWN = "IAPDisclaimerShown";

	/// <summary>
	/// PlayerPrefs key; 0 means the age gate still has to be shown, and StartIntroSequence
	/// initializes the social manager only when the stored value is 13 or more.
	/// </summary>
	public const string AGE_GATE_SHOWN = "AgeGateShown";

	public const string ENABLE_NOTIFICATIONS = "EnablePushNotifications";

    public GameObject cyteraLogoImage;

	public GameObject logoImage;

	public GameObject shineLogoImage;

	public GameObject smallLogoImage;

	public GameObject shineSmallLogoImage;

	public GameObject[] gems;

	public GameObject[] butterflies;

	public GameObject wandTrail;

	public GameObject wand;

    public GameObject amazonGameCircleManager;

    public Kochava kochava;

    public float displayTime = 1f;

	private void Awake()
	{
		Application.targetFrameRate = GlobalVars.fpsLimit;
		MainController.Instance.Init();

		NotificationsSystem.NotificationInit();

		this.logoImage.GetComponent<SpriteRenderer>().sprite = Locale.GetTitleSprite();
		this.shineLogoImage.GetComponent<SpriteRenderer>().sprite = Locale.GetTitleSprite();
		this.smallLogoImage.GetComponent<SpriteRenderer>().sprite = Locale.GetShortTitleSprite();
		this.shineSmallLogoImage.GetComponent<SpriteRenderer>().sprite = Locale.GetShortTitleSprite();
		// The main title, the small title and the other logo start fully transparent so that
		// TitleFadeIn and SmallLogoFadeIn can fade them to alpha 1.
		this.logoImage.GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);

        cyteraLogoImage.GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
        this.smallLogoImage.GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		for (int i = 0; i < this.gems.Length; i++)
		{
			// Gems and butterflies stay opaque but inactive; GemsFadeIn activates them in pairs,
			// and the butterflies then fade out.
			this.gems[i].GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 1f);
			this.gems[i].SetActive(false);
		}
		for (int j = 0; j < this.butterflies.Length; j++)
		{
			this.butterflies[j].GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 1f);
			this.butterflies[j].SetActive(false);
		}

        Singleton<UIManager>.Instance.GetCurrentWindow();       //We need to force the UIManager to be loaded and create its singleton instance, I don't like it but this is the only way
        // This forces the screen size listener into existence the same way; GetType only gives the
        // call a target.
        Singleton<ScreenSizeListener>.Instance.GetType();
        kochava.gameObject.SetActive(true);

    }

    private void Start()
    {
        LeanTween.init(800);
        HollidaysManager.Instance.LoadHollidays();
        RewardManager.Instance.AppendRewardsFromConfig();

        // When the primary save fails to load, the backup file is tried instead.
        if (!UserData.Instance.Load("userdata.dat"))
        {
            UserData.Instance.Load("userdatab.dat");
        }

        Singleton<CloudManager>.Instance.SyncCloudData();

        wand.SetActive(false);
        // When both gates were passed earlier and nothing is blocking, StartIntroSequence runs
        // synchronously from here, before the lines below; its coroutines touch the wand trail and
        // shine logos only after their delays.
        ShowIAPConfirmation();

        this.wandTrail.GetComponent<SpriteRenderer>().GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
        this.shineLogoImage.SetActive(false);
        this.shineSmallLogoImage.SetActive(false);

        // Swrve Init
        SwrveComponent.Instance.Config.PushNotificationEnabled = true;
        SwrveComponent.Instance.Config.GCMSenderId = "YOUR_GCM_SENDER_ID";
        SwrveComponent.Instance.Config.EventsServer = "http://api.swrve.com";

        SwrveComponent.Instance.Config.ContentServer = "http://content.swrve.com";

        SwrveComponent.Instance.Init(0, "YOUR_SWRVE_API_KEY");
        
        Debug.Log("--- SWRVE User ID: " + SwrveComponent.Instance.SDK.UserId + "---");


    }

    private void ShowAgeGate()
    {
        // Download is allowed by default; it is switched off as soon as the age gate request
        // returns, not when its callback runs.
        GlobalVars.should_download = true;
        if (PlayerPrefs.GetInt(AGE_GATE_SHOWN) == 0)
        {
            Singleton<UIManager>.Instance.ShowAgeGate(() =>
            {
                        this.StartIntroSequence();
                  
            });

            GlobalVars.should_download = false;
        }
        else
        {
            Singleton<MoPubWrapper>.Instance.InitBanner(MoPubWrapper.Location.MainMenu);
            Singleton<MoPubWrapper>.Instance.InitInterstitial(MoPubWrapper.Location.StartIntro);
            
            if (OnlineContentServerManager.Instance.IsDownloadInProgress())
            {
                StartCoroutine(WaitForDownload());
            }
            else
            {
                if (MainController.Instance.loadingOverlay.isLoadingOverlayVisible())
                {
                    MainController.Instance.RemoveLoadingOverlay(() =>
                    {
                                this.StartIntroSequence();
                       
                    }, 1);
                }
                else
                {
                    this.StartIntroSequence();
                }
            }
        }
    }

    private IEnumerator WaitForDownload()
    {
        float timer = 0;
        // Polls every 0.1 s and gives up after 10 s of summed waits, about 100 polls, then removes
        // the overlay whether or not the download has finished.
        while (OnlineContentServerManager.Instance.IsDownloadInProgress() && timer < 10)
        {
            yield return new WaitForSeconds(0.1f);
            timer += 0.1f;
        }

        MainController.Instance.RemoveLoadingOverlay(() =>
        {
            this.StartIntroSequence();

        }, 1);
    }

    public void ShowIAPConfirmation()
    {
        Singleton<AudioManager>.Instance.SetMusic("game_music");
        Singleton<AudioManager>.Instance.PlayMusic();

        if (PlayerPrefs.GetInt(IAP_DISCLAIMER_SHOWN) != 1)
        {
            // The title and body are wrapped at widths 20 and 40; the callback leads on to
            // ShowAgeGate.
            string title = Locale.GetWrappedString("PURCHASES_WARNING_TITLE", 20);
            string desc = Locale.GetWrappedString("PURCHASES_WARNING", 40);

            Singleton<UIManager>.Instance.ShowIAPConfirmationMessage(title, desc, () =>
            {
                        this.ShowAgeGate();

            });
        }
        else
        {
            ShowAgeGate();
        }
    }

    private void CreateAmazonGameCircleManager()
    {
    }

    private void StartIntroSequence()
    {

        CreateAmazonGameCircleManager();

        // This scales every delay and duration below. At 0.6 the title fades over 0.48 s, the gems
        // start at 0.48 s, the small logo at 1.68 s and the wand at 2.16 s, and the main menu
        // appears at 3.48 s.
        float introGlobalSpeed = 0.6f;
        StartCoroutine(WaitAndLoadNextScene(5.8f * introGlobalSpeed));
        StartCoroutine(TitleFadeIn(0, 0.8f * introGlobalSpeed));
        StartCoroutine(GemsFadeIn(0.8f * introGlobalSpeed, 0.4f * introGlobalSpeed));
        StartCoroutine(SmallLogoFadeIn(2.8f * introGlobalSpeed, 0.8f * introGlobalSpeed));

        StartCoroutine(WandMove(3.6f * introGlobalSpeed, 0.8f * introGlobalSpeed, 2.2f * introGlobalSpeed, 0.8f * introGlobalSpeed, 0.8f * introGlobalSpeed));
        if (PlayerPrefs.GetInt(AGE_GATE_SHOWN) >= 13)
            Singleton<GameFacebookManager>.Instance.Init();
    }

    public void LateUpdate()
    {
        // The input and user music checks run every frame while this component is active.
        Singleton<UIInputManager>.Instance.UpdateInput();
        Singleton<AudioManager>.Instance.CheckUserMusic();
    }

    private IEnumerator TitleFadeIn(float waitTime, float time)
	{
		yield return new WaitForSeconds(waitTime);
        iTween.FadeTo(cyteraLogoImage, 1f, time);
        iTween.FadeTo(this.logoImage, 1f, time);
	}

	private IEnumerator GemsFadeIn(float waitTime, float gemTime)
	{
		yield return new WaitForSeconds(waitTime);
		// Needs at least five gems and five butterflies. Pairs 0 and 4, then 1 and 3, then index 2
		// appear from the outside in, and each butterfly starts fading half a step after it
		// appears. With gemTime 0.24 the last butterfly starts fading 0.84 s after the first pair
		// appears.
		this.gems[0].SetActive(true);
		this.gems[4].SetActive(true);
		this.butterflies[0].SetActive(true);
		this.butterflies[4].SetActive(true);
		yield return new WaitForSeconds(gemTime / 2f);
		iTween.ColorTo(this.butterflies[0], new Color(1f, 1f, 1f, 0f), gemTime);
		iTween.ColorTo(this.butterflies[4], new Color(1f, 1f, 1f, 0f), gemTime);
		yield return new WaitForSeconds(gemTime);
		this.gems[1].SetActive(true);
		this.gems[3].SetActive(true);
		this.butterflies[1].SetActive(true);
		this.butterflies[3].SetActive(true);
		yield return new WaitForSeconds(gemTime / 2f);
		iTween.ColorTo(this.butterflies[1], new Color(1f, 1f, 1f, 0f), gemTime);
		iTween.ColorTo(this.butterflies[3], new Color(1f, 1f, 1f, 0f), gemTime);
		yield return new WaitForSeconds(gemTime);
		this.gems[2].SetActive(true);
		this.butterflies[2].SetActive(true);
		yield return new WaitForSeconds(gemTime / 2f);
		iTween.ColorTo(this.butterflies[2], new Color(1f, 1f, 1f, 0f), gemTime);
	}

	private IEnumerator SmallLogoFadeIn(float waitTime, float time)
	{
        yield return new WaitForSeconds(waitTime);
        iTween.FadeTo(this.smallLogoImage, 1f, time);
	}

	private IEnumerator WandMove(float waitTime, float backTime, float forwardTime, float fadeTime, float stopTime)
    {
        // Screen rotation stays disabled for the whole wand animation and is re-enabled only at
        // its end.
        Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
        yield return new WaitForSeconds(waitTime);
		ParticleSystem timeParticles = this.wand.transform.FindChild("SparksTime").GetComponent<ParticleSystem>();
		timeParticles.enableEmission = false;
		this.wand.SetActive(true);
		float main_camera_height = Camera.main.orthographicSize * 2f;
		float main_camera_width = main_camera_height / Screen.height * Screen.width;
		// The wand jumps 0.75 to the left, then eases a further 0.3 left over 0.6 s while the
		// stick tilts to 50 degrees, winding up before the forward sweep.
		this.wand.transform.position = new Vector3(this.wand.transform.position.x - 0.75f, this.wand.transform.position.y, this.wand.transform.position.z);
		iTween.MoveTo(this.wand, this.wand.transform.position - new Vector3(0.3f, 0f, 0f), 0.6f);
		iTween.RotateTo(this.wand.transform.FindChild("Stick").gameObject, new Vector3(0f, 0f, 50f), 0.6f);
		yield return new WaitForSeconds(0.6f);
		this.wand.GetComponentInChildren<ParticleSystem>().Play();
		iTween.MoveTo(this.wand, this.wandTrail.transform.position, forwardTime);
		iTween.RotateTo(this.wand.transform.FindChild("Stick").gameObject, new Vector3(0f, 0f, -40f), forwardTime);
		this.shineSmallLogoImage.SetActive(true);
		this.shineLogoImage.SetActive(true);
		// The shine runs for 1 s in 20 steps, whatever forwardTime is.
		StartCoroutine(LogoShine(1f, 20f));
		yield return new WaitForSeconds(0.1f);
		timeParticles.enableEmission = true;
		timeParticles.Play();
		// These waits plus the earlier 0.1 s add up to forwardTime, so the stick starts fading
		// just as the sweep ends; at speed 0.6 that is 1.32 s.
		yield return new WaitForSeconds(forwardTime - 0.2f);
		yield return new WaitForSeconds(0.1f);
		iTween.FadeTo(this.wand.transform.FindChild("Stick").gameObject, 0f, fadeTime);
		yield return new WaitForSeconds(stopTime);
		Singleton<UIInputManager>.Instance.EnableScreenRotation(true);
	}

	private IEnumerator LogoShine(float totalTime, float timeSteps)
	{
		float timeSlice = totalTime / timeSteps;
		// Vector2.up minus Vector2.right is (-1, 1), so with 20 steps the shine texture moves by
		// (-0.05, 0.05) per step, from (0.6, -0.6) to (-0.4, 0.4) after the last step.
		Vector2 speed = (Vector2.up - Vector2.right) / timeSteps;
		Vector2 offset = new Vector2(0.6f, -0.6f);
		Vector2 small_offset = new Vector2(0.6f, -0.6f);
		for (int i = 0; i < timeSteps; i++)
		{
			offset += speed;
			small_offset += speed;
			this.shineLogoImage.gameObject.GetComponent<SpriteRenderer>().GetComponent<Renderer>().materials[0].SetTextureOffset("_ShineTex", offset);
			this.shineSmallLogoImage.gameObject.GetComponent<SpriteRenderer>().GetComponent<Renderer>().materials[0].SetTextureOffset("_ShineTex", small_offset);
			yield return new WaitForSeconds(timeSlice);
		}
		this.shineLogoImage.SetActive(false);
		this.shineSmallLogoImage.SetActive(false);
	}
	
	private IEnumerator WaitAndLoadNextScene(float time)
    {
        yield return new WaitForSeconds(time);

        //Load Banner and ads
        Singleton<MoPubWrapper>.Instance.ReportAplicationOpen();

        // The banner and interstitial calls are guarded by HasInstance, and the interstitial shows
        // only when one is available for the intro location.
        if (Singleton<MoPubWrapper>.HasInstance())
        {
            Singleton<MoPubWrapper>.Instance.ShowBanner(MoPubWrapper.Location.MainMenu);
            if (Singleton<MoPubWrapper>.Instance.IsInterstitialAvailable(MoPubWrapper.Location.StartIntro))
            {
                Singleton<MoPubWrapper>.Instance.ShowInterstitial(MoPubWrapper.Location.StartIntro);
            }
        }

        Analytics.LogEventAddAction();

        Singleton<UIManager>.Instance.ShowWindow<MainMenu>(null);
    }

    protected void OnDestroy()
    {
        // The banner is destroyed only when the ad singleton already exists.
        if (Singleton<MoPubWrapper>.HasInstance())
        {
            Singleton<MoPubWrapper>.Instance.DestroyBanner(MoPubWrapper.Location.MainMenu);
        }
    }
}

/*
 * Shows the courage pin reward popup and grants its reward once. Start brings the box in, fades in
 * the background layers and the courage container, fills in and hides the localized messages so
 * they can fade in later, and copies star text from a SagaMenu if one exists. Update fires the
 * butterfly explosion once after half a second, places the box camera by screen orientation and
 * closes on a click. Each butterfly arrival plays a flash and sound and nudges the box. The first
 * arrival adds the active reward's fairy dust and logs it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CouragePinRewards : UIInteractiveWindow {

	public Transform butterfliesFlying;

	public Transform courageContainer;
	public GameObject smallFlash;
	public Transform transformedBox;
	public Transform box;

	public Transform tapToContinueMessage;
	public Transform messageBox;
	/// <summary>
	/// doExplosion and exptimer let Update trigger the explosion only once. prizeWasGiven stops
	/// OnButterflyArrived, which runs once per arrival, from granting the reward more than once.
	/// </summary>
	private bool doExplosion=true;
	private float exptimer=0f;
	private bool prizeWasGiven=false;
	// Use this for initialization
	void Start () {
		base.Start ();
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.wheel_stop_on_prize, false , 1);
		// The start point is 100 units along the box camera's backward direction, so the box
		// springs in from there to its local origin.
		Vector3 startPos=transform.Find("CameraForBox").rotation * Vector3.back * 100.0f;
		LeanTween.moveLocal(box.gameObject, Vector3.zero , 0.7f)
			.setFrom(startPos)
				.setEase(LeanTweenType.easeOutElastic);

		Transform bg1=transform.Find("Background/Background1");
		Singleton<myTween>.Instance.ActivateFade(bg1.gameObject, true, 0, true);

		bg1=transform.Find("Background/Background2");
		Singleton<myTween>.Instance.ActivateFade(bg1.gameObject, true, 0, true);

		bg1=transform.Find("Background/Sparks");
		Singleton<myTween>.Instance.ActivateFade(bg1.gameObject, true, 0.4f, true);

		bg1=transform.Find("Background/SparkGlows");
		Singleton<myTween>.Instance.ActivateFade(bg1.gameObject, true, 0.4f, true);


		// The near-zero-duration fade sets alpha to 0 at once, so the next call fades from
		// invisible to full over 0.6 seconds.
		Singleton<myTween>.Instance.SpriteAlphaFade(courageContainer.gameObject,0f,0.0001f,0f);
		Singleton<myTween>.Instance.SpriteAlphaFade(courageContainer.gameObject,1f,0.6f,0);


		// The object is activated so its text can be set, then hidden again so ActivateFade can
		// bring it back. Update accepts a click to close only while this object is active.
		tapToContinueMessage.gameObject.SetActive(true);
		tapToContinueMessage.GetComponentInChildren<TextMesh>().text=Locale.GetString("TAP_CONTINUE");
		tapToContinueMessage.gameObject.SetActive(false);
		Singleton<myTween>.Instance.ActivateFade(tapToContinueMessage.gameObject, true, 8f, false);

		messageBox.gameObject.SetActive(true);
		DisplayText ();
		messageBox.gameObject.SetActive(false);
		Singleton<myTween>.Instance.ActivateFade(messageBox.gameObject, true, 7f, false);
		SagaMenu menu=(SagaMenu) FindObjectOfType(typeof(SagaMenu));

		// Without a SagaMenu, the container keeps its existing text and font size.
		if(menu!=null){
			courageContainer.GetComponentInChildren<TextMesh>().text=menu.starsText.text;
			courageContainer.GetComponentInChildren<TextMesh>().fontSize=menu.starsText.fontSize;
		}


	}
	void Update(){
		base.Update ();
		exptimer += Time.deltaTime;
		butterfliesFlying.transform.position=courageContainer.position;
		// The handlers are subscribed before Explode so events raised by this explosion reach
		// them.
		if(exptimer>0.5f && doExplosion){
			ExplodeWithGravityPull explode = butterfliesFlying.GetComponentInChildren<ExplodeWithGravityPull>();
			explode.OnHitTarget +=  OnButterflyArrived;
			explode.OnTrailStarted+=OnButterflyStart;
			explode.Explode();
			doExplosion=false;
		}

		Camera boxcam= transform.Find("CameraForBox").GetComponent<Camera>();
		// Portrait screens use one camera position. Landscape and square screens use the other.
		if (Screen.width < Screen.height )
		{
			boxcam.transform.localPosition = new Vector3 (2.19f,0.6f,-16.39f);

		}
		else{
			boxcam.transform.localPosition = new Vector3 (2.565567f,0.6010281f,-16.33f);
		}
		if(tapToContinueMessage.gameObject.activeSelf){
			UIInputEvent ev = Singleton<UIInputManager>.Instance.GetClickEvent();
			if (ev != null)
				StartClosing();
		}
	}

	void OnButterflyStart(Vector3 pos){
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.dust_float,false,0.25f);
	}

	void OnButterflyArrived(Vector3 pos){
		GameObject flash = (GameObject)GameObject.Instantiate (smallFlash.gameObject);
		flash.SetActive (true);
		flash.transform.position = pos;
		flash.transform.parent = this.transformedBox;
		Singleton<myTween>.Instance.ActivateParticleSystemDirect(flash, true);
		Singleton<AudioManager>.Instance.PlaySfx (AudioManager.SoundList.tile_fall_sfx [0], false, 1);
		Destroy (flash, 2.0f);

		// Each arrival moves the box a further 0.07 from its current position, so the nudges add
		// up.
		Vector3 boxdest=box.transform.localPosition+(transform.Find("CameraForBox").rotation*Vector3.back*0.07f);
		LeanTween.moveLocal(box.gameObject,boxdest, 0.4f)
			.setEase(LeanTweenType.easeOutElastic);
		if(prizeWasGiven==false){
			UserData.Instance.AddFairyDust(RewardManager.Instance.GetRewardCount (RewardManager.Instance.ActiveReward));
			Analytics.LogEventInAppCurrencyAction (InAppPurchase.Product.invalid, RewardManager.Instance.GetRewardCount (RewardManager.Instance.ActiveReward), "couragepin_fairymagic" , "fairy_magic", "star_ratings", -1);
			Analytics.LogGameActionEarnReward("star_ratings","fairy_magic",RewardManager.Instance.GetRewardCount (RewardManager.Instance.ActiveReward).ToString());
			prizeWasGiven=true;
		}
	}

	private void DisplayText(){
		string text=Locale.GetString("CHAPTER_REWARD");
		// With a reward count of 5, every "%1" in the localized string becomes "5".
		text=text.Replace("%1",RewardManager.Instance.GetRewardCount (RewardManager.Instance.ActiveReward).ToString());
		messageBox.GetComponentInChildren<UnityEngine.UI.Text>().text=text;
	}
}

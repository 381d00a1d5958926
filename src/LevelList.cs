/*
 * Builds and animates one chapter's level map. PopulateLevelList reads the child LevelIcon
 * components and sorts them by levelNum. It marks each one unlocked, current, locked or hidden
 * from UserData progress, and puts a marker above each icon plus one progress avatar at the
 * player's level. When GlobalVars.unlockNextLevelAnim is set, UnlockLevelAnim slides that avatar
 * from the previous icon to the newly unlocked one. If the unlocked level is the chapter's first
 * icon, saga_chapter_animation is raised instead, so StartSagaChapterAnimation can later play a
 * camera pan over the chapter. Both coroutines end by spawning an unlock particle (which Update
 * destroys when particleTime runs out), restoring the markers, clearing the unlock flags and
 * invoking OnNextLevelTransition. The other methods rely on the icons and playerAvatars lists that
 * PopulateLevelList fills.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

public class LevelList : MonoBehaviour
{
    /// <summary>
    /// Local-space height added to an icon's y for the friend markers and the progress avatar,
    /// including while the avatar slides between icons.
    /// </summary>
    public const float PROGRESS_AVATAR_Y_OFFSET = 1.7f;
    /// <summary>
    /// Size of the x and y scale given to every avatar; only the sign of x changes, to mirror the
    /// avatar toward the direction of travel.
    /// </summary>
    public const float PROGRESS_AVATAR_SCALE = 2.3f;
    public GameObject progressAvatarPrefab;
    public GameObject playerAvatarPrefab;
    public Sprite[] starIcons;
    public Sprite levelIcon;
    public Sprite lockedLevelIcon;
    public Sprite currentlevelIcon;
	/// <summary>
	/// Set by PopulateLevelList to the icon for lastLevelUnlocked and used by UnlockLevelAnim as
	/// the slide target; if it is still null when the coroutine runs, the coroutine picks the icon
	/// itself. It is reset to null at the end of each animation.
	/// </summary>
	[NonSerialized]
    public LevelIcon iconToUnlock;

    /// <summary>
    /// Current point on the path between the previous icon and iconToUnlock; the progress avatar is
    /// placed at its x, and at its y plus PROGRESS_AVATAR_Y_OFFSET.
    /// </summary>
    private Vector3 lineCurPos;
    /// <summary>
    /// After PopulateLevelList this is sorted by ascending levelNum, so index 0 is the chapter's
    /// lowest level and a level's index is levelNum minus icons[0].levelNum.
    /// </summary>
    public List<LevelIcon> icons = new List<LevelIcon>(UserData.MAX_LEVELS);
    public GameObject unlockParticlePrefab;
    /// <summary>
    /// One marker per icon, at the same index as in icons; every call to PopulateLevelList destroys
    /// these markers and creates them again.
    /// </summary>
    private List<GameObject> playerAvatars = new List<GameObject>(UserData.MAX_LEVELS);
    /// <summary>
    /// Sum of stars over the icons that are unlocked and within the available levels, counted again
    /// from zero on every populate.
    /// </summary>
    public int numStars;
    public GameObject progressAvatar;
    public GameObject unlockParticle;
    /// <summary>
    /// Seconds left before Update destroys unlockParticle; set to 5 each time a particle is
    /// spawned.
    /// </summary>
    public float particleTime;
    /// <summary>
    /// Invoked at the end of both unlock animations without a null check, so it must be assigned
    /// before either one finishes.
    /// </summary>
    public System.Action OnNextLevelTransition;
    /// <summary>
    /// True when the unlock target is the chapter's first icon; StartSagaChapterAnimation plays the
    /// chapter animation only when this is true.
    /// </summary>
    public bool saga_chapter_animation;
    public CourageContainer courage_container;
    /// <summary>
    /// Keeps ItemsOnSpline.Fill to a single call for the life of this component, however many times
    /// the list is populated.
    /// </summary>
    private bool filled = false;
    void Awake() {

         
    }

	void Start() {
	}

    /// <summary>
    /// allowUnlockNext enables the unlock-animation setup and the achievement updates at the end;
    /// without it the method only refreshes icon states and avatars.
    /// </summary>
    public void PopulateLevelList(bool allowUnlockNext)
    {
        // Runs before the children are counted below, and only on the first call that finds an
        // ItemsOnSpline.
        if (this.GetComponent<ItemsOnSpline>() != null && !filled)
        {
            this.GetComponent<ItemsOnSpline>().Fill();
            filled = true;
        }

        icons.Clear();
        if (playerAvatars != null)
        {
            // Destroy only takes effect at the end of the frame, so each old marker is detached
            // first; otherwise it would still be counted in transform.childCount below.
            for (int x = 0; x < playerAvatars.Count; x++)
            {
                playerAvatars[x].transform.parent = null;
                Destroy(playerAvatars[x]);
                playerAvatars[x] = null;
            }
        }

        playerAvatars.Clear();
        // By this point the old markers are detached, so the children are the icons plus, at most,
        // the progress avatar, which was parented after the icons and sits past them in child
        // order.
        int levelCount = transform.childCount;

        if (progressAvatar != null)
        {
            levelCount--;
        }

        numStars = 0;
        bool draw_progress_avatar = false;

		for (int i = 0; i < levelCount; i++) {
			icons.Add(transform.GetChild(i).GetComponent<LevelIcon>());
        }
        // Child order may differ from level order; for example children for levels 12, 10, 11
        // become 10, 11, 12.
        icons.Sort((LevelIcon a, LevelIcon b) =>
        {
            return a.levelNum - b.levelNum;
        });   

		for (int i = 0; i < levelCount; i++) {
			LevelIcon icon = icons[i];
            GameObject avatar = Instantiate(playerAvatarPrefab, icon.transform.position, Quaternion.identity) as GameObject;
            avatar.transform.parent = gameObject.transform;
            // The marker sits at the icon's local x, raised by the offset, and 5.11 units lower in
            // local z than the icon.
            avatar.transform.localPosition = new Vector3(icon.transform.localPosition.x, icon.transform.localPosition.y + PROGRESS_AVATAR_Y_OFFSET, icon.transform.localPosition.z - 5.11f);
            // The marker is mirrored when this icon lies to the left of the previous one in world
            // x; the first icon uses the direction toward the next icon instead. For example,
            // previous x = 3 and this x = 1 give a depth of -2, so x scale is -2.3.
            if (i > 0)
            {
                float depth = icon.transform.position.x - icons[i - 1].transform.position.x;

                if (depth < 0)
                {
                    avatar.transform.localScale = new Vector3(-PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                }
                else
                {
                    avatar.transform.localScale = new Vector3(PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                }
            }
            else
            {
                float depth = icons[i + 1].transform.position.x - icon.transform.position.x;

                if (depth < 0)
                {
                    avatar.transform.localScale = new Vector3(-PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                }
                else
                {
                    avatar.transform.localScale = new Vector3(PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                }
            }

            playerAvatars.Add(avatar);

            // There are three outcomes. Levels up to lastLevelUnlocked are unlocked, or hidden
            // when beyond GetAvailableLevels. Levels beyond MAX_LEVELS are hidden. All others are
            // locked. For example, with lastLevelUnlocked 7 and 5 levels available, level 4 is
            // unlocked, level 6 is hidden and level 8 is locked.
            if (UserData.Instance.lastLevelUnlocked >= icon.levelNum)
            {
                if (icon.levelNum > UserData.Instance.GetAvailableLevels())
                {
                    icon.gameObject.SetActive(false);
                }
                else
                {
                    // GetLevelStars is indexed from zero, hence levelNum - 1.
                    icon.numStars = UserData.Instance.GetLevelStars(icon.levelNum - 1);
                    icon.isLocked = false;
                    numStars += icon.numStars;
                    // Only the icon whose level equals lastLevelUnlocked gets the currentlevelIcon
                    // sprite.
                    if (icon.levelNum == UserData.Instance.lastLevelUnlocked)
                        icon.GetComponent<SpriteRenderer>().sprite = currentlevelIcon; 
                    else
                        icon.GetComponent<SpriteRenderer>().sprite = levelIcon; 
                    icon.SetLevelText("" + icon.levelNum);
                }
            } else if(icon.levelNum > UserData.MAX_LEVELS) {
                icon.gameObject.SetActive(false);
            }       
            else
            {
                icon.numStars = 0;
                icon.isLocked = true;
                icon.GetComponent<SpriteRenderer>().sprite = lockedLevelIcon;
                icon.SetLevelText("" + icon.levelNum);
            }

			// Because && binds tighter than ||, this holds either when the icon is the last
			// available level and lastLevelUnlocked is one past it, or when the icon is
			// lastLevelUnlocked itself. For example, with 20 levels available and
			// lastLevelUnlocked 21, level 21 is hidden and the avatar goes on level 20.
			if (icon.levelNum == UserData.Instance.GetAvailableLevels() && UserData.Instance.lastLevelUnlocked == icon.levelNum + 1 || UserData.Instance.lastLevelUnlocked == icon.levelNum) {
                // Only an unlocked icon can carry the progress avatar; the draw_progress_avatar
                // flag keeps an existing avatar from being destroyed after the loop.
                if (!icon.isLocked) {
                            draw_progress_avatar = true;
                            // An avatar kept from an earlier call is left where it is; only a
                            // newly created one is positioned and oriented here.
                            if (progressAvatar == null)
                            {
                                progressAvatar = Instantiate(progressAvatarPrefab, icon.transform.position, Quaternion.identity) as GameObject;
                                progressAvatar.transform.parent = gameObject.transform;
                                progressAvatar.transform.localPosition = new Vector3(icon.transform.localPosition.x, icon.transform.localPosition.y + PROGRESS_AVATAR_Y_OFFSET, icon.transform.localPosition.z - 5.11f);
                                if (i > 0)
                                {
                                    float depth = icon.transform.position.x - icons[i - 1].transform.position.x;

                                    if (depth < 0)
                                    {
                                        progressAvatar.transform.localScale = new Vector3(-PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                                    }
                                    else
                                    {
                                        progressAvatar.transform.localScale = new Vector3(PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                                    }
                                }
                                else
                                {
                                    float depth = icons[i + 1].transform.position.x - icon.transform.position.x;

                                    if (depth < 0)
                                    {
                                        progressAvatar.transform.localScale = new Vector3(-PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                                    }
                                    else
                                    {
                                        progressAvatar.transform.localScale = new Vector3(PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                                    }
                                }

                                // When a current avatar sprite exists, the Bird3d child is hidden
                                // and the sprite is shown with its Frame enabled; otherwise the
                                // frame is turned off and the bird stays visible.
                                if (GameFacebookManager.Instance.currentAvatar != null)
                                {
                                    getBird3d().SetActive(false);
                                    SpriteRenderer avatarSprite = progressAvatar.GetComponent<SpriteRenderer>();
                                    SpriteRenderer frame = progressAvatar.transform.FindChild("Frame").GetComponent<SpriteRenderer>();
                                    
                                    avatarSprite.sprite = GameFacebookManager.Instance.currentAvatar;
                                    frame.enabled = true;

                                    // The frame is scaled by the ratio of the two half-widths
                                    // times 1.22; for example, extents of 0.5 and 0.5 give a frame
                                    // scale of 1.22.
                                    float avatar_size_factor = avatarSprite.bounds.extents.x / frame.bounds.extents.x;
                                    avatar_size_factor *= 1.22f;
                                    frame.transform.localScale = new Vector3(avatar_size_factor, avatar_size_factor, 1);
                                }
                                else
                                {
                                    progressAvatar.transform.FindChild("Frame").GetComponent<SpriteRenderer>().enabled = false;
                                }
                            }
                }        
            }
        }

        // When no unlocked icon qualified this time, the old avatar is removed at once;
        // DestroyImmediate takes it out of the children now, so a later populate in the same frame
        // does not count it as an icon.
        if (draw_progress_avatar == false && progressAvatar)
        {
            DestroyImmediate(progressAvatar);
            progressAvatar = null;
        }

        saga_chapter_animation = false;
        // Prepares the slide by finding the icon for lastLevelUnlocked and parking the progress
        // avatar at the icon before it, where UnlockLevelAnim starts.
        if (allowUnlockNext)
        {
            if (GlobalVars.unlockNextLevelAnim || GlobalVars.newUnlockedLevel)
            {
                if (UserData.Instance.lastLevelUnlocked > 1)
                {
                    // For example, with icons starting at level 21 and lastLevelUnlocked 24, the
                    // index is 3. An index outside this chapter returns from the method, skipping
                    // the animation start and the achievement updates below.
                    int icon_index = UserData.Instance.lastLevelUnlocked - icons[0].levelNum;

                    if (icon_index < 0 || icon_index >= icons.Count)
                    {
                        Debug.LogWarning("icon_index = " + icon_index + " Ce mama dracu?");
                        return;
                    }

                    iconToUnlock = icons[icon_index];
                    if (icon_index > 0)
                    {
                        // The slide starts at the previous icon; for the first icon it starts and
                        // ends on the same icon.
                        lineCurPos = icons[icon_index - 1].transform.localPosition;
                    }
                    else
                    {
                        lineCurPos = icons[icon_index].transform.localPosition;
                    }

                    if (progressAvatar != null)
                    {
                        progressAvatar.transform.localPosition = new Vector3(lineCurPos.x, lineCurPos.y + PROGRESS_AVATAR_Y_OFFSET, progressAvatar.transform.localPosition.z);
                        // At index 0 the avatar's scale is left as it was; otherwise it faces from
                        // the previous icon toward the target.
                        if (icon_index > 0)
                        {
                            float depth = icons[icon_index].transform.position.x - icons[icon_index - 1].transform.position.x;

                            if (depth < 0)
                            {
                                progressAvatar.transform.localScale = new Vector3(-PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                            }
                            else
                            {
                                progressAvatar.transform.localScale = new Vector3(PROGRESS_AVATAR_SCALE, PROGRESS_AVATAR_SCALE, 1);
                            }
                        }
                    }

                }
            }
        }

        // unlock the last unlocked level
			if (allowUnlockNext && GlobalVars.unlockNextLevelAnim) {
				Debug.Log ("------------- gameobject active:" + gameObject.activeSelf);
				// A target past the chapter's first icon gets the slide animation now; a target on
				// the first icon instead flags the chapter animation for
				// StartSagaChapterAnimation.
				if (UserData.Instance.lastLevelUnlocked != icons[0].levelNum) {
					StartCoroutine(UnlockLevelAnim());
                }
				else
                    saga_chapter_animation = true;
        }
        if(allowUnlockNext)
        {
            // Reports progress 1 for both achievements on every populate with allowUnlockNext that
            // did not return early above.
            GPGManager.Instance.UpdateLocalAchievement(UIAchievementPopup.Achievement.UNLOCK_LEVELS, 1);
            GPGManager.Instance.UpdateLocalAchievement(UIAchievementPopup.Achievement.STAR_COLLECTOR, 1);
        }
    }

    /// <summary>
    /// Repeats the decision made at the end of PopulateLevelList for callers that run it later.
    /// erase_ulock clears the flag only in the chapter-animation branch, because UnlockLevelAnim
    /// clears the flag itself when it finishes.
    /// </summary>
    public void TryUnlockAnims(bool erase_ulock = false)
    {
        if (GlobalVars.unlockNextLevelAnim)
        {
            if (UserData.Instance.lastLevelUnlocked != icons[0].levelNum)
            {       
                StartCoroutine(UnlockLevelAnim());
            }
            else
            {
                saga_chapter_animation = true;
                if (erase_ulock)
                {
                    GlobalVars.unlockNextLevelAnim = false;
                }
            }
        }
    }

    /// <summary>
    /// Parks the progress avatar at the icon before lastLevelUnlocked and records the last played
    /// level in PlayerPrefs, without starting any animation. When the flag is off or
    /// lastLevelUnlocked is 1 or less, it only clears the flag.
    /// </summary>
    public void UnlockLevel()
    {
        if (GlobalVars.unlockNextLevelAnim && UserData.Instance.lastLevelUnlocked > 1)
        {

            int icon_index = UserData.Instance.lastLevelUnlocked - icons[0].levelNum;
            // A negative index, meaning the unlocked level comes before this chapter, is clamped
            // to the first icon and the flag is cleared, but the avatar placement and saving still
            // happen.
            if (icon_index < 0)
            {
                icon_index = 0;
                GlobalVars.unlockNextLevelAnim = false;
            }
            if (icon_index > 0)
            {
                lineCurPos = icons[icon_index - 1].transform.localPosition;
            }
            else
            {
                lineCurPos = icons[icon_index].transform.localPosition;
            }

            if (progressAvatar != null)
            {
                progressAvatar.transform.localPosition = new Vector3(lineCurPos.x, lineCurPos.y + PROGRESS_AVATAR_Y_OFFSET, progressAvatar.transform.localPosition.z);

            }

            Levels levels = null;

			// Levels sits on the grandparent in saga stages and on the direct parent in
			// EndlessSaga. The level keys written here are the ones GetLastLevelPosition reads
			// back.
			if (UserData.Instance.GetLevelsStage() != UserData.LevelStage.EndlessSaga)
            {
                levels = this.gameObject.transform.parent.parent.gameObject.GetComponent<Levels>();
                PlayerPrefs.SetInt("LastChapterPlayed", levels.ActiveChapterNo);
                PlayerPrefs.SetInt("LastLevelPlayed", UserData.Instance.lastLevelUnlocked);
            }
			else
            {
                levels = this.gameObject.transform.parent.gameObject.GetComponent<Levels>();
                PlayerPrefs.SetInt("EndlessLastLevelPlayed", UserData.Instance.lastLevelUnlocked);
            }
        }
        else
        {
            GlobalVars.unlockNextLevelAnim = false;
        }
    }

    /// <summary>
    /// starIcons is indexed by the star count itself, so it needs an entry for every count an icon
    /// can have; a count of 0 clears the star sprite instead.
    /// </summary>
    public void UpdateLevelListVisuals()
    {
        for (int i = 0; i < icons.Count; i++)
        {
            LevelIcon icon = icons[i];
            if (icon.numStars == 0)
            {
                icon.SetStarSprite(null);
            }
            else
            {
                icon.SetStarSprite(starIcons[icon.numStars]);
            }


        }
    }

    /// <summary>
    /// After an optional rate prompt and a 0.6 second pause, the progress avatar slides to
    /// iconToUnlock. Then an unlock particle is spawned there, the flags are cleared and
    /// OnNextLevelTransition runs.
    /// </summary>
    private IEnumerator UnlockLevelAnim()
    {
        int level = UserData.Instance.lastLevelUnlocked - 1;
        // The rate prompt is offered only when the level before lastLevelUnlocked is a rate level
        // and lastLevelUnlocked is above 15.
        if(LevelManager.IsRateLevel(level) && UserData.Instance.lastLevelUnlocked > 15)
        { 
			if(RateThisApp.instance.CanShowAppRater(false, 0) && !PowerupManager.Instance.HasClocks()) {	
				RateThisApp.instance.ShowAppRater(Locale.GetString("APP_RATE_TITLE", false), Locale.GetString("APP_RATE_MESSAGE_GENERIC", false), Locale.GetString("APP_RATE_BUTTON_RATE", false), string.Empty, Locale.GetString("APP_RATE_BUTTON_CANCEL", false), false, 0);
        	}
        }

        // t grows by 0.05 every 0.05 seconds, so the slide takes about 20 steps, roughly one
        // second; Vector3.Lerp clamps t to the range 0 to 1.
        float t = 0.0f; 

		yield return new WaitForSeconds(0.3f);
		yield return new WaitForSeconds (0.3f);
        bool something_fishy = false;

        // An index outside this chapter falls back to the first icon and sets something_fishy,
        // which skips the chapter lookup and OnNextLevelTransition at the end.
        int icon_index = UserData.Instance.lastLevelUnlocked - icons[0].levelNum;
        if (icon_index < 0 || icon_index >= icons.Count)
        {
            something_fishy = true;

            icon_index = 0;
        }

        if (iconToUnlock == null)
        {
		    iconToUnlock = icons[icon_index];
        }

		do
		{
			t +=0.05f;
			if (icon_index > 0)
            {
			  lineCurPos = Vector3.Lerp(icons[icon_index - 1].transform.localPosition, iconToUnlock.transform.localPosition, t);
            }
			else
            {
			  lineCurPos = Vector3.Lerp(icons[icon_index].transform.localPosition, iconToUnlock.transform.localPosition, t);
            }
            
            if (progressAvatar != null)
                progressAvatar.transform.localPosition = new Vector3(lineCurPos.x, lineCurPos.y + PROGRESS_AVATAR_Y_OFFSET, progressAvatar.transform.localPosition.z);

			yield return new WaitForSeconds(0.05f);
		} while (t < 1f);
        // The target is activated in case PopulateLevelList hid it, and any previous particle is
        // destroyed before the new one is spawned.
        iconToUnlock.gameObject.SetActive(true);
        if (unlockParticle != null)
        {
            Destroy(unlockParticle);
            unlockParticle = null;
        }
        unlockParticle = Instantiate(unlockParticlePrefab, iconToUnlock.transform.position, Quaternion.identity) as GameObject;
        unlockParticle.transform.parent = gameObject.transform.parent;
        // Update destroys the particle after 5 seconds, while this coroutine resumes after 5 / 3,
        // about 1.67 seconds, so the particle is still playing when the transition starts.
        particleTime = 5f;
		yield return new WaitForSeconds(particleTime / 3);
        iconToUnlock = null;
        // Clearing these flags keeps the next PopulateLevelList from setting up the same unlock
        // again.
        GlobalVars.unlockNextLevelAnim = false;
        GlobalVars.newUnlockedLevel = false;
        GlobalVars.finishedLevel = false;
        ShowMapAvatars(); 
        
        if (!something_fishy)
        {
            Levels levels = null;
            if (UserData.Instance.GetLevelsStage() != UserData.LevelStage.EndlessSaga)
            {
                levels = this.gameObject.transform.parent.parent.gameObject.GetComponent<Levels>();
            }
            else
            {
                levels = this.gameObject.transform.parent.GetComponent<Levels>();
            }

            // teaiInchisDinIcs is true only during the OnNextLevelTransition call, when
            // ActiveChapterNo is 11 and BallWasUnlocked is false; it is reset right after.
            if (levels.ActiveChapterNo == 11 && !UserData.Instance.BallWasUnlocked())
            {
                Singleton<UIManager>.Instance.teaiInchisDinIcs = true;
            }

            OnNextLevelTransition();
            Singleton<UIManager>.Instance.teaiInchisDinIcs = false;
        }
    }
    
    /// <summary>
    /// Has an effect only after PopulateLevelList or TryUnlockAnims has set saga_chapter_animation.
    /// </summary>
    public void StartSagaChapterAnimation()
    {
        if (saga_chapter_animation)
        {
            StartCoroutine(StartChapterAnim());
        }       
    }

    /// <summary>
    /// Hides the icons, markers and progress avatar. Unless ActiveChapterNo is 11 or the chapter
    /// starts at level 1, it plays a shader transition on the map's background images. It then pans
    /// the camera along the CameraPath nodes, fading icons in from last to first, and ends like
    /// UnlockLevelAnim with a particle on the first icon.
    /// </summary>
    private IEnumerator StartChapterAnim()
    {
        // Each lookup returns whichever instance of the type the scene search finds first.
        SagaMap map = FindObjectOfType(typeof(SagaMap)) as SagaMap;
        SagaMenu menu = FindObjectOfType(typeof(SagaMenu)) as SagaMenu;
        Levels levels = FindObjectOfType(typeof(Levels)) as Levels;

        if (levels.ActiveChapterNo != 11)
        {
            HideButtons();
        }
        HideMapAvatars();
        if (levels.ActiveChapterNo != 11)
        {
            menu.HideButtons();
        }
		Vector3 avatar_scale = Vector3.one;
		// The progress avatar and its frame are made fully transparent, and its scale is saved so
		// it can be restored after the pan.
		if (progressAvatar != null) {
            
            progressAvatar.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0.0f);
            avatar_scale = progressAvatar.transform.localScale;
            SpriteRenderer frame = progressAvatar.transform.FindChild("Frame").GetComponent<SpriteRenderer>();
            frame.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0.0f);
		}

        // Backgrounds come in pairs per chapter, top then bottom; for example, ActiveChapterNo 3
        // uses entries 4 and 5.
        if (icons[0].levelNum > 1 && levels.ActiveChapterNo != 11)
        {
            map.transitionTopImage.sprite = levels.ChapterBackground[(levels.ActiveChapterNo - 1) * 2];
            map.transitionBottomImage.sprite = levels.ChapterBackground[(levels.ActiveChapterNo - 1) * 2 + 1];

			// Starting values for the shader properties; _time drives the transition images below,
			// and _EffectAmount on the main images is ramped from 1 to 0 after it.
			map.transitionTopImage.materials [0].SetFloat ("_EffectAmount", 0.0f);
			map.transitionBottomImage.materials [0].SetFloat ("_EffectAmount", 0.0f);
			map.topImage.materials [0].SetFloat ("_EffectAmount", 1.0f);
			map.bottomImage.materials [0].SetFloat ("_EffectAmount", 1.0f);
			
			map.transitionTopImage.materials [0].SetFloat ("_a_factor", 1.0f);
			map.transitionBottomImage.materials [0].SetFloat ("_a_factor", 1.0f);
			map.transitionTopImage.materials [0].SetFloat ("_aa_factor", 0.0f);
			map.transitionBottomImage.materials [0].SetFloat ("_aa_factor", 0.0f);
			map.transitionTopImage.materials [0].SetFloat ("_dx", 0.0f);
			map.transitionBottomImage.materials [0].SetFloat ("_dx", 0.0f);
			map.transitionTopImage.materials [0].SetFloat ("_dy", 1.0f);
			map.transitionBottomImage.materials [0].SetFloat ("_dy", 0.0f);
        }

        // The nodes are sorted by name as strings, so "Node10" comes before "Node2"; the pan runs
        // from the last node in this order to the first.
        Transform camera_path = transform.parent.Find("CameraPath");
        List<Transform> camera_nodes = new List<Transform>(camera_path.childCount);
        for (int i = 0; i < camera_path.childCount; i++)
        {
            camera_nodes.Add(camera_path.GetChild(i));
        }

        camera_nodes.Sort(
            delegate(Transform t1, Transform t2)
            {
                return t1.name.CompareTo(t2.name);
            }
        );
        float time = 0;

		// Both zooms use the height-to-width ratio with a floor; for example, 1080 by 1920
		// portrait gives about 1.78, while landscape gives 0.56, which is raised to 1.
		float max_zoom = 1.0f * Screen.height / Screen.width;
		if (max_zoom < 1.0f) {
			max_zoom = 1.0f;
		}

		float final_zoom = 1.1f * Screen.height / Screen.width;
		if (final_zoom < 1.1f) {
			final_zoom = 1.1f;
		}

        // Screen rotation stays disabled for the whole animation and is enabled again only after
        // the pan.
        Singleton<UIInputManager>.Instance.DisableScreenRotation(true);
        if (icons[0].levelNum > 1 && levels.ActiveChapterNo != 11)
        {
            GameObject extra_stuff = GameObject.Find("ExtraStuff");
            if (extra_stuff != null)
            {
                extra_stuff.SetActive(false);
            }

            // The map is centered at zoom 1 so the transition images' parent can copy the map's
            // position and scale, then zoomed to max_zoom and centered again.
            map.Zoom(1);
            map.CenterOnPoint(camera_nodes[camera_nodes.Count - 1].position);

            map.transitionTopImage.transform.parent.transform.position = map.transform.position;
            map.transitionTopImage.transform.parent.transform.localScale = map.transform.localScale;
            map.transitionTopImage.enabled = true;
            map.transitionBottomImage.enabled = true;
			map.Zoom (max_zoom);
            map.CenterOnPoint(camera_nodes[camera_nodes.Count - 1].position);
            time = 0;
            map.transitionTopImage.materials[0].SetFloat("_time", time);
            map.transitionBottomImage.materials[0].SetFloat("_time", time);
            // The transition runs about 30 steps of 1/30 second, and the shader receives twice the
            // elapsed time, so _time climbs to about 2.
            float timestep = 1.0f / 30.0f;
            yield return new WaitForSeconds(0.3f);
            while (time < 1)
            {

                time += timestep;

                map.transitionTopImage.materials[0].SetFloat("_time", time * 2);
                map.transitionBottomImage.materials[0].SetFloat("_time", time * 2);

                yield return new WaitForSeconds(timestep);
            }

            map.transitionTopImage.enabled = false;
            map.transitionBottomImage.enabled = false;

            time = 0;
            map.topImage.materials[0].SetFloat("_EffectAmount", 1.0f - time);
            map.bottomImage.materials[0].SetFloat("_EffectAmount", 1.0f - time);

            while(time < 1)
            {
                time += timestep;
                // Clamping at 1 makes the last _EffectAmount written exactly 0.
                if (time > 1)
                    time = 1;
                map.topImage.materials[0].SetFloat("_EffectAmount", 1.0f - time);
			    map.bottomImage.materials[0].SetFloat("_EffectAmount", 1.0f - time);

                yield return new WaitForSeconds(timestep);
            }

            if (extra_stuff != null)
            {
                extra_stuff.SetActive(true);
            }       
        }
        else
        {           
            // Without a transition the map zooms and centers on the last node, or on the first
            // node when ActiveChapterNo is 11, then pauses 0.6 seconds.
            map.Zoom(max_zoom);            
            if (levels.ActiveChapterNo != 11)
            {
                map.CenterOnPoint(camera_nodes[camera_nodes.Count - 1].position);
            }
            else
            {
                map.CenterOnPoint(camera_nodes[0].position);
            }
           
            yield return new WaitForSeconds(0.6f);
        }      
        
        if (levels.ActiveChapterNo != 11)
        {
            AnimationCurve x_curve = new AnimationCurve();
            AnimationCurve y_curve = new AnimationCurve();

            float total_distance = 0;
            float distance = 0;

            float pan_duration = 4;
            // Keyframe times are proportional to the path length covered from the last node, so
            // the pan keeps a steady speed. For example, with three nodes and segment lengths 3
            // then 1, the keys fall at 0, 3 and 4 seconds.
            for (int i = camera_nodes.Count - 1; i > 0; i--)
            {
                total_distance += (camera_nodes[i].position - camera_nodes[i - 1].position).magnitude;

            }

            for (int i = camera_nodes.Count - 1; i > 0; i--)
            {
                x_curve.AddKey(new Keyframe(pan_duration * distance / total_distance, camera_nodes[i].position.x));
                y_curve.AddKey(new Keyframe(pan_duration * distance / total_distance, camera_nodes[i].position.y));
                distance += (camera_nodes[i].position - camera_nodes[i - 1].position).magnitude;
            }

            x_curve.AddKey(new Keyframe(pan_duration, camera_nodes[0].position.x));
            y_curve.AddKey(new Keyframe(pan_duration, camera_nodes[0].position.y));

            Vector3 start_position = map.transform.position;

            // Each key gets smoothed tangents with weight 0, so the camera path curves through the
            // nodes instead of turning sharply.
            for (int i = 0; i < x_curve.length; i++)
            {
                x_curve.SmoothTangents(i, 0.0f);
                y_curve.SmoothTangents(i, 0.0f);
            }


            float pan_time = 0;
            float time_step = 1.0f / 60.0f;
            // Icons fade in from the last to the first, one every pan_duration / icons.Count
            // seconds; for example, 8 icons fade in every 0.5 seconds. time counts down to the
            // next fade.
            float icon_time = pan_duration / icons.Count;
            int icon_index = icons.Count - 1;
			time = 0;
            while (pan_time < pan_duration)
            {
                pan_time += time_step;

                Vector3 localPoint = new Vector3(x_curve.Evaluate(pan_time), y_curve.Evaluate(pan_time), icons[0].transform.position.z);
                // The map is reset to its start position on every step so CenterOnPoint always
                // works from the same origin. The target is rounded to 0.01, and the zoom grows
                // from max_zoom to max_zoom + 0.5 over the pan.
                map.transform.position = start_position;
                localPoint.x = Mathf.Round(localPoint.x * 100) / 100.0f;
                localPoint.y = Mathf.Round(localPoint.y * 100) / 100.0f;
                map.Zoom(Mathf.Lerp(max_zoom, max_zoom + 0.5f, pan_time / pan_duration));
                map.CenterOnPoint(localPoint);
                map.DoScale();
                if (time <= 0 && icon_index >= 0)
                {
                    iTween.FadeTo(icons[icon_index].gameObject, 1, icon_time);
                    iTween.FadeTo(icons[icon_index].levelText.gameObject, 1, icon_time);
                    time += icon_time;
                    icon_index--;
                }
                time -= time_step;
                yield return new WaitForSeconds(time_step);
            }       
        }
        menu.ShowButtons(false, false, true);
        menu.UpdateChaptersVis();

        Singleton<UIInputManager>.Instance.EnableScreenRotation(true);

		// Restores the alpha and scale saved before the pan, and sets the bird back to scale one
		// after FadeButtons shrank it.
		if (progressAvatar != null) {

            progressAvatar.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1.0f);
            progressAvatar.transform.localScale = avatar_scale;
            SpriteRenderer frame = progressAvatar.transform.FindChild("Frame").GetComponent<SpriteRenderer>();
            frame.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1.0f);

            getBird3d().transform.localScale = Vector3.one;
        }
        if (unlockParticle != null)
        {
            Destroy(unlockParticle);
            unlockParticle = null;
        }
        // Unlike in UnlockLevelAnim, this rate prompt also requires GlobalVars.finishedLevel.
        int level = UserData.Instance.lastLevelUnlocked - 1;
        if(LevelManager.IsRateLevel(level) && GlobalVars.finishedLevel && UserData.Instance.lastLevelUnlocked > 15)
        { 
			if(RateThisApp.instance.CanShowAppRater(false, 0) && !PowerupManager.Instance.HasClocks()) {	
				RateThisApp.instance.ShowAppRater(Locale.GetString("APP_RATE_TITLE", false), Locale.GetString("APP_RATE_MESSAGE_GENERIC", false), Locale.GetString("APP_RATE_BUTTON_RATE", false), string.Empty, Locale.GetString("APP_RATE_BUTTON_CANCEL", false), false, 0);
        	}
        }
        // The chapter animation always spawns its particle on the chapter's first icon.
        unlockParticle = Instantiate(unlockParticlePrefab, icons[0].transform.position, Quaternion.identity) as GameObject;
        unlockParticle.transform.parent = gameObject.transform.parent;
        particleTime = 5f;
        yield return new WaitForSeconds(particleTime / 3);
        iconToUnlock = null;
        ShowMapAvatars();
        GlobalVars.unlockNextLevelAnim = false;
        GlobalVars.finishedLevel = false;

        if (levels.ActiveChapterNo == 11 && !UserData.Instance.BallWasUnlocked())
        {
            Singleton<UIManager>.Instance.teaiInchisDinIcs = true;
        }

        OnNextLevelTransition();
        Singleton<UIManager>.Instance.teaiInchisDinIcs = false;
    }

    /// <summary>
    /// Walks the icons in level order and returns the first unlocked icon whose level matches the
    /// last played level stored in PlayerPrefs. It stops at the first locked icon and returns the
    /// last unlocked position before it. With no match it returns the last unlocked icon's
    /// position, icons[0] if the first icon is locked, or Vector3.zero for an empty list. GetInt
    /// returns 0 for a missing key, which matches no level.
    /// </summary>
    public Vector3 GetLastLevelPosition()
    {
        Vector3 position = Vector3.zero;

        if (icons.Count > 0)
        {
            position = icons[0].transform.position;
        }

        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i].isLocked)
            {
                return position;
            }
            else
            {
                position = icons[i].transform.position;

                int lastLevelNumber;

                if (UserData.Instance.GetLevelsStage() == UserData.LevelStage.EndlessSaga)
                    lastLevelNumber = PlayerPrefs.GetInt("EndlessLastLevelPlayed");
                else
                    lastLevelNumber = PlayerPrefs.GetInt("LastLevelPlayed"); 

                if (icons[i].levelNum == lastLevelNumber)
                {
                    return position;
                }

            }
        }
        
        return position;
    }

    /// <summary>
    /// Returns the highest level number in the chapter, not a list index; Enumerable.Last throws on
    /// an empty list.
    /// </summary>
    public int GetLastLevelIndex()
    {
        return icons.Last().levelNum;
    }

    public void UpdateMapAvatars()
    {
        ShowMapAvatars();
    }

    /// <summary>
    /// userListScores, userListIds and userListAvatars are read as parallel lists. Each marker
    /// takes the avatar of the first entry at its icon's level, skipping the level of
    /// lastLevelUnlocked, the player's own id and entries without an avatar. A marker with no match
    /// keeps its current sprite.
    /// </summary>
    private void ShowMapAvatars()
    {
        for (int i = 0; i < playerAvatars.Count; i++)
        {
            if (GameFacebookManager.Instance.userListScores != null)
            {
                int level = icons[i].levelNum;
                for (int j = 0; j < GameFacebookManager.Instance.userListScores.Count; j++)
                {
                    if (GameFacebookManager.Instance.userListScores[j] == level && level != UserData.Instance.lastLevelUnlocked && GameFacebookManager.Instance.userListIds[j] != GameFacebookManager.Instance.currentId && GameFacebookManager.Instance.userListAvatars[j] != null)
                    {
                        SpriteRenderer avatar = playerAvatars[i].GetComponent<SpriteRenderer>();
                        SpriteRenderer frame = playerAvatars[i].transform.FindChild("Frame").GetComponent<SpriteRenderer>();

                        avatar.sprite = GameFacebookManager.Instance.userListAvatars[j];
                        frame.enabled = true;
                        // The frame is reset to scale one before its bounds are measured, so the
                        // ratio compares the avatar with the unscaled frame; for example, extents
                        // of 0.4 and 0.5 give a frame scale of 0.976.
                        frame.transform.localScale = Vector3.one;
                        float avatar_size_factor = avatar.bounds.extents.x / frame.bounds.extents.x;
                        avatar_size_factor *= 1.22f;
                        frame.transform.localScale = new Vector3(avatar_size_factor, avatar_size_factor, 1);
                        
                        break;
                    }
                }
            }
        }

        // The progress avatar gets the same treatment with the player's own current avatar, hiding
        // the bird; without one it is left unchanged.
        if (progressAvatar != null)
        {
            if (GameFacebookManager.Instance.currentAvatar != null)
            {   
                getBird3d().gameObject.SetActive(false);
                SpriteRenderer avatar = progressAvatar.GetComponent<SpriteRenderer>();
                SpriteRenderer frame = progressAvatar.transform.FindChild("Frame").GetComponent<SpriteRenderer>();

                avatar.sprite = GameFacebookManager.Instance.currentAvatar;
                frame.enabled = true;
                frame.transform.localScale = Vector3.one;
                float avatar_size_factor = avatar.bounds.extents.x / frame.bounds.extents.x;
                
                avatar_size_factor *= 1.22f;
                frame.transform.localScale = new Vector3(avatar_size_factor, avatar_size_factor, 1);
            }
        }

    }

    /// <summary>
    /// Clears every marker's sprite and frame for the chapter animation; ShowMapAvatars later
    /// refills only the markers that have a matching entry.
    /// </summary>
    private void HideMapAvatars()
    {
        for (int i = 0; i < playerAvatars.Count; i++)
        {
            playerAvatars[i].GetComponent<SpriteRenderer>().sprite = null;
            playerAvatars[i].transform.FindChild("Frame").GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    public void UpdateLevelLines()
    {
    }

    /// <summary>
    /// Hides the icons at once (alpha 0 and a zero-length fade); StartChapterAnim fades them back
    /// in during its pan.
    /// </summary>
    public void HideButtons()
    {
        for (int i = 0; i < icons.Count; i++)
        {
            icons[i].gameObject.GetComponent<Renderer>().material.color = new Color(1,1,1,0);
            iTween.FadeTo(icons[i].levelText.gameObject, 0, 0);
        }
    }

    /// <summary>
    /// Same as HideButtons but over 0.5 seconds; it also fades the progress avatar and shrinks the
    /// bird to 0.001 scale, which StartChapterAnim later resets to one.
    /// </summary>
    public void FadeButtons()
    {
        for (int i = 0; i < icons.Count; i++)
        {
            iTween.FadeTo(icons[i].gameObject, 0, 0.5f);
            iTween.FadeTo(icons[i].levelText.gameObject, 0, 0.5f);
            icons[i].OnFadeTo(0, 0.5f);
        }

		if (progressAvatar != null) {
			iTween.FadeTo (progressAvatar, 0, 0.5f);
            if (getBird3d() != null)
                iTween.ScaleTo(getBird3d(), Vector3.one * 0.001f, 0.4f);

		}
    }

    /// <summary>
    /// Counts down particleTime while a particle exists and destroys the particle once it reaches
    /// zero.
    /// </summary>
    void Update() {
        if (unlockParticle != null)
        {
            particleTime -= Time.deltaTime;
            if (particleTime <= 0)
            {
                particleTime = 0;
                Destroy(unlockParticle);
                unlockParticle = null;
            }
        }
    }

    /// <summary>
    /// Returns the child named Bird3d of the progress avatar, or null when there is no progress
    /// avatar.
    /// </summary>
    private GameObject getBird3d()
    {
        if (progressAvatar != null)
            return progressAvatar.transform.Find("Bird3d").gameObject;

        return null;
    }
}

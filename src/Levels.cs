/*
 * Chooses which chapter of the saga map to show, instantiates that chapter's prefab under this
 * object, and sets the map's background sprites and music. The choice combines the last unlocked
 * level from UserData, the PlayerPrefs keys "LastChapterUnlocked" and "LastChapterPlayed", and
 * GlobalVars flags. GetActiveChapter repeats that choice without writing anything. The navigation
 * methods destroy the current instance and rebuild it through SetActiveChapter. GetLevelList and
 * GetLastLevelPosition read the current instance, so a chapter must already be set.
 */
using UnityEngine;

public class Levels : MonoBehaviour {

	public GameObject[] ChapterList;				// o Editor gestiona la lista
	private GameObject ActiveChapter;				// Active Chapter
	public Sprite[] ChapterBackground;
	public int ActiveChapterNo;
	public bool locked = false;

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// With no argument, the chapter comes from progress. If the chapter holding the last unlocked
	/// level is newer than the stored "LastChapterUnlocked", that chapter is saved and
	/// unlockNextLevelAnim is set, so later calls in the same state take the flag branch. Otherwise
	/// "LastChapterPlayed" is reopened.
	/// </summary>
	public void SelectActiveChapter(int chapter = -1){ // Si no le paso parametro es que está seleccionando el nivel actual, vamos a usarlo para cuando pasemos nivel
		if (chapter == -1) {
			if (GlobalVars.force_ball_anim) {
				SetActiveChapter (10);
			} else {
				int chapter_updated = GetLastUnlockedChapter ();
				if (GlobalVars.unlockNextLevelAnim || GlobalVars.newUnlockedLevel) {
					SetActiveChapter (chapter_updated);
				} else if (PlayerPrefs.GetInt ("LastChapterUnlocked") < chapter_updated) { // Si mi capitulo más reciente es más que el que conozco
					GlobalVars.unlockNextLevelAnim = true;
					PlayerPrefs.SetInt ("LastChapterUnlocked", chapter_updated);
					SetActiveChapter (chapter_updated);
				} else {
					SetActiveChapter (PlayerPrefs.GetInt ("LastChapterPlayed"));
				}
			}
		} else {
			SetActiveChapter (chapter);
		}
	}

	/// <summary>
	/// Background sprites come in pairs per chapter, with the top sprite at level*2 and the bottom
	/// at level*2+1. For example, chapter 3 uses indices 6 and 7, and the anniversary screen uses
	/// pair 0.
	/// </summary>
	public void SelectActiveBackgound() {
        int level = (transform.parent.parent.GetComponent<SagaScreenBase>() is AnniversarySagaScreen) ? 0 : GetActiveChapter();
        AssetBundle bkgAssetBundle = null;
        if (transform.parent.parent.GetComponent<SagaScreenBase>() is AnniversarySagaScreen)
            bkgAssetBundle = OnlineContentServerManager.Instance.getBundleForAsset("treasure-map-final_long_top");
        else
            bkgAssetBundle = OnlineContentServerManager.Instance.getBundleForAsset("Saga_lvl_" + (level + 1).ToString("D2") + "_top");

        SagaMap m = transform.parent.GetComponent<SagaMap>(); 
        if(m)
        {
            m.topImage.sprite = ChapterBackground[level*2];
            m.bottomImage.sprite = ChapterBackground[level * 2 + 1];
            m.originalTopSprite = m.topImage.sprite;
            m.originalBottomSprite = m.bottomImage.sprite;
        }
	}

	public int GetActiveChapter(bool anniversarySaga = false){		// Obtiene el capitulo de mi personaje
        if (anniversarySaga)
            return 0;

		if (GlobalVars.force_ball_anim) {
			return 10;
		} else{
			int range = GetLastUnlockedChapter ();
			// This mirrors SelectActiveChapter but never writes PlayerPrefs.
			if (GlobalVars.unlockNextLevelAnim || GlobalVars.newUnlockedLevel) {
				return range; 
			} else if (PlayerPrefs.GetInt ("LastChapterUnlocked") < range) {
				return range;
			} else {
				return PlayerPrefs.GetInt ("LastChapterPlayed");
			}
		}
	}

	public int GetLastUnlockedChapter() { // Chapter of the last unlocked level
		int levelMax = UserData.Instance.lastLevelUnlocked;
		int cont = 0;
		int chapterMax = Mathf.Max(0, ChapterList.Length - 1);
		// For example, with chapters of 20, 20 and 15 icons and lastLevelUnlocked 30, the running
		// totals are 20 and then 40, so index 1 is returned. Inactive icons count too.
		for (int i = 0; i < ChapterList.Length; i++) {
			GameObject list = ChapterList[i].transform.FindChild("ChapterLevels").gameObject;
			LevelIcon[] ls = list.GetComponentsInChildren<LevelIcon>(true);
			cont += ls.Length;
			// A chapter is chosen once the running total of level icons reaches the last unlocked
			// level. If that level is beyond every chapter, the last chapter is returned.
			if (cont >= levelMax) {
				chapterMax = i ;
				break;
			}
		}
		return chapterMax;
	}

	void SetActiveChapter(int chapter) {
        // Any exception thrown while picking or instantiating the chapter makes the method return
        // before the backgrounds, ActiveChapterNo and music are set.
        try
        {
            // On the endless saga screen this object itself is the chapter, so nothing is
            // instantiated and the navigation methods never destroy it.
            if (UserData.Instance.GetLevelsStage() == UserData.LevelStage.EndlessSaga && transform.root.name == "EndlessSagaScreenLogic")
            {
                ActiveChapter = gameObject;
            }
            else
                ActiveChapter = Instantiate(ChapterList[chapter], transform.position, Quaternion.identity) as GameObject;
        }
        catch (System.Exception)
        {
            return;
        }

		// Reparenting resets the instance's position and scale, so it must come before those two
		// lines. The endless saga's chapter is this object, which stays where it is.
		if (ActiveChapter != gameObject) {
			ActiveChapter.transform.parent = transform;
			ActiveChapter.transform.position = transform.position;
			ActiveChapter.transform.localScale = new Vector3(1,1,1);
		}

        AssetBundle bkgAssetBundle = null;

        if (transform.parent.parent.GetComponent<SagaScreenBase>() is AnniversarySagaScreen)
            bkgAssetBundle = OnlineContentServerManager.Instance.getBundleForAsset("treasure-map-final_long_top");
        else
            bkgAssetBundle = OnlineContentServerManager.Instance.getBundleForAsset("Saga_lvl_" + (chapter + 1).ToString("D2") + "_top");

		SagaMap m; 
		m = transform.parent.GetComponent<SagaMap>(); 
		if(m){
			m.topImage.sprite = ChapterBackground[chapter*2];
			m.bottomImage.sprite = ChapterBackground[chapter*2+1];
			m.originalTopSprite = m.topImage.sprite;
			m.originalBottomSprite = m.bottomImage.sprite;
		}

		ActiveChapterNo = chapter;

		// Music is named by the 1-based chapter, and chapters 13 to 18 reuse earlier tracks. For
		// example, index 12 gives 13, which maps to "map_music_6".
		int music_chapter = chapter + 1;
		if (music_chapter == 13) {
			music_chapter = 6;
		} 
		if (music_chapter == 14) {
			music_chapter = 8;
		} 
		if (music_chapter == 15) {
			music_chapter = 10;
		} 
		if (music_chapter == 16) {
			music_chapter = 7;
		} 
		if (music_chapter == 17) {
			music_chapter = 3;
		} 
		if (music_chapter == 18) {
			music_chapter = 5;
		} 

		Singleton<AudioManager>.Instance.SetMusic("map_music_" + music_chapter);
		Singleton<AudioManager>.Instance.PlayMusic ();
	}

	public void onNextButton() {
		// The range check keeps the next index inside ChapterList. The old instance is destroyed
		// before the new one is built, except when it is this object.
		if(ActiveChapterNo+1 <= ChapterList.Length-1) {
			ActiveChapterNo = ActiveChapterNo + 1;
			if (ActiveChapter != gameObject) Destroy(ActiveChapter.gameObject);
			SetActiveChapter(ActiveChapterNo);
		}
	}

	public void onPrevButton() {
		if(ActiveChapterNo-1 >= 0) {
			ActiveChapterNo = ActiveChapterNo - 1;
			if (ActiveChapter != gameObject) Destroy(ActiveChapter.gameObject);
			SetActiveChapter(ActiveChapterNo);
		}
	}

	/// <summary>
	/// Unlike the buttons, this method does no range check before destroying the current instance.
	/// </summary>
	public void JumpToChapter(int chapter) {
		ActiveChapterNo = chapter;
		if (ActiveChapter != gameObject) Destroy(ActiveChapter.gameObject);
		SetActiveChapter(ActiveChapterNo);
	}

	public Vector3 GetLastLevelPosition() {
		// This needs a chapter instance that has a "ChapterLevels" child carrying a LevelList.
		LevelList list = ActiveChapter.transform.FindChild("ChapterLevels").GetComponent<LevelList>();
		return list.GetLastLevelPosition();
	}

	public LevelList GetLevelList(){
		return ActiveChapter.transform.FindChild("ChapterLevels").GetComponent<LevelList>();
	}

	void OnDestroy()
	{
		for(int i=0; i < ChapterList.Length; i++)
		{
			ChapterList[i] = null;
		}
		ChapterList = null;

		for (int i = 0; i < ChapterBackground.Length; i++)
		{
			ChapterBackground[i] = null;
		}
		ChapterBackground = null;
	}
}

/*
 * Drives the on-screen layout and heads-up display for a board level. It fits the board, cameras,
 * character and pause UI to whichever orientation the screen is in. It also keeps the move or time
 * counter, the score, the star progress bar and up to three goal slots in step with a LevelData.
 * Awake caches child references and the starting camera size, and Start builds the two powerup
 * menus. InitWithLevelData must run before UpdateScoreDisplay or ScaleToScreen, because both read
 * levelData. UpdateScoreDisplay is the central refresh: it writes the counters, fills the goal
 * slots with either the deed layout or the normal layout, moves the progress bar and its marker,
 * then calls UpdateScoreStars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoardVisuals : MonoBehaviour 
{
	/// <summary>
	/// Found in Awake under rama; the BoardCenter property exposes its world position.
	/// </summary>
	[System.NonSerialized]public Transform boardCenter;
	public GameObject floatingTextPrefab;
	public Color scoreTextcolor;

	/// <summary>
	/// Each counter exists once per layout, and every update writes both, so switching orientation
	/// always shows the current value.
	/// </summary>
	[System.NonSerialized]public TextMesh moveDisplayLandscape;
	[System.NonSerialized]public TextMesh moveDisplayPortrait;
	/// <summary>
	/// These hold the score value, not the title; the title meshes are the textScore fields below.
	/// </summary>
	TextMesh scoreDisplayLandscape, scoreDisplayPortrait;

	public SpriteRenderer goalChangeColor;
	
	/// <summary>
	/// The three arrays share one slot index, so slot i is goalDisplay[i], goalIcon[i] and
	/// goalChek[i] together. The display methods stop after three filled slots, so conditions
	/// beyond the third are not shown.
	/// </summary>
	public TextMesh[] goalDisplay = new TextMesh[3];
	public SpriteRenderer[] goalIcon = new SpriteRenderer[3];
	public SpriteRenderer[] goalChek = new SpriteRenderer[3];
	/// <summary>
	/// Amount added to a slot's check-mark scale on each refresh. It starts at 0.2 and flips to
	/// -0.2 once the scale passes 1.8.
	/// </summary>
	float[] goalChekScaleStep = new float[3] { 0.2f, 0.2f, 0.2f };
	/// <summary>
	/// Current check-mark scale per slot. A value of 0 means the check has not appeared yet, which
	/// triggers its first pop at 0.5.
	/// </summary>
	float[] goalCheckScale = new float[3];

	[System.NonSerialized]public CinderellaCharacter cinderellaCharacter;
	[System.NonSerialized]public Transform characterRoot;
	[System.NonSerialized]public Transform characterRootLandscape;
	[System.NonSerialized]public Transform characterRootPortrait;
	[System.NonSerialized]public Transform lightRoot;
	[System.NonSerialized]public Transform lightRootLandscape;
	[System.NonSerialized]public Transform lightRootPortrait;

	public Sprite goalIconGoal;
	public Sprite goalIconBreak;
	public Sprite goalIconColorSlot;
	public Sprite goalIconLinkSlot;
	public Sprite goalIconTrap;
	public Sprite goalIconBreakBlocker;
	public Sprite goalIconSpreader;
	public Sprite goalIconSpider;
	public Sprite goalIconPrince;
	public Sprite goalIconPrinceLeft;
	public Sprite goalIconPrinceRight;
	public Sprite goalIconStag;
	public Sprite goalIconCloth;
	public Sprite goalIconPumpkin;
	public Sprite goalIconCoach;
	public Sprite goalIconWishMagic;
	public Sprite goalIconSpreadSlot;
	public Sprite goalIconCheck;
	public Sprite[] goalIconColors;
	
	public ProgressBar progressBar;
	/// <summary>
	/// Index 0 is the start-of-bar marker and is drawn with no sprite; indices 1 to 3 mark the
	/// three star milestones.
	/// </summary>
	protected GameObject[] progressStars;
	/// <summary>
	/// One flag per milestone, so the sound and effect for a star fire only once. InitWithLevelData
	/// replaces the array with a new one.
	/// </summary>
	protected bool[] starsGained;

	public SpriteRenderer goalRail;
	public ProgressBar goalProgressBar;

	protected LevelData levelData;
	public Sprite FullStar, EmptyStar;
	public GameObject starEffect;

	/// <summary>
	/// A negative value hides the goal rail and goal progress bar in the normal layout. Zero or
	/// more shows them and replaces Rows - 1 as the target row distance in the prince progress
	/// calculation.
	/// </summary>
	public int goal_progress_x = -1;

	public GameObject PowerupMenuPortrait;
	public GameObject PowerupMenuLandscape;
	/// <summary>
	/// Empty markers inside each layout; Start creates a powerup menu at each one.
	/// </summary>
	GameObject powerupPositionPortrait;
	GameObject powerupPositionLandscape;

	[System.NonSerialized]public UIPowerupManager powerupMenuLandscape;
	[System.NonSerialized]public UIPowerupManager powerupMenuPortrait;

	[System.NonSerialized]public TextMesh textScorePortrait;
	[System.NonSerialized]public TextMesh textLoseConditionPortrait;

	[System.NonSerialized]public TextMesh textScoreLandscape;
	[System.NonSerialized]public TextMesh textLoseConditionLandscape;

	protected GameObject boardGO;

	public Transform tutorialPosition;
	
	public BoardEvolution boardEvolution;
	public Transform butterflyTarget, butterflyTargetCurrentPos;
	
	[System.NonSerialized]public Board board;
	/// <summary>
	/// Main camera size as it was in Awake. The landscape layout restores it exactly and the
	/// portrait layout derives from it, so repeated layouts never compound.
	/// </summary>
	private float initialOrtoSize;
	
	public float floatingTextTimer = 0.6f;

	public Camera landscapeCamera, portraitCamera;

	public Sprite backSpriteUp;
	public Sprite backSpriteDown;
	public Sprite backSpriteLeft;
	public Sprite backSpriteRight;
	
	public Sprite backSpriteLeftUp;
	public Sprite backSpriteLeftDown;
	public Sprite backSpriteRightUp;
	public Sprite backSpriteRightDown;
	
	public GameObject puffPrefab;

	public GameObject buttonFairyDust;
	
	/// <summary>
	/// Moves left at the moment OnFreeFall ran.
	/// </summary>
	private int remainedMoves;

	private bool isFreeFall;

	/// <summary>
	/// Star rating from PinsRatings at the start of free fall, stored as a float.
	/// </summary>
	private float onFreeFallInitialScore;

	public Vector3 BoardCenter
	{
		get { return  boardCenter.position;}
	}
	
	public GameObject boardFrame;

	private void Awake()
	{
		initialOrtoSize = Camera.main.orthographicSize;

		boardCenter = transform.Find("rama/BoardCenter");
		
		boardGO = transform.FindChild("rama").gameObject;
		
		progressStars = new GameObject[4];
		
		for(int i = 0; i < 4; i++)
		{
			// star0 to star3 are siblings of the progress bar under its parent; a missing name
			// makes FindChild return null and this line throws.
			progressStars[i] = progressBar.transform.parent.FindChild("star" + i).gameObject;
		}
		
		GameObject uLandscape = transform.Find("rama/Landscape").gameObject;
		GameObject uPortrait = transform.Find("rama/Portrait").gameObject;
		
		// Each named child must exist under both layout roots. Otherwise getChildGameObject
		// returns null and the GetComponent call throws.
		moveDisplayPortrait = getChildGameObject(uPortrait, "TextMoves").GetComponent<TextMesh>();
		moveDisplayLandscape = getChildGameObject(uLandscape, "TextMoves").GetComponent<TextMesh>();
		scoreDisplayPortrait = getChildGameObject(uPortrait, "TextScore").GetComponent<TextMesh>();
		scoreDisplayLandscape = getChildGameObject(uLandscape, "TextScore").GetComponent<TextMesh>();

		textScorePortrait = getChildGameObject(uPortrait, "TextScoreTitle").GetComponent<TextMesh>();
		textLoseConditionPortrait = getChildGameObject(uPortrait, "TextMovesTitle").GetComponent<TextMesh>();
		
		textScoreLandscape = getChildGameObject(uLandscape, "TextScoreTitle").GetComponent<TextMesh>();
		textLoseConditionLandscape = getChildGameObject(uLandscape, "TextMovesTitle").GetComponent<TextMesh>();

		powerupPositionLandscape = getChildGameObject(uLandscape, "PowerupMenuPosition");
		powerupPositionPortrait = getChildGameObject(uPortrait, "PowerupMenuPosition");

		boardFrame = transform.Find("rama/BoardFrame").gameObject;
	}

	private void Start()
	{
		// The menu is created at the marker's world position and then parented to it. Copying the
		// marker's local scale sizes the menu to match its anchor.
		powerupMenuLandscape = (Instantiate(PowerupMenuLandscape, powerupPositionLandscape.transform.position, Quaternion.identity) as GameObject).GetComponent<UIPowerupManager>();
		powerupMenuLandscape.transform.parent = powerupPositionLandscape.transform;

		powerupMenuLandscape.transform.localScale = powerupPositionLandscape.transform.localScale;

		powerupMenuPortrait = (Instantiate(PowerupMenuPortrait, powerupPositionPortrait.transform.position, Quaternion.identity) as GameObject).GetComponent<UIPowerupManager>();
		powerupMenuPortrait.transform.parent = powerupPositionPortrait.transform;

		powerupMenuPortrait.transform.localScale = powerupPositionPortrait.transform.localScale;

		// Only the portrait menu gets SetMousePosition here. ScaleToScreen repeats the call after
		// every portrait layout.
		powerupMenuPortrait.SetMousePosition ();
	}

	public void InitWithLevelData(LevelData ld)
	{
		// Target and completed are zeroed here; the prince branch of UpdateNormalIconsDisplay
		// rewrites them later.
		this.levelData = ld;
		levelData.target = 0;
		levelData.completed = 0;
		Locale.SetFonts(gameObject);
		textScorePortrait.text = Locale.GetString("GAME_SCORE");
		textScoreLandscape.text = Locale.GetString("GAME_SCORE");
		// Reactivated first because a previous level with no lose condition may have hidden these
		// panels.
		textLoseConditionPortrait.transform.parent.gameObject.SetActive(true);
		textLoseConditionLandscape.transform.parent.gameObject.SetActive(true);
		// Moves takes priority over time when both are active. With neither, the titles are
		// blanked and their panels hidden.
		if(levelData.loseConditionMoves.Active)
		{
			textLoseConditionPortrait.text = Locale.GetString("GAME_MOVES");
			textLoseConditionLandscape.text = Locale.GetString("GAME_MOVES");
		}
		else if(levelData.loseConditionTime.Active)
		{
			textLoseConditionPortrait.text = Locale.GetString("GAME_TIME");
			textLoseConditionLandscape.text = Locale.GetString("GAME_TIME");
		}
		else
		{
			textLoseConditionPortrait.text = string.Empty;
			textLoseConditionLandscape.text = string.Empty;

			textLoseConditionPortrait.transform.parent.gameObject.SetActive(false);
			textLoseConditionLandscape.transform.parent.gameObject.SetActive(false);
		}
		
		// New flags mean a freshly loaded level plays every star effect again from zero.
		starsGained = new bool[4];
		
		remainedMoves = 0;
		
		isFreeFall = false;
		
		// First refresh. It reads starMilestones, the lose conditions and the win conditions, so
		// all of them must already be filled in.
		UpdateScoreDisplay();
	}

	/// <summary>
	/// The callback runs at once with no animation; a null callback is simply skipped.
	/// </summary>
	public void StartTransitionIn(System.Action action = null)
	{
		if(action != null) action();
	}

	/// <summary>
	/// Same as StartTransitionIn: the callback runs at once and null is skipped.
	/// </summary>
	public void StartTransitionOut(System.Action action = null)
	{	
		if(action != null) action();
	}

	/// <summary>
	/// The screen point is passed with z of 0, and the result's z is then replaced by the caller's
	/// depth. Only x and y come from the screen position.
	/// </summary>
	public Vector3 GetPositionFromScreenCoords(float x, float y, float z)
	{
		Vector3 v = Camera.main.ScreenToWorldPoint(new Vector3(x, y));
		v.z = z;
		
		return v;
	} 

	/// <summary>
	/// The element keeps its own depth. For example, (0, Screen.height) puts its pivot at the
	/// top-left corner of the screen.
	/// </summary>
	public void SnapElementToScreenPos(Transform trans, float x, float y)
	{
		Vector3 vec = GetPositionFromScreenCoords(x, y, trans.transform.position.z);
		
		trans.position = vec;
	}

	/// <summary>
	/// Starting at -1 guarantees the first ScaleToScreen call does a full layout.
	/// </summary>
	private int oldScreenWidth  = -1;
	private int oldScreenHeight = -1;

	public float scalePercentLandscape = 1f;
	public float scalePercentPortrait = 1f;

	/// <summary>
	/// The 4:3 reference used to size the portrait camera and to shrink the board on wide portrait
	/// screens.
	/// </summary>
	float referenceAspectRatio = 4f/3f;

	/// <summary>
	/// Maximum rightward shift of the character in the landscape layout, reached once the aspect is
	/// 1.7 or more.
	/// </summary>
	public float x_character_factor_portrait = 30f;

	/// <summary>
	/// Re-lays out only when the screen size changed since the last run, or when forced. It needs
	/// characterRoot, lightRoot, cinderellaCharacter and the layout roots to be assigned, and the
	/// portrait branch also reads levelData. Each branch sets the camera size, scales this object
	/// so the board fits, centres the board, swaps the active layout, and reparents the character
	/// and light.
	/// </summary>
	public void ScaleToScreen(bool forced = false)
	{
		if(oldScreenWidth != Screen.width || oldScreenHeight != Screen.height || forced)
		{
			Transform uPauseLandscape = transform.Find("UI_PauseLandscape");
			Transform uPausePortrait = transform.Find("UI_PausePortrait");
			
			Transform uLandscape = transform.Find("rama/Landscape");
			Transform uPortrait = transform.Find("rama/Portrait");
			Transform uCenter = transform.Find("rama");
			
			Camera powersCamera = null;
			
			// Both overlay cameras are optional. When present, they copy the main camera size so
			// their content lines up with the board.
			GameObject goCamera = GameObject.Find("PowersCamera");
			
			if(goCamera != null)
			{
				powersCamera = goCamera.GetComponent<Camera>();
			}
			
			Camera mastMaskCamera = null;
			GameObject goCameraMask = GameObject.Find("DimingMaskCamera");
			
			if(goCameraMask != null)
			{
				mastMaskCamera = goCameraMask.GetComponent<Camera>();
			}

			// Only a screen strictly wider than tall uses the landscape layout; a square screen
			// takes the portrait branch.
			if(Screen.width > Screen.height)
			{	
				Camera.main.orthographicSize = initialOrtoSize;
				
				if(powersCamera != null)
				{
					powersCamera.orthographicSize = Camera.main.orthographicSize;
				}
				
				if(mastMaskCamera != null)
				{
					mastMaskCamera.orthographicSize = Camera.main.orthographicSize;
				}
				
				Transform boardTopLeft = transform.Find("rama/Landscape/BoardTopLeft");
				Transform boardBottomRight = transform.Find("rama/Landscape/BoardBottomRight");
				
				// Dividing the corner distance by the current scale gives the board size at scale
				// 1. This lets the new scale be computed from scratch rather than relative to the
				// last one.
				float nX = (boardBottomRight.position.x - boardTopLeft.position.x) / transform.localScale.x;
				float nY = (boardTopLeft.position.y - boardBottomRight.position.y) / transform.localScale.y;
				
				float max_Orto = Camera.main.orthographicSize * 2f;
								
				// Visible world width: the visible height times the screen's width-to-height
				// ratio.
				float maxXOrto = max_Orto / Screen.height * Screen.width;

				float maxXScale = maxXOrto / nX;						
				float maxYScale = max_Orto / nY;
				
				// The smaller ratio wins so the board fits both ways. For example, with camera
				// size 5 on 1920x1080, the view is 10 high and about 17.78 wide. A board of 12 by
				// 8 gives 1.48 and 1.25, so the scale is 1.25.
				float scale = maxXScale > maxYScale ? maxYScale : maxXScale;

				transform.localScale = new Vector3(scale, scale, scale);

				GameObject uLandscapeDust = transform.Find("rama/Landscape/DustContainer").gameObject;
				GameObject uPortraitDust = transform.Find("rama/Portrait/DustContainer").gameObject;

				// The dust button's visibility carries over from whichever container was active
				// before, then moves to this layout's container.
				bool dustActive = false;

				if(buttonFairyDust != null)
				{
					dustActive = buttonFairyDust.activeInHierarchy;
				}

				buttonFairyDust = uLandscapeDust;
				buttonFairyDust.SetActive(dustActive);

				uPortraitDust.SetActive(false);

				uPauseLandscape.gameObject.SetActive(true);
				uLandscape.gameObject.SetActive(true);

				uPausePortrait.gameObject.SetActive(false);
				uPortrait.gameObject.SetActive(false);
				
				//Snap Buttons and Center
				
				SnapElementToScreenPos(uPauseLandscape, 0, 0f);
								
				Vector3 b = (boardTopLeft.position + boardBottomRight.position) / 2;		//Predict the board's new position
				
				// The landscape layout shifts the board right by a sixth of the visible height;
				// with camera size 5, that is 10 / 6, about 1.67 units.
				Vector3 sTo = Vector3.right * max_Orto / 6f;

				// The corners are children of rama, so shifting rama by b puts the board's
				// midpoint at the world origin before the offset is added.
				uCenter.transform.position -= b;
				uCenter.transform.position += sTo;

				// Reparenting and zeroing local positions drops any offset left over from the
				// other layout.
				characterRoot.transform.parent = characterRootLandscape;
				lightRoot.transform.parent = lightRootLandscape;

				characterRoot.transform.localPosition = Vector3.zero;
				cinderellaCharacter.transform.localPosition = Vector3.zero;

				float minAspect = 1.3f;
				float maxAspect = 1.7f;

				// Visible width over height, clamped to 1.3 to 1.7 and mapped to 0 to 1. For
				// example, 1024x768 gives 1.333, so t is about 0.083 and the shift is 2.5 with the
				// default factor of 30.
				float aspect = maxXOrto / max_Orto;

				if(aspect < minAspect)
					aspect = minAspect;

				if(aspect > maxAspect)
					aspect = maxAspect;

				float t = (aspect - minAspect) / (maxAspect - minAspect);

				cinderellaCharacter.transform.localPosition += Vector3.right * t * x_character_factor_portrait;

				characterRoot.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
				landscapeCamera.enabled = true;
				portraitCamera.enabled = false;
			}
			else
			{
				// Example: 1080x1920 gives 0.5625, which is under 5/8, so the camera size becomes
				// the initial size times 1.333 / 0.5625, about 2.37, times scalePercentPortrait.
				float aspectRatio = (float)Screen.width / (float)Screen.height;
				
				// Screens wider than 5:8 are treated as 5:8 when sizing the camera. For 768x1024
				// (0.75), the size is the initial size times 2.133.
				float clampedAspectRatio = Mathf.Min(aspectRatio, 5f / 8f);
				
				Camera.main.orthographicSize = initialOrtoSize * referenceAspectRatio / clampedAspectRatio * scalePercentPortrait;
				
				if(powersCamera != null)
				{
					powersCamera.orthographicSize = Camera.main.orthographicSize;
				}
				
				if(mastMaskCamera != null)
				{
					mastMaskCamera.orthographicSize = Camera.main.orthographicSize;
				}
				
				Transform boardTopLeft = transform.Find("rama/Portrait/BoardTopLeft");
				Transform boardBottomRight = transform.Find("rama/Portrait/BoardBottomRight");
				
				float nX = (boardBottomRight.position.x - boardTopLeft.position.x) / transform.localScale.x;
				float nY = (boardTopLeft.position.y - boardBottomRight.position.y) / transform.localScale.y;
				
				float max_Orto = Camera.main.orthographicSize * 2f;
								
				float maxXOrto = max_Orto / Screen.height * Screen.width;

				float maxXScale = maxXOrto / nX;						
				float maxYScale = max_Orto / nY;
				
				float scale = maxXScale > maxYScale ? maxYScale : maxXScale;
				
				// Only portrait screens wider than 3:4 shrink further. For example, 900x1000 (0.9)
				// divides the scale by 0.9 x 1.333 = 1.2, while 768x1024 (exactly 0.75) is left
				// alone.
				if(aspectRatio > 1f / referenceAspectRatio)
				{
					scale /= (aspectRatio * referenceAspectRatio);
				}

				transform.localScale = new Vector3(scale, scale, scale);

				GameObject uLandscapeDust = transform.Find("rama/Landscape/DustContainer").gameObject;
				GameObject uPortraitDust = transform.Find("rama/Portrait/DustContainer").gameObject;

				bool dustActive = false;

				if(buttonFairyDust != null)
				{
					dustActive = buttonFairyDust.activeInHierarchy;
				}

				buttonFairyDust = uPortraitDust;
				buttonFairyDust.SetActive(dustActive);

				uLandscapeDust.SetActive(false);

				uPauseLandscape.gameObject.SetActive(false);
				uLandscape.gameObject.SetActive(false);

				uPausePortrait.gameObject.SetActive(true);
				uPortrait.gameObject.SetActive(true);
				
				//Snap Buttons and Center

				SnapElementToScreenPos(uPausePortrait, 0f, Screen.height);

				Vector3 b = (boardTopLeft.position + boardBottomRight.position) / 2;		//Predict the board's new position
				
				// The board shifts down by the visible width times the aspect ratio, over 5. For
				// example, a visible height of 20 at 0.5625 gives a width of 11.25 and a shift of
				// about 1.27 units.
				Vector3 sTo = Vector3.down * maxXOrto / (5f / aspectRatio);
							
				uCenter.transform.position -= b;
				uCenter.transform.position += sTo;

				characterRoot.transform.parent = characterRootPortrait;
				lightRoot.transform.parent = lightRootPortrait;

				characterRoot.transform.localPosition = Vector3.zero;
				cinderellaCharacter.transform.localPosition = Vector3.zero;

				// The portrait pose depends on characterIndex: "Child" must match exactly, any
				// value starting with "Prince" takes the second pose, and everything else takes
				// the default.
				if(levelData.characterIndex == "Child")
				{
					cinderellaCharacter.transform.localPosition = Vector3.up * 55f;
					characterRoot.transform.localEulerAngles = new Vector3(-2f, 0f, 0f);
				}
				else if(levelData.characterIndex.StartsWith("Prince"))
				{
					cinderellaCharacter.transform.localPosition = new Vector3(10f, 20f, 0f);
					characterRoot.transform.localEulerAngles = new Vector3(-5f, 0f, 0f);
				}
				else
				{
					cinderellaCharacter.transform.localPosition = Vector3.up * 25f;
					characterRoot.transform.localEulerAngles = new Vector3(0f, 0f, -2f);
				}

				// The null check covers a layout that runs before Start has created the menu.
				if(powerupMenuPortrait != null)
					powerupMenuPortrait.SetMousePosition ();

				landscapeCamera.enabled = false;
				portraitCamera.enabled = true;
			}
			
			// Needs an active object named "Board" carrying a ConnectGame; otherwise this line
			// throws.
			ConnectGame m = GameObject.Find("Board").GetComponent<ConnectGame>();
			m.tutorialMask.ScaleToScreen();
			
			// The size is recorded only after a full layout, so a call that throws earlier will
			// lay out again next time.
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;

			MainController.Instance.loadingOverlay.ScaleToScreen();
		}
	}
	
	/// <summary>
	/// Redraws the counters, the goal slots, the progress bar and the stars from levelData. It also
	/// advances the move-counter enlargement timer by Time.deltaTime, so each call moves that
	/// effect along by one frame.
	/// </summary>
	public void UpdateScoreDisplay()
	{
		if(levelData.loseConditionMoves.Active)
		{			
			moveDisplayPortrait.text = "" + levelData.loseConditionMoves.GetAmountRemaining();
			moveDisplayLandscape.text = "" + levelData.loseConditionMoves.GetAmountRemaining();

			// While magnified_time is positive and the level is not won, both counters are drawn
			// at 1.5x and the timer counts down, clamped at zero. Otherwise they return to normal
			// size.
			if(levelData.loseConditionMoves.magnified_time > 0 && !levelData.CheckWinCondition())
			{
				float magnitude = 1.5f;

				if(levelData.loseConditionMoves.magnified_time > 0.7)
				{
					magnitude = (1.0f + (0.7f - levelData.loseConditionMoves.magnified_time)) * 1.5f;
				}

				if(levelData.loseConditionMoves.magnified_time < 0.3f)
				{
					magnitude = (1.0f - levelData.loseConditionMoves.magnified_time) * 1.5f;
				}
				
				moveDisplayPortrait.gameObject.transform.localScale = Vector3.one * 1.5f;
				moveDisplayLandscape.gameObject.transform.localScale = Vector3.one * 1.5f;
				
				levelData.loseConditionMoves.magnified_time -= Time.deltaTime;
				
				if(levelData.loseConditionMoves.magnified_time <= 0)
				{
					levelData.loseConditionMoves.magnified_time = 0;
				}
			}
			else
			{
				moveDisplayPortrait.gameObject.transform.localScale = Vector3.one;
				moveDisplayLandscape.gameObject.transform.localScale = Vector3.one;
			}
			
			
			
			// A few_moves flag turns both counters red until the level is won; otherwise they use
			// the normal dark brown.
			if(levelData.loseConditionMoves.few_moves && !levelData.CheckWinCondition())
			{
				moveDisplayPortrait.color = new Color(1f, 0f, 0f);
				moveDisplayLandscape.color = new Color(1f, 0f, 0f);
			}
			else
			{
				moveDisplayPortrait.color = new Color(0.29f, 0.18f, 0.13f);
				moveDisplayLandscape.color = new Color(0.29f, 0.18f, 0.13f);
			}
		}
		else if(levelData.loseConditionTime.Active)
		{
			// A time limit shows GetAmountRemaining with no formatting.
			moveDisplayPortrait.text = "" + levelData.loseConditionTime.GetAmountRemaining();
			moveDisplayLandscape.text = "" + levelData.loseConditionTime.GetAmountRemaining();
		}
		else
		{
			moveDisplayPortrait.text = string.Empty;
			moveDisplayLandscape.text = string.Empty;
		}

		scoreDisplayPortrait.text = "" + levelData.totalScore;
		scoreDisplayLandscape.text = "" + levelData.totalScore;

		// If the level has any deeds, the deed layout is used and the normal goal layout is not
		// drawn.
		if(levelData.NumDeeds() > 0)
		{
			UdateDeedsIconDisplay();
		}
		else
		{
			UpdateNormalIconsDisplay();
		}

		// The bar fills in bands: 0.33 up to the first milestone, then 0.25 per band after that.
		// With milestones 1000, 2000 and 4000: 500 gives 0.165, 1500 gives 0.455, 3000 gives 0.785
		// and 4000 gives 0.91.
		float progress = 0f;
		
		if(levelData.totalScore < levelData.starMilestones[0])
		{
			progress = (float)levelData.totalScore / (float)levelData.starMilestones[0] * 0.33f;
		}
		else if(levelData.totalScore < levelData.starMilestones[1])
		{
			progress = 0.330f + (float)(levelData.totalScore - levelData.starMilestones[0]) / (float)(levelData.starMilestones[1] - levelData.starMilestones[0]) * 0.25f;
		}
		else
		{
			progress = 0.660f + (float)(levelData.totalScore - levelData.starMilestones[1]) / (float)(levelData.starMilestones[2] - levelData.starMilestones[1]) * 0.25f;
		}
		
		// Past the last milestone the third band keeps growing, so this clamp holds the bar at
		// full. In the example above, that happens from 6720 points.
		if(progress > 1f)
		{
			progress = 1f;
		}
		
		progressBar.SetPercent(progress);

		SpriteRenderer rail = progressBar.GetComponent<SpriteRenderer>();
		Transform trans = progressBar.transform;
		
		float myBarWidth = rail.bounds.size.x / trans.localScale.x;

		// The marker sits the bar's width times progress to the right of butterflyTarget; at
		// progress 0.5 it is halfway along.
		butterflyTargetCurrentPos.position = butterflyTarget.position + Vector3.right * myBarWidth * progress;

		UpdateScoreStars();
	}

	/// <summary>
	/// Counts how many of the current level's milestones the score has reached, from 0 to the
	/// number of milestones. The milestones come from LevelManager, while the score comes from
	/// levelData.
	/// </summary>
	float getStars()
	{
		float amount = 0;
		
		for(int i = 0; i < LevelManager.GetCurrentLevel().starMilestones.Length; i++)
		{
			if(LevelManager.GetCurrentLevel().starMilestones[i] <= levelData.totalScore)
			{
				amount++;
			}
		}
		
		return amount;		 
	}

	/// <summary>
	/// Fills the slots in deed order and hides the goal rail and its bar. A deed takes a slot when
	/// it is incomplete, or when it is complete with a nonzero requirement; the loop stops after
	/// three slots.
	/// </summary>
	void UdateDeedsIconDisplay()
	{
		goalRail.gameObject.SetActive(false);
		goalProgressBar.gameObject.SetActive(false);

		int goal_slots = 0;

		for (int d = 0; d < levelData.NumDeeds(); d++)
		{
			Deed deed = levelData.GetDeed(d);

			WinConditionTiles tile = deed.winConditionsTile;

			if(!tile.IsComplete())
			{
				// The slot shows how many tiles are still needed and clears any earlier check
				// mark.
				goalDisplay[goal_slots].text = "" + (tile.amountRequired - tile.currentAmount);
				goalDisplay[goal_slots].alignment = TextAlignment.Right;
				goalDisplay[goal_slots].anchor = TextAnchor.MiddleRight;
				
				goalChek[goal_slots].sprite = null;
				
				if (tile.tileType == typeof(NormalTile))
				{
					// Colour values start at 1, so colour 1 maps to goalIconColors[0]; tileColor
					// must be at least 1.
					goalIcon[goal_slots].sprite = goalIconColors[(int)tile.tileColor - 1];
				}
				else if (tile.tileType == typeof(GoalTile))
				{
					goalIcon[goal_slots].sprite = goalIconGoal;
				}
				else if (tile.tileType == typeof(DeerTile))
				{
					goalIcon[goal_slots].sprite = goalIconStag;
				}
				else if (tile.tileType == typeof(BreakableSlot))
				{
					goalIcon[goal_slots].sprite = goalIconBreak;
				}
				else if (tile.tileType == typeof(ColorSlot))
				{
					goalIcon[goal_slots].sprite = goalIconColorSlot;
				}
				else if (tile.tileType == typeof(LinkSlot))
				{
					goalIcon[goal_slots].sprite = goalIconLinkSlot;
				}
				else if (tile.tileType == typeof(TrappedTile))
				{
					goalIcon[goal_slots].sprite = goalIconTrap;
				}
				else if (tile.tileType == typeof(BlockerBreakTile))
				{
					goalIcon[goal_slots].sprite = goalIconBreakBlocker;
				}
				else if (tile.tileType == typeof(SpreaderTile))
				{
					goalIcon[goal_slots].sprite = goalIconSpreader;
				}
				else if (tile.tileType == typeof(AmberTile))
				{
					// Amber and spider conditions share the spider icon.
					goalIcon[goal_slots].sprite = goalIconSpider;
				}
				else if (tile.tileType == typeof(SpiderTile))
				{
					goalIcon[goal_slots].sprite = goalIconSpider;
				}
				else if (tile.tileType == typeof(PumpkinTile))
				{
					goalIcon[goal_slots].sprite = goalIconPumpkin;
				}
				else if (tile.tileType == typeof(Coach))
				{
					goalIcon[goal_slots].sprite = goalIconCoach;
				}
				else if (tile.tileType == typeof(DressFragment))
				{
					goalIcon[goal_slots].sprite = goalIconCloth;
				}

				// Deeds up to and including currentDeed are drawn at full strength; later ones are
				// greyed and faded. Reading materials gives this renderer its own material copies,
				// so the change does not spread to other icons.
				if(d <= levelData.currentDeed)
				{
					goalIcon[goal_slots].materials[0].SetFloat ("_EffectAmount", 0f);
					goalIcon[goal_slots].materials[0].SetFloat ("_Alpha", 1f);

					goalDisplay[goal_slots].color = new Color(1f, 1f, 1f, 1f);
				}
				else
				{
					goalIcon[goal_slots].materials[0].SetFloat ("_EffectAmount", 1f);
					goalIcon[goal_slots].materials[0].SetFloat ("_Alpha", 0.6f);

					goalDisplay[goal_slots].color = new Color(0, 0, 0, 0.3f);
				}

				goal_slots++;
			}
			else if(tile.amountRequired > 0)
			{
				goalDisplay[goal_slots].text = "";
				
				// The check pops in over successive calls: 0.5, then 1.0 (0.7 is raised to 1),
				// 1.2, 1.4, 1.6, 1.8, 1.8, then back down 1.6, 1.4, 1.2, and it rests at 1.0.
				if(goalCheckScale[goal_slots] == 0f)
				{
					goalCheckScale[goal_slots] = 0.5f;
					goalChekScaleStep[goal_slots] = 0.2f;
					goalChek[goal_slots].sprite = goalIconCheck;
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				else
				{
					
					goalCheckScale[goal_slots] += goalChekScaleStep[goal_slots];
					if(goalCheckScale[goal_slots] > 1.8f)
					{
						goalCheckScale[goal_slots] = 1.8f;
						goalChekScaleStep[goal_slots] = -0.2f;
					}
					
					if(goalCheckScale[goal_slots] < 1f)
					{
						goalCheckScale[goal_slots] = 1f;
					}
					
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}

				goal_slots++;
			}

			//Numero mágico
			if(goal_slots >= 3)
				break;
		}
	}


	/// <summary>
	/// Fills up to three slots from the level's tile win conditions, then adds lasso, wish magic
	/// and spreadable slot conditions. If nothing is shown, it falls back to the score target, and
	/// it blanks any unused slots.
	/// </summary>
	void UpdateNormalIconsDisplay()
	{
		int goal_slots = 0;
		
		// The goal rail and its bar are shown only when goal_progress_x is set.
		if(goal_progress_x >= 0)
		{
			goalRail.gameObject.SetActive(true);
			goalProgressBar.gameObject.SetActive(true);
		}
		else
		{
			goalRail.gameObject.SetActive(false);
			goalProgressBar.gameObject.SetActive(false);
		}
		
		for(int i = 0; i < levelData.winConditionsTiles.Count; i++)
		{
			WinConditionTiles tile = levelData.winConditionsTiles[i];
			
			if(!tile.IsComplete())
			{	
				goalDisplay[goal_slots].text = "" + (tile.amountRequired - tile.currentAmount);
				goalDisplay[goal_slots].alignment = TextAlignment.Right;
				goalDisplay[goal_slots].anchor = TextAnchor.MiddleRight;
				
				goalChek[goal_slots].sprite = null;
				
				if(tile.tileType == typeof(NormalTile))
				{
					// Colour values start at 1, as in the deed layout.
					goalIcon[goal_slots].sprite = goalIconColors[(int)tile.tileColor -1];
				}
				else if(tile.tileType == typeof(GoalTile))
				{
					goalIcon[goal_slots].sprite = goalIconGoal;
				}
				else if(tile.tileType == typeof(DeerTile))
				{
					goalIcon[goal_slots].sprite = goalIconStag;
				}
				else if(tile.tileType == typeof(BreakableSlot))
				{
					goalIcon[goal_slots].sprite = goalIconBreak;
				}
				else if(tile.tileType == typeof(ColorSlot))
				{
					goalIcon[goal_slots].sprite = goalIconColorSlot;
				}
				else if(tile.tileType == typeof(LinkSlot))
				{
					goalIcon[goal_slots].sprite = goalIconLinkSlot;
				}
				else if(tile.tileType == typeof(TrappedTile))
				{
					goalIcon[goal_slots].sprite = goalIconTrap;
				}
				else if(tile.tileType == typeof(BlockerBreakTile))
				{
					goalIcon[goal_slots].sprite = goalIconBreakBlocker;
				}
				else if(tile.tileType == typeof(SpreaderTile))
				{
					goalIcon[goal_slots].sprite = goalIconSpreader;
				}
				
				else if(tile.tileType == typeof(AmberTile))
				{
					goalIcon[goal_slots].sprite = goalIconSpider;
				}
				else if(tile.tileType == typeof(PrinceTile))
				{
					// Scans the grid for a prince and a cindy tile and stops once both are found.
					// Board must be assigned before this runs.
					PrinceTile prince = null;
					CindyTile cindy = null;
					
					for(int r = 0; r < board.Rows; r++)
					{
						for(int c = 0; c < board.Cols; c++)
						{
							if(board[r, c] is PrinceTile)
								prince = board[r, c] as PrinceTile;
							
							if(board[r, c] is CindyTile)
								cindy = board[r, c] as CindyTile;
							
							if(prince != null && cindy != null)
								break;
						}
						
						if(prince != null && cindy != null)
							break;
					}
					
					// Progress toward the prince is tracked on a three-step scale.
					float amount = 3f;
					
					float currentStep = 0f;
					
					if(prince != null && cindy != null)
					{
						float targetStarLine = (float)(board.Rows - 1);
						if(goal_progress_x >= 0)
							targetStarLine = (float)goal_progress_x;
						
						// Example: with 9 rows the target is 8. If the two tiles are 3 rows apart,
						// currentTarget is 5, so the step is (8 - 5) x 3 / 8 = 1.125. The bar then
						// shows 0.625 and completed is 1.
						float currentTarget = targetStarLine - Mathf.Abs(cindy.GridPos.row - prince.GridPos.row);
						
						if(currentTarget < 0)
							currentTarget = 0;
						
						// Being on the same row still counts as one row short when the columns
						// differ. At target 8 that gives a step of 0.375 and a bar of 0.875.
						if(currentTarget == targetStarLine)
						{
							float cols = Mathf.Abs(cindy.GridPos.col - prince.GridPos.col);
							
							if(cols != 0)
							{
								currentTarget = targetStarLine - 1;
							}
						}
						
						currentStep = (targetStarLine - currentTarget) * amount / targetStarLine;
						
						levelData.target = (int)amount;
						levelData.completed = (int)(amount - currentStep);
						
						goalProgressBar.jump = true;
						goalProgressBar.SetPercent((amount - currentStep) / amount);
					}
					
					// The prince goal takes all three slots. The left icon starts currentStep
					// units left of the right icon, which is fixed at x 1.56, and the loop stops
					// here.
					goalIcon[0].sprite = goalIconPrinceLeft;
					goalIcon[1].sprite = null;
					goalIcon[0].gameObject.transform.localPosition = new Vector3(1.56f - currentStep, 0 ,-2);
					goalIcon[2].sprite = goalIconPrinceRight;
					goalIcon[2].gameObject.transform.localPosition = new Vector3(1.56f, 0 ,-2);
					
					goalDisplay[0].text = "";
					goalDisplay[1].text = "";
					goalDisplay[2].text = "";
					
					goal_slots = 3;
					break;
				}
				else if(tile.tileType == typeof(SpiderTile))
				{
					goalIcon[goal_slots].sprite = goalIconSpider;
				}
				else if(tile.tileType == typeof(PumpkinTile))
				{
					goalIcon[goal_slots].sprite = goalIconPumpkin;
				}
				else if(tile.tileType == typeof(Coach))
				{
					goalIcon[goal_slots].sprite = goalIconCoach;
				}
				else if (tile.tileType == typeof(DressFragment))
				{
					goalIcon[goal_slots].sprite = goalIconCloth;
				}
				
				goal_slots++;
			}
			else if(tile.amountRequired > 0)
			{
				goalDisplay[goal_slots].text = "";
				
				// A completed prince goal shows the prince icon at 0.75 scale and a full bar, with
				// target and completed both set to 10.
				if(tile.tileType == typeof(PrinceTile))
				{
					goalIcon[goal_slots].sprite = goalIconPrince;
					goalIcon[goal_slots].gameObject.transform.localPosition = new Vector3(1.56f, 0 ,-2);
					goalIcon[goal_slots].gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
					
					goalChek[goal_slots].gameObject.transform.localPosition = new Vector3(0, 0 ,-2);
					
					levelData.target = 10;
					levelData.completed = 10;
					goalProgressBar.jump = true;
					goalProgressBar.SetPercent(1f);
				}
				
				// Same check-mark pop sequence as in the deed layout.
				if(goalCheckScale[goal_slots] == 0f)
				{
					goalCheckScale[goal_slots] = 0.5f;
					goalChekScaleStep[goal_slots] = 0.2f;
					goalChek[goal_slots].sprite = goalIconCheck;
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				else
				{
					goalCheckScale[goal_slots] += goalChekScaleStep[goal_slots];
					if(goalCheckScale[goal_slots] > 1.8f)
					{
						goalCheckScale[goal_slots] = 1.8f;
						goalChekScaleStep[goal_slots] = -0.2f;
					}
					
					if(goalCheckScale[goal_slots] < 1f)
					{
						goalCheckScale[goal_slots] = 1f;
					}
					
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				
				goal_slots++;
			}
			
			if(goal_slots >= 3)
				break;
		}
		
		// Leftover slots take the lasso, wish magic and spreadable slot conditions, in that order.
		// Each shows its remaining count while incomplete, or a popping check once done.
		if(goal_slots < 3)
		{
			if(levelData.winConditionLasso != null && !levelData.winConditionLasso.IsComplete())
			{	
				goalDisplay[goal_slots].text = "" + (levelData.winConditionLasso.amountRequired - levelData.winConditionLasso.currentAmount);
				goalDisplay[goal_slots].alignment = TextAlignment.Right;
				goalDisplay[goal_slots].anchor = TextAnchor.MiddleRight;
				
				goalIcon[goal_slots].sprite = goalIconSpider;
				goalChek[goal_slots].sprite = null;
				
				goal_slots++;
			}
			
			if(levelData.winConditionLasso != null && levelData.winConditionLasso.IsComplete() && levelData.winConditionLasso.amountRequired > 0)
			{
				goalDisplay[goal_slots].text = "";
				
				if(goalCheckScale[goal_slots] == 0f)
				{
					goalCheckScale[goal_slots] = 0.5f;
					goalChekScaleStep[goal_slots] = 0.2f;
					goalChek[goal_slots].sprite = goalIconCheck;
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				else
				{
					goalCheckScale[goal_slots] += goalChekScaleStep[goal_slots];
					if(goalCheckScale[goal_slots] > 1.8f)
					{
						goalCheckScale[goal_slots] = 1.8f;
						goalChekScaleStep[goal_slots] = -0.2f;
					}
					
					if(goalCheckScale[goal_slots] < 1f)
					{
						goalCheckScale[goal_slots] = 1f;
					}
					
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				
				goal_slots++;
			}
			
			if(goal_slots < 3 && levelData.winConditionWishMagic != null && !levelData.winConditionWishMagic.IsComplete())
			{	
				goalDisplay[goal_slots].text = "" + (levelData.winConditionWishMagic.AmountRequired() - levelData.winConditionWishMagic.AmountCompleted());
				goalDisplay[goal_slots].alignment = TextAlignment.Right;
				goalDisplay[goal_slots].anchor = TextAnchor.MiddleRight;
				
				goalIcon[goal_slots].sprite = goalIconWishMagic;
				goalChek[goal_slots].sprite = null;
				
				goal_slots++;
			}
			
			if(goal_slots < 3 && levelData.winConditionWishMagic != null && levelData.winConditionWishMagic.IsComplete() && levelData.winConditionWishMagic.AmountRequired() > 0)
			{
				goalDisplay[goal_slots].text = "";
				
				if(goalCheckScale[goal_slots] == 0f)
				{
					goalCheckScale[goal_slots] = 0.5f;
					goalChekScaleStep[goal_slots] = 0.2f;
					goalChek[goal_slots].sprite = goalIconCheck;
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				else
				{
					goalCheckScale[goal_slots] += goalChekScaleStep[goal_slots];
					if(goalCheckScale[goal_slots] > 1.8f)
					{
						goalCheckScale[goal_slots] = 1.8f;
						goalChekScaleStep[goal_slots] = -0.2f;
					}
					
					if(goalCheckScale[goal_slots] < 1f)
					{
						goalCheckScale[goal_slots] = 1f;
					}
					
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				
				goal_slots++;
			}
			
			if(goal_slots < 3 && levelData.winConditionSpreadableSlot != null && !levelData.winConditionSpreadableSlot.IsComplete())
			{	
				goalDisplay[goal_slots].text = "" + (levelData.winConditionSpreadableSlot.AmountRequired() - levelData.winConditionSpreadableSlot.AmountCompleted());
				goalDisplay[goal_slots].alignment = TextAlignment.Right;
				goalDisplay[goal_slots].anchor = TextAnchor.MiddleRight;
				
				goalIcon[goal_slots].sprite = goalIconSpreadSlot;
				goalChek[goal_slots].sprite = null;
				
				goal_slots++;
			}
			
			if(goal_slots < 3 && levelData.winConditionSpreadableSlot != null && levelData.winConditionSpreadableSlot.IsComplete() && levelData.winConditionSpreadableSlot.AmountRequired() > 0)
			{
				goalDisplay[goal_slots].text = "";
				
				if(goalCheckScale[goal_slots] == 0f)
				{
					goalCheckScale[goal_slots] = 0.5f;
					goalChekScaleStep[goal_slots] = 0.2f;
					goalChek[goal_slots].sprite = goalIconCheck;
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				else
				{
					goalCheckScale[goal_slots] += goalChekScaleStep[goal_slots];
					if(goalCheckScale[goal_slots] > 1.8f)
					{
						goalCheckScale[goal_slots] = 1.8f;
						goalChekScaleStep[goal_slots] = -0.2f;
					}
					
					if(goalCheckScale[goal_slots] < 1f)
					{
						goalCheckScale[goal_slots] = 1f;
					}
					
					goalChek[goal_slots].transform.localScale = Vector3.one * goalCheckScale[goal_slots];
				}
				
				goal_slots++;
			}
			
		}
		
		// If nothing took a slot, slot 0 shows the localized LEVEL_TARGET label and the points
		// still needed, left-aligned. winConditionScore must be non-null here.
		if(goal_slots == 0)
		{
			WinConditionScore scoreTile = levelData.winConditionScore;
			
			if(!scoreTile.IsComplete())
			{
				goalIcon[0].sprite = null;
				goalChek[0].sprite = null;
				goalDisplay[0].text = Locale.GetString("LEVEL_TARGET") + " " + (scoreTile.targetScore - scoreTile.currentScore);
				goalDisplay[0].alignment = TextAlignment.Left;
				goalDisplay[0].anchor = TextAnchor.MiddleLeft;
				
				goal_slots++;
			}
		}
		
		if(goal_slots < 3)
		{
			// Unused slots are blanked so no text or icons stay behind from earlier refreshes.
			for(int i = goal_slots; i < 3; i++)
			{
				goalDisplay[i].text = "";
				goalIcon[i].sprite = null;
				goalChek[i].sprite = null;
			}
		}
	}

	/// <summary>
	/// Returns the goal icon that the dress-fragment condition occupies, counting slots the same
	/// way the normal layout does. The result is capped at the last icon, and it is null when the
	/// level has no such condition.
	/// </summary>
	public Transform GetDressFragmentFinalPosition(DressFragment fragment)
	{
		int goal_slots = 0;
		
		for(int i = 0; i < levelData.winConditionsTiles.Count; i++)
		{
			WinConditionTiles tile = levelData.winConditionsTiles[i];

			if(tile.tileType == typeof(DressFragment))
			{
				return goalIcon[Mathf.Min(goal_slots, goalIcon.Length - 1)].gameObject.transform;
			}

			if(!tile.IsComplete() || tile.amountRequired > 0)
				goal_slots++;
		}

		return null;
	}

	/// <summary>
	/// Returns null when the level has no pumpkin win condition.
	/// </summary>
	public Transform GetPumpkinFinalPosition(PumpkinTile pumpkin)
	{
		int goal_slots = 0;
		
		for(int i = 0; i < levelData.winConditionsTiles.Count; i++)
		{
			WinConditionTiles tile = levelData.winConditionsTiles[i];
			
			if(tile.tileType == typeof(PumpkinTile))
			{
				return goalIcon[goal_slots].gameObject.transform;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Same slot counting as GetDressFragmentFinalPosition, applied to the coach condition.
	/// </summary>
	public Transform GetCoachFinalPosition(Coach coach)
	{
		int goal_slots = 0;
		
		for(int i = 0; i < levelData.winConditionsTiles.Count; i++)
		{
			WinConditionTiles tile = levelData.winConditionsTiles[i];
			
			if(tile.tileType == typeof(Coach))
			{
				return goalIcon[Mathf.Min(goal_slots, goalIcon.Length - 1)].gameObject.transform;
			}

			if(!tile.IsComplete() || tile.amountRequired > 0)
				goal_slots++;
		}
		
		return null;
	}

	//New deed
	public void ChangeDeed()
	{
		// The next UpdateScoreDisplay draws the newly current deed at full strength.
		levelData.currentDeed++;
	}

	public bool FreeFall
	{
		get { return isFreeFall; }
	}

	/// <summary>
	/// Starts the board glitter, records the moves left and the star rating, and sets the flag read
	/// through FreeFall.
	/// </summary>
	public void OnFreeFall()
	{
		boardGO.transform.FindChild("BoardFrame/ShinyBoardGlitter").GetComponent<ParticleSystem>().enableEmission = true;

		remainedMoves = levelData.loseConditionMoves.GetAmountRemaining();

		isFreeFall = true;

		onFreeFallInitialScore = PinsRatings.ConvertToStars(LevelManager.CurrentLevelIndex(), levelData.totalScore, 0);

		// The next UpdateScoreStars call replaces numStars with the milestone count from getStars.
		levelData.numStars = (int)onFreeFallInitialScore;
	}
		
	/// <summary>
	/// Sets numStars, fills or empties the three milestone stars, and returns true if any star was
	/// newly reached on this call. A new star plays a sound, spawns the star effect at the star and
	/// plays the character's surprised animation, once per level.
	/// </summary>
	public bool UpdateScoreStars()
	{
		bool gainedNewStar = false;
		
		int stars = 0;
		
		levelData.numStars = (int)getStars();
		
		for(int i = 0; i < 3; i++)
		{
			SpriteRenderer star = progressStars[i + 1].GetComponent<SpriteRenderer>();
			
			if(levelData.totalScore >= levelData.starMilestones[i])
			{
				stars++;

				if(!starsGained[i])
				{
					gainedNewStar = true;
					
					// stars - 1 is the number of milestones met so far in this loop, so it ranges
					// from 0 to 2.
					Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.rating_star_sfx[stars - 1]);
					
					star.sprite = FullStar;
					
					Vector3 v = star.transform.position;
					v.z = -5f;
					GameObject go = Instantiate(starEffect, v, Quaternion.identity) as GameObject;
					
					// Each effect instance is removed after 6 seconds.
					Destroy(go, 6f);
					
					cinderellaCharacter.PlayAnim("surprised");
					
					starsGained[i] = true;
				}	
			}
			else
			{
				star.sprite = EmptyStar;
			}
		}

		return gainedNewStar;
	}
		
	/// <summary>
	/// Resets the markers to empty and spreads them along the bar at 0, a third, two thirds and the
	/// full width. Each one sits 2 units in front of the bar's local depth.
	/// </summary>
	public void PlaceScoreStars()
	{
		progressStars[0].GetComponent<SpriteRenderer>().sprite = null;
		
		for(int i = 1; i < 4; i++)
		{
			progressStars[i].GetComponent<SpriteRenderer>().sprite = EmptyStar;
		}
		
		SpriteRenderer rail = progressBar.GetComponent<SpriteRenderer>();
		Transform trans = progressBar.transform;
		
		float myBarWidth = rail.bounds.size.x / trans.lossyScale.x;
		Vector3 targetPos = new Vector3(trans.localPosition.x, trans.localPosition.y, trans.localPosition.z - 0.1f);
		
		float[] steps = new float[4]{0, 0.333333f, 0.66666f, 1f};
		
		for(int i = 0; i < 4; i++)
		{
			progressStars[i].transform.localPosition = new Vector3(steps[i] * myBarWidth, targetPos.y, targetPos.z - 2f);
		}
	}
	
	public void SpawnFloatingText(string text, Vector2 pos)
	{
	}
	
	/// <summary>
	/// Searches the object and all its active descendants, including the object itself, and returns
	/// the first one with an exact name match, or null if none matches.
	/// </summary>
	public static GameObject getChildGameObject(GameObject fromGameObject, string withName) 
	{
		Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>();
		
		foreach (Transform t in ts)
		{
			if (t.gameObject.name == withName) 
			{
				return t.gameObject;
			}
		}
		
		return null;
	}

	/// <summary>
	/// The puff appears 5 units in front of the counter that is visible in the current orientation,
	/// while the coroutine scales both counters.
	/// </summary>
	public void HighLightMoves()
	{
		GameObject moves = moveDisplayPortrait.gameObject;

		if(Screen.width > Screen.height)
		{
			moves = moveDisplayLandscape.gameObject;
		}

		GameObject puff = Instantiate(puffPrefab, moves.transform.position + Vector3.back * 5f, Quaternion.identity) as GameObject;

		StartCoroutine(HighLightMoves(puff));
	}

	/// <summary>
	/// Both counters grow to 1.5x over 0.5 s. The puff plays after 0.05 s, and 0.5 s later the
	/// counters shrink back over 0.5 s as the puff is destroyed.
	/// </summary>
	protected IEnumerator HighLightMoves(GameObject puff)
	{
		LeanTween.scale(moveDisplayPortrait.gameObject, Vector3.one * 1.5f, 0.5f);
		LeanTween.scale(moveDisplayLandscape.gameObject, Vector3.one * 1.5f, 0.5f);

		yield return new WaitForSeconds(0.05f);

		puff.GetComponent<ParticleSystem>().Play();

		yield return new WaitForSeconds(0.5f);

		LeanTween.scale(moveDisplayPortrait.gameObject, Vector3.one, 0.5f);
		LeanTween.scale(moveDisplayLandscape.gameObject, Vector3.one, 0.5f);

		Destroy(puff);
	}

	/// <summary>
	/// Clears the sprite, icon and prefab references when this component is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		
		FullStar = null;
		EmptyStar = null;
		
		for(int i = 0; i < goalIcon.Length; i++)
		{
			goalIcon[i] = null;
		}
		
		for(int i = 0; i < goalChek.Length; i++)
		{
			goalChek[i] = null;
		}
		
		goalIconBreak = null;
		goalIconColorSlot = null;
		goalIconLinkSlot = null;
		goalIconSpreader = null;
		goalIconSpider = null;
		goalIconPrince = null;
		goalIconPrinceLeft = null;
		goalIconPrinceRight = null;
		goalIconCloth = null;
		goalIconPumpkin = null;
		
		puffPrefab = null;
	}
}

/*
 * Base class for powerup buttons. Activate stores the game and raises the icon, then ConnectGame
 * is expected to poll UpdatePowerup, which subclasses implement. When a subclass commits to a
 * target it calls ActionStarted, which leaves selection mode and lowers the icon. Finished, called
 * when the effect ends, consumes one powerup, refreshes the count label and notifies the game. The
 * static bPowerupInUse flag is shared by every powerup button.
 */
using UnityEngine;

public abstract class UIPowerup : MonoBehaviour
{ 
    /// <summary>
    /// True from ActionStarted until Finished, across all powerup buttons.
    /// </summary>
    public static bool bPowerupInUse = false;
	
	protected ConnectGame gameLogic;
	
	public Sprite activeSprite; // The sprite to use if this powerup can be activated and it's currently active
	public Sprite inactiveSprite; // The sprite to use if this powerup can be activated and it's currently inactive
	/// <summary>
	/// Subclasses set this once a target is chosen so further polling does nothing; OnActivate
	/// clears it.
	/// </summary>
	protected bool inputDone;
	/// <summary>
	/// Tracks whether the icon is currently enlarged, so the 0.1 scale step is applied and undone
	/// only once.
	/// </summary>
	public bool down;
	public SpriteRenderer centralIcon;
	public SpriteRenderer closeIcon;
	
	protected bool disableInput = false;
    public Powerup.Types powerupId;

    /// <summary>
    /// A count of 0 shows "+" instead of a number.
    /// </summary>
    public void SetAmount(int value)
    {
        if (value != 0)
        {
            transform.FindChild("PowerupCount").GetComponent<TextMesh>().text = value.ToString();
        }
        else
        {
            transform.FindChild("PowerupCount").GetComponent<TextMesh>().text = "+";
        }
    }

    public virtual void DarkenIcon(bool value)
    {
        if (value)
        {
            GetComponent<SpriteRenderer>().color = Color.gray;
        }
        else
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
    }

    protected virtual void OnActivate()
    {
        inputDone = false;
    }

    public void DisableInput(bool disableInput = true)
    {
        this.disableInput = disableInput;
    }
    
    public bool IsInputDisabled()
    {
        return disableInput;
    }

    /// <summary>
    /// When input is disabled nothing happens and gameLogic is not set. ActionStarted and Finished
    /// rely on gameLogic, so Activate must have run first.
    /// </summary>
    public void Activate(ConnectGame caller)
    {
        if (disableInput)
        {
            return;
        }
        gameLogic = caller;
        ActivateIcon(true);
        OnActivate();
    }

    public virtual void UpdatePowerup()
    {

    }

    public void UpdateCount()
    {
        SetAmount(PowerupManager.Instance.GetPowerupCount(powerupId));
    }

    public void ActionStarted()
    {
        gameLogic.LeaveSelectionMode(false);
        Singleton<UIInputManager>.Instance.DisableScreenRotation();
        bPowerupInUse = true;
		ActivateIcon(false);

		gameLogic.OnPowerupActionStarted();
    }

    /// <summary>
    /// The touched powerup and tutorial state are read from the object named "Board", not from
    /// gameLogic. During a tutorial step that forces this powerup type nothing is consumed.
    /// Otherwise one is removed only when the count is above 0, so it never goes negative. The
    /// label is refreshed after the removal and before the game callbacks.
    /// </summary>
    public void Finished(bool consume = true)
    {
        ActivateIcon(false);

        ConnectGame boardLogic = GameObject.Find("Board").GetComponent<ConnectGame>();
        if (boardLogic.touchedPowerup == this) {
            boardLogic.touchedPowerup = null;
        }
        
        if (boardLogic.tutorialActive) {
            TutorialStepData td = boardLogic.levelData.CurrentTutorialData();
            if (td.forcePowerup && (td.forcePowerupType == powerupId)) {
                consume = false;
            }
        }
        
        if (consume && ((PowerupManager.Instance.GetPowerupCount(powerupId)) > 0) )
        {
            PowerupManager.Instance.RemovePowerup(powerupId);
        }
        SetAmount(PowerupManager.Instance.GetPowerupCount(powerupId));
		gameLogic.OnPowerupFinished();
		
		
        gameLogic.UsePowerup(powerupId);
        Singleton<UIInputManager>.Instance.EnableScreenRotation(true);
        bPowerupInUse = false;
    }

    /// <summary>
    /// Pressing twice leaves the scale at 1.1 rather than 1.2 because of the down guard. The close
    /// icon is hidden in both branches.
    /// </summary>
    public virtual bool ActivateIcon(bool activate)
    {
        if (disableInput)
        {
            return false;
        }
        if (activate)
        {
            if (!down)
            {
                // Make bigger if it wasn't already down
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x + 0.1f,
                                                              gameObject.transform.localScale.x + 0.1f, 1f);
            }
            down = true;

            GameObject greenGlow = transform.Find("PoweupGlow").gameObject;
            greenGlow.SetActive(true);

			if(activeSprite != null) {
				GetComponent<SpriteRenderer>().sprite = activeSprite;
			}
			
          	closeIcon.gameObject.SetActive(false);
        }
        else
        {
            if (down)
            {
                // Restore size if it was previously down
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f,
                                                              gameObject.transform.localScale.x - 0.1f,
                                                              1f);
            }
            down = false;

            GameObject greenGlow = transform.Find("PoweupGlow").gameObject;
            greenGlow.SetActive(false);

            if(inactiveSprite != null) {
				GetComponent<SpriteRenderer>().sprite = inactiveSprite;
			}
        	
        	closeIcon.gameObject.SetActive(false);
        }

        return true;
    }

	/// <summary>
	/// The centre icon pops from zero to full scale over 0.3 seconds.
	/// </summary>
	public virtual void SwitchIcon() {
		if(centralIcon != null) {
			centralIcon.transform.localScale = Vector3.zero;
			LeanTween.scale(centralIcon.gameObject, Vector3.one, 0.3f);
		}
	}
}

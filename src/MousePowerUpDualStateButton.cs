/*
 * A power-up button with an Up and a Down state. Touch input (OnDown, OnCancel, OnPressed) grows
 * the icon by 0.1 while it is held and shows the "PoweupGlow" child. SetState applies the lasting
 * Down or Up look through scale, glow, the "Circle" child, a material float and animator flags.
 * SetAvailable swaps the coloured icon for a gray one and freezes the animator. Every method first
 * calls SetObjects, which lazily fills the shared icon, gray_icon, animator and fond references
 * that the rest of the class reads.
 */
using UnityEngine;

public class MousePowerUpDualStateButton : UIDualStateButton
{
	
	/// <summary>
	/// Gates OnDown, OnCancel, SetState and the normal press path; set through SetAvailable
	/// together with locked.
	/// </summary>
	public bool available = false;
	/// <summary>
	/// Current lasting state. The hold-to-grow effect in OnDown, OnCancel and OnPressed only runs
	/// while this is Up.
	/// </summary>
	public UIDualStateButton.State state = UIDualStateButton.State.Up;
	
	private Animator animator = null;
	private GameObject icon = null;
	private GameObject gray_icon = null; 
	public GameObject background = null;
	private SpriteRenderer fond = null;
	/// <summary>
	/// Set on the first SetObjects call so the PowerupIcon/GrayIcon choice is made once; later
	/// calls only refill null references.
	/// </summary>
	private bool icons_resolved = false;

	/// <summary>
	/// Picks which message an unavailable, non-buy button shows when pressed.
	/// </summary>
	public bool locked = true; 
	
	/// <summary>
	/// When unavailable, a press is passed straight to OnPress with no sound or message, ahead of
	/// the locked check.
	/// </summary>
	public bool buy = false; 

	public string desc = string.Empty; 
	
	public override void OnPressed()
	{
		// An unavailable button plays no click sound and never changes its icon scale.
		if (!available)
		{
			if (buy)
			{
				if (OnPress != null)
				{
					OnPress();
				}
			}
			else if (locked)
			{
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("POWERUP_LOCKED", 24, false), null, "Numbers", 0, -1f);
			}
			else
			{
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("COMPANION_UNAVAILABLE", 24, false), null, "Numbers", 0, -1f);
			}
			
			return;
		}
		
		// Icon references are resolved before every use; references already found are kept.
		this.SetObjects();
		if (state == UIDualStateButton.State.Up)
		{
			// Shrinks only if OnDown grew the icon, so growing and shrinking stay paired (1.0 to
			// 1.1 and back to 1.0).
			if (down)
			{
				down = false;
				icon.transform.localScale = new Vector3(icon.transform.localScale.x - 0.1f, icon.transform.localScale.y - 0.1f, 1f);
				
				GameObject glow = transform.Find("PoweupGlow").gameObject;
				if (glow.GetComponentInChildren<ShineMask>() != null)
				{
					glow.GetComponentInChildren<ShineMask>().StopShine();
				}
				
				glow.SetActive(false);
			}
		}
		else
		{
			// While in Down state, a press shows the description for 3 seconds instead of changing
			// the visuals.
			Singleton<UIManager>.Instance.ShowTimedMessage(desc, null, "Numbers", 0, 3f);
		}
		
		// The click sound and OnPress run for both states.
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.button_sfx, false, 1f);
		
		if (OnPress != null)
		{
			OnPress();
		}
	}
	
	public override void OnDown()
	{
		if (!available) return;
		this.SetObjects();
		// The down flag stops repeated OnDown calls from growing the icon more than once per
		// touch.
		if (state == UIDualStateButton.State.Up && down == false)
		{
			down = true;
			icon.transform.localScale = new Vector3(icon.transform.localScale.x + 0.1f, icon.transform.localScale.y + 0.1f, 1f);

			GameObject glow = transform.Find("PoweupGlow").gameObject;
			glow.SetActive(true);
			
			if (glow.GetComponentInChildren<ShineMask>() != null)
			{
				glow.GetComponentInChildren<ShineMask>().StartShine();
			}
		}
	}
	
	public override void OnCancel()
	{
		if (!available) return;
		this.SetObjects();
		// Undoes OnDown only if it took effect, restoring the icon's scale and hiding the glow
		// without firing OnPress.
		if (state == UIDualStateButton.State.Up && down)
		{
			down = false;
			icon.transform.localScale = new Vector3(icon.transform.localScale.x - 0.1f, icon.transform.localScale.y - 0.1f, 1f);
			
			GameObject glow = transform.Find("PoweupGlow").gameObject;
			if (glow.GetComponentInChildren<ShineMask>() != null)
			{
				glow.GetComponentInChildren<ShineMask>().StopShine();
			}
			
			glow.SetActive(false);
		}
	}
	
	override protected void Awake()
	{
		base.Awake();
		
		SetObjects();
		
		// Starts with the same material value that SetState uses for the Up look.
		icon.GetComponent<SpriteRenderer>().materials[0].SetFloat("_EffectAmount", 0.7f);
	}
	
	public override void SetState(UIDualStateButton.State state)
	{
		if(!available) return;

		SetObjects();

		// Visuals change only on a real transition. The state field is still assigned below when
		// the state is unchanged.
		if (this.state != state)
		{
			GameObject glow = transform.Find("PoweupGlow").gameObject;
			
			switch (state)
			{
				case UIDualStateButton.State.Down:
				{
					// Down look: icon grows by 0.1, glow shines, "_EffectAmount" goes to 0, the
					// Circle child appears and the animator is told to start.
					icon.transform.localScale = new Vector3(icon.transform.localScale.x + 0.1f, icon.transform.localScale.y + 0.1f, 1f);
					
					glow.SetActive(true);
					if (glow.GetComponentInChildren<ShineMask>() != null)
					{
						glow.GetComponentInChildren<ShineMask>().StartShine();
					}
	
					icon.GetComponent<SpriteRenderer>().materials[0].SetFloat("_EffectAmount", 0);
	
					if (transform.FindChild("Circle") != null)
						transform.FindChild("Circle").gameObject.SetActive(true);
					
					if (animator != null)
					{
						// The two animator flags are always set as an opposite pair, so only one
						// of start or end is true.
						animator.SetBool("Start_Power_Up", true);
						animator.SetBool("End_Power_Up", false);
					}
					break;
				}
				case UIDualStateButton.State.Up:
				{
					// Up look reverses every Down step: scale -0.1, glow off, "_EffectAmount" back
					// to 0.7, Circle hidden, animator told to end.
					icon.transform.localScale = new Vector3(icon.transform.localScale.x - 0.1f, icon.transform.localScale.y - 0.1f, 1f);

					if (glow.GetComponentInChildren<ShineMask>() != null)
					{
						glow.GetComponentInChildren<ShineMask>().StopShine();
					}
					
					glow.SetActive(false);
	
					icon.GetComponent<SpriteRenderer>().materials[0].SetFloat("_EffectAmount", 0.7f);
	
					if (transform.FindChild("Circle") != null)
						transform.FindChild("Circle").gameObject.SetActive(false);
					
					if (animator != null)
					{
						animator.SetBool("Start_Power_Up", false);
						animator.SetBool("End_Power_Up", true);
					}
					break;
				}
			}
		}
		
		this.state = state;	
	}
	
	/// <summary>
	/// Stores ava and lo, then shows either the coloured icon set or the gray one. When there is no
	/// GrayIcon child, gray_icon is the icon itself, so the later icon.SetActive call decides
	/// whether it ends up visible.
	/// </summary>
	public void SetAvailable(bool ava, bool lo)
	{
		SetObjects();

		available = ava;
		locked = lo;
		
		if (available)
		{
			gray_icon.SetActive(false);
			
			if (background != null)
			{
				background.SetActive(true);
			}
			
			icon.SetActive(true);

			SpriteRenderer[] sprites = icon.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < sprites.Length; ++i)
			{
				// Resets every sprite, skinned mesh and mesh renderer under the icon to its
				// untinted colour.
				sprites[i].color = Color.white;
			}

			SkinnedMeshRenderer[] skinneds = icon.GetComponentsInChildren<SkinnedMeshRenderer>();
			for (int i = 0; i < skinneds.Length; ++i)
			{
				skinneds[i].GetComponent<Renderer>().material.color = Color.white;
			}

			MeshRenderer[] meshes = icon.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < meshes.Length; ++i)
			{
				meshes[i].GetComponent<Renderer>().material.color = Color.white;
			}

			if (animator != null)
			{
				// Speed 1 resumes the animator; the unavailable branch sets 0 to freeze it on its
				// current frame.
				animator.speed = 1;
			}
		}
		else
		{
			gray_icon.SetActive(true);
			
			if (background != null)
			{
				background.SetActive(false);
			}
			
			icon.SetActive(false);

			SpriteRenderer[] sprites = icon.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < sprites.Length; ++i)
			{
				// Unavailable renderers are darkened to a quarter brightness at full alpha.
				sprites[i].color = new Color(0.25f, 0.25f, 0.25f, 1.0f);
			}
			
			SkinnedMeshRenderer[] skinneds = icon.GetComponentsInChildren<SkinnedMeshRenderer>();
			for (int i = 0; i < skinneds.Length; ++i)
			{
				skinneds[i].GetComponent<Renderer>().material.color =  new Color(0.25f, 0.25f, 0.25f, 1.0f); 
			}
			
			MeshRenderer[] meshes = icon.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < meshes.Length; ++i)
			{
				meshes[i].GetComponent<Renderer>().material.color = new Color(0.25f, 0.25f, 0.25f, 1.0f); 
				   
			}

			if (animator != null)
			{
				animator.speed = 0;
			}
		}
	}
	
	/// <summary>
	/// Resolves child references by name. If a usable "MouseIcon" child exists, it becomes the
	/// coloured icon and "PowerupIcon" becomes the gray one. Otherwise "PowerupIcon" is the icon,
	/// and "GrayIcon" or the icon itself is the gray one.
	/// </summary>
	private void SetObjects()
	{
		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>();
		}
		
		if (icon == null && transform.FindChild("MouseIcon") != null)
		{
			icon = transform.FindChild("MouseIcon").gameObject;
		}
		
		if(fond == null && transform.Find("MouseIcon/PowerFond") )
		{
			fond = transform.Find("MouseIcon/PowerFond").GetComponent<SpriteRenderer>();
		}
		
		if (icons_resolved)
		{
			return;
		}
		icons_resolved = true;

		// The MouseIcon is rejected when it is missing, inactive, or no Animator was found, and
		// the class falls back to the PowerupIcon setup.
		if (icon == null || !icon.active || animator == null)
		{
			icon = transform.FindChild("PowerupIcon").gameObject;
			
			Transform tmp = transform.FindChild("GrayIcon");
			
			if(tmp != null)
			{
				gray_icon = tmp.gameObject;
			}
			else
			{
				gray_icon = icon;
			}

		}
		else
		{
			gray_icon = transform.FindChild("PowerupIcon").gameObject;
		}
	}
}

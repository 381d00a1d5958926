/*
 * Builds a pop-up row of the selectable powerups other than the one given, as children of this
 * object, and tweens up to three of them out below the centre. The disableInput flag locks the
 * menu while tweens run. Each tween's completion calls DisablePopulate, which unlocks both the
 * item and the menu. PrepareToHide shrinks every child under the same lock, and AutoDestroy hides
 * the menu after five seconds and removes this component a second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupContextMenu : MonoBehaviour
{
	void Start ()
	{
	}
	
	private bool disableInput = false;

	public float scaling = 0.7f;
	void Update ()
	{
		if (Input.GetMouseButtonUp(0))
		{
		}
	}
	
	/// <summary>
	/// Destroy takes effect at frame end, so each child is also detached at once; without that,
	/// childCount would not drop and the loop would not end.
	/// </summary>
	private void DeleteChildren()
	{
		while (transform.childCount>0)
		{
			Destroy (transform.GetChild(0).gameObject);
			transform.GetChild(0).parent = null;
		}
	}
	
	public void Populate(Powerup.Types initial)
	{
		if (disableInput)
			return;
		disableInput = true;
		
		// Scale is reset to one while children are added and set to scaling (0.7 by default) at
		// the end, so an item offset of 2.4 shows as 1.68.
		transform.localScale = Vector3.one;
		List<Powerup> powerups = PowerupManager.Instance.GetSelectablePowerups();
		int active = 0;
		List<Transform> children_transforms = new List<Transform>();

		foreach(var powerup in powerups)
		{
			if (powerup == null)
				continue;
			
			if (powerup.Type == initial)
				continue;
			
			GameObject powerupPrefab = PowerupManager.Instance.GetPowerupPrefab(PowerupManager.Instance.GetPowerupType(powerup.Type));
			
			GameObject pUp = Instantiate(powerupPrefab, transform.position, Quaternion.identity) as GameObject;
			pUp.transform.SetParent(transform);
			pUp.transform.localScale = new Vector3(1f, 1f, 1f);

			// The circle and count children are hidden on menu copies when present.
			if (pUp.transform.FindChild("Circle") != null)
				pUp.transform.FindChild("Circle").gameObject.SetActive(false);
			
			if (pUp.transform.FindChild("PowerupCount") != null)
				pUp.transform.FindChild("PowerupCount").gameObject.SetActive(false);
			
			active ++;
			children_transforms.Add(pUp.transform);
		}

		// Only 1, 2 or 3 items are laid out; any other count leaves items at the centre.
		if (active == 1)
		{
			Vector3 p = Vector3.down * 2.8f;
			children_transforms[0].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			LeanTween.moveLocal(children_transforms[0].gameObject, p, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[0].gameObject
																	.GetComponent<UIPowerup>()
																	, false); 
					 		};
		}

		if (active == 2)
		{
			Vector3 p = Vector3.down * 2.8f
						+ Vector3.left * 1.2f;
			
			children_transforms[0].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			LeanTween.moveLocal(children_transforms[0].gameObject, p, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[0].gameObject
																	.GetComponent<UIPowerup>()
																	, false); 
					 		};
			
			Vector3 p2 = Vector3.down * 2.8f
						+ Vector3.right * 1.2f;
			children_transforms[1].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			
			LeanTween.moveLocal(children_transforms[1].gameObject, p2, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[1].gameObject
																	.GetComponent<UIPowerup>()
																	, false); };
		}

		if (active == 3)
		{
			Vector3 p = Vector3.down * 2.8f;
			children_transforms[0].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			LeanTween.moveLocal(children_transforms[0].gameObject, p, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[0].gameObject
																	.GetComponent<UIPowerup>()
																	, false); };

			Vector3 p2 = Vector3.down * 2.8f
						+ Vector3.left * 2.4f;
			children_transforms[1].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			LeanTween.moveLocal(children_transforms[1].gameObject, p2, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[1].gameObject
																	.GetComponent<UIPowerup>()
																	, false); };
			
			Vector3 p3 = Vector3.down * 2.8f
						+ Vector3.right * 2.4f;
			children_transforms[2].gameObject.GetComponent<UIPowerup>()
							.DisableInput(true);
			LeanTween.moveLocal(children_transforms[2].gameObject, p3, 0.5f)
						.onComplete = () => { DisablePopulate(children_transforms[2].gameObject
																	.GetComponent<UIPowerup>()
																	, false); };
		}

		// With zero or more than three items no tween runs to unlock the menu, so it is unlocked
		// here; otherwise the first tween to finish unlocks it.
		if (active < 1 || active > 3)
			disableInput = false;

		transform.localScale = Vector3.one * scaling;
	}

    /// <summary>
    /// Sets the item's input lock and the menu's lock to the same value.
    /// </summary>
    private void DisablePopulate(UIPowerup uiPowerup, bool disablePopulate)
    {
        uiPowerup.DisableInput(disablePopulate);
        disableInput = disablePopulate;
    }

	private IEnumerator AutoDestroy()
	{
		yield return new WaitForSeconds(5f);
		PrepareToHide();
		// Destroy(this) removes this component only, not its GameObject; if PrepareToHide found
		// the menu locked, nothing was hidden.
		Destroy(this,1f);
	}
	
	public bool PrepareToHide()
	{
		// Returns false and does nothing while a populate or hide tween is running.
		if (disableInput)
			return false;
		
		disableInput = true;
		
		for (int i=0; i<transform.childCount; i++)
		{
			// t is declared inside the loop, so each completion callback acts on its own child.
			Transform t = transform.GetChild(i);
			t.gameObject.GetComponent<UIPowerup>().DisableInput(true);
			// Children shrink to 0.005 of their size over 0.9 seconds rather than being destroyed.
			LeanTween.scale(t.gameObject, Vector3.one * 0.005f, 0.9f)
									.onComplete = () => { DisablePopulate(t.gameObject.GetComponent<UIPowerup>(), false); };
		}

		return true;
	}

}

/*
 * An item hidden under the HidingSlots listed in slots, which flies out of the board once every
 * linked slot is broken. AddSlot links a slot in both directions, and OnSlotBroken rechecks all
 * linked slots before starting Reveal. Reveal locks the board, runs Jump, then flies the item to
 * its final position while shrinking it. Jump moves the item to the board centre, grows it,
 * flashes the visual chosen by type white then black, and briefly runs that visual's child
 * animator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DressFragment : BoardObject
{
    /// <summary>
    /// Values 69, 70 and 71 pick the spool, cloth or ribbon in SetGraphics and Jump; any other
    /// value leaves the visuals untouched.
    /// </summary>
    public int type;
	public int size;
    public GameObject spool;
	public GameObject cloth;
    public GameObject ribbon;
	/// <summary>
	/// Jump turns a ribbon by -90° when this is false, and a cloth or spool when it is true.
	/// </summary>
	public bool rotate = false;
	public List<HidingSlot> slots = new List<HidingSlot>();

    public void AddSlot(HidingSlot slot)
	{
		// Duplicates are ignored; each added slot gets this fragment as its back-reference.
		if (!slots.Contains(slot))
		{
			slots.Add(slot);
			slot.fragment = this;
		}
	}
	
	public void SetGraphics()
	{
		if (type == 70)//cloth
		{
			spool.SetActive(false);
			cloth.SetActive(true);
			ribbon.SetActive(false);
		}
		if (type == 69)//interline
		{
			spool.SetActive(true);
			cloth.SetActive(false);
			ribbon.SetActive(false);
		}
		if (type == 71)
		{
			spool.SetActive(false);
			cloth.SetActive(false);
			ribbon.SetActive(true);
		}
	}

	public void OnSlotBroken(HidingSlot slot)
	{
		// The slot passed in is not consulted; every linked slot is rescanned, and an empty list
		// reveals at once.
		bool reveal = true;
		for (int i = 0; i < slots.Count; i++)
		{
			if (!slots[i].broken)
			{
				reveal = false;
				break;
			}
		}
		if (reveal)
			StartCoroutine(Reveal());
	}

	public IEnumerator Reveal()
	{
		baseBoard.Lock();
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.find_new_item);
		// This scale is taken before Jump grows it 1.5×, so the flight shrinks it to a tenth of
		// the original: 1 becomes 1.5, then 0.1.
		Vector3 scale = new Vector3(transform.localScale.x,
						transform.localScale.y,
						transform.localScale.z);
		
		
		yield return StartCoroutine(Jump());
		
		
		// A null final position skips the flight; the visuals are hidden and the board is notified
		// either way.
		Transform jump_position = baseBoard.boardVisuals.GetDressFragmentFinalPosition(this);
		
		if (jump_position != null)
		{
			// The arc's midpoint is raised 2 units in y with z lowered by 10, and the three-point
			// path is followed linearly over 0.9 s.
			Vector3 medTilePos = new Vector3((transform.position.x + jump_position.position.x) / 2,
			                                 (transform.position.y + jump_position.position.y) / 2 + 2,
			                                 transform.position.z - 10);
			
			Vector3[] path = new Vector3[3];
			
			path[0] = gameObject.transform.position;
			path[1] = medTilePos;
			path[2] = jump_position.position;
			
			
			
			float time = 0.9f;
			
			
			iTween.MoveTo(gameObject, iTween.Hash(  "position", jump_position.position,//used when iTween ist local, world position else
			                                      "path",path,
			                                      "islocal",false,
			                                      "movetopath",false,
			                                      "easetype", iTween.EaseType.linear,
			                                      "time", time));
			
			LeanTween.scale(gameObject, scale  / 10.0f, time);
			
			yield return new WaitForSeconds(time);
		} 
       
        spool.SetActive(false);
        cloth.SetActive(false);
        ribbon.SetActive(false);
		baseBoard.OnBoardObjectDestroyed(this);
		// Destroy on this removes the DressFragment component after 1 s; the object itself stays,
		// with its visuals already hidden.
		Destroy(this, 1);
		baseBoard.Unlock();
	}
	
	public IEnumerator Jump()
	{
		// With no board centre, Jump returns at once and Reveal goes straight to its flight.
		Transform center_position = baseBoard.boardVisuals.boardCenter;
		if (center_position != null)
		{
			Vector3 scale = new Vector3(transform.localScale.x,
			                            transform.localScale.y,
			                            transform.localScale.z);
			
			
			Vector3 medTilePos = new Vector3((transform.position.x + center_position.position.x) / 2,
			                                 (transform.position.y + center_position.position.y) / 2 + .5f,
			                                 transform.position.z - 10);
			
			Vector3[] path = new Vector3[3];
			
			path[0] = gameObject.transform.position;
			path[1] = medTilePos;
			// Vector3.back*10 lowers z by 10; the midpoint above is raised 0.5 units in y.
			path[2] = center_position.position+ Vector3.back*10;
			
			
			
			float time = 0.3f;
			
			iTween.MoveTo(gameObject, iTween.Hash(  "position", center_position.position +(Vector3.back*10),//used when iTween ist local, world position else
			                                      "path", path,
			                                      "islocal", false,
			                                      "movetopath", false,
			                                      "easetype", iTween.EaseType.linear,
			                                      "time", time));
			
			// Growing to 1.5× takes 0.15 s, while the colour tweens to white over the full 0.3 s.
			LeanTween.scale(gameObject, scale * 1.5f, time / 2);

			if (type == 71)
			{
				if (!rotate)
					LeanTween.rotateAround(gameObject, Vector3.back, -90, time);

				LeanTween.color(ribbon.gameObject, Color.white, time);
                // A child named after the visual is tinted too when present; if it is missing,
                // only its tint and animator are skipped.
                Transform subitem = ribbon.transform.Find("ribbon");
                if (subitem != null)
                    LeanTween.color(subitem.gameObject, Color.white, time);
			}

			
			if (type == 70)
			{
				if (rotate)
					LeanTween.rotateAround(gameObject, Vector3.back, -90, time);

				LeanTween.color(cloth.gameObject, Color.white, time);
                Transform subitem = cloth.transform.Find("cloth");
                if (subitem != null)
                    LeanTween.color(subitem.gameObject, Color.white, time);
			}
			
			if (type == 69)
			{
				if (rotate)
					LeanTween.rotateAround(gameObject, Vector3.back, -90, time);

				LeanTween.color(spool.gameObject, Color.white, time);
                Transform subitem = spool.transform.Find("spool");
                if (subitem != null)
                    LeanTween.color(subitem.gameObject, Color.white, time);
			}
			
			// Timeline: 0.3 s to white, then a tween to black with the child animator switched on,
			// which stays on for 0.9 s before being turned off, about 1.2 s in total.
			yield return new WaitForSeconds(time);
			
			if (type == 71)
			{
				LeanTween.color(ribbon.gameObject, Color.black, time);
                Transform subitem = ribbon.transform.Find("ribbon");
                if (subitem != null)
                {
                    LeanTween.color(subitem.gameObject, Color.black, time);
                    subitem.GetComponent<Animator>().enabled = true;
                }
			}
			if (type == 70)
			{
				LeanTween.color(cloth.gameObject, Color.black, time);
                Transform subitem = cloth.transform.Find("cloth");
                if (subitem != null)
                {
                    LeanTween.color(subitem.gameObject, Color.black, time);
                    subitem.GetComponent<Animator>().enabled = true;
                }
			}
			if (type == 69)
			{
				LeanTween.color(spool.gameObject, Color.black, time);
                Transform subitem = spool.transform.Find("spool");
                if (subitem != null)
                {
                    LeanTween.color(subitem.gameObject, Color.black, time);
                    subitem.GetComponent<Animator>().enabled = true;
                }
			}

			yield return new WaitForSeconds(3 * time);

			if (type == 71)
			{
                Transform subitem = ribbon.transform.Find("ribbon");
                if (subitem != null)
                    subitem.GetComponent<Animator>().enabled = false;
			}
			
			if (type == 70)
			{
                Transform subitem = cloth.transform.Find("cloth");
                if (subitem != null)
                    subitem.GetComponent<Animator>().enabled = false;
			}
			
			if (type == 69)
			{
                Transform subitem = spool.transform.Find("spool");
                if (subitem != null)
                    subitem.GetComponent<Animator>().enabled = false;
			}
		}
	}
}

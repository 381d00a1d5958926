/*
 * Keeps a mask and a hole sprite centered over a target object and sized to its visible contents,
 * and hides them when the target is missing or inactive. SetMaskedObject and Update both check the
 * target, toggle visibility through Activate, then call FollowMaskedObject. That method builds a
 * world-space bounding box from the target's text meshes and sprites and scales the mask and hole
 * to fit it. Because Update repeats this every frame, the overlay follows a moving or resizing
 * target.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class TutorialMaskHole : MonoBehaviour
{
	public GameObject maskedObject;
	public GameObject mask;
	public GameObject hole;
	public float hole_scale = 1.75f;
	
	public void SetMaskedObject(GameObject mObject)
	{
		maskedObject = mObject;
		if(maskedObject != null && maskedObject.activeInHierarchy)
		{
			Activate(true);
			FollowMaskedObject();
		}
		else
		{
			Activate(false);
		}
	}
	
	void FollowMaskedObject()
	{
		if(mask != null)
		{
			// Scales are reset to one first so the renderer bounds read later give the unscaled
			// size; otherwise the scale would compound every frame.
			mask.gameObject.transform.localScale = Vector3.one;
		}
		hole.gameObject.transform.localScale = Vector3.one;
		
		// The box starts at the target's pivot, so that point is always inside it even if the
		// contents lie elsewhere.
		Vector3 minPoint = maskedObject.transform.position;
		Vector3 maxPoint = maskedObject.transform.position; 
		
		//检测遮罩大小
		var text_meshes = maskedObject.GetComponentsInChildren<TextMesh>();
		for(int i = 0; i < text_meshes.Length; i++)
		{
			// Empty text meshes are skipped so they don't stretch the box.
			if(text_meshes[i].text == string.Empty) continue;
			var bounds = text_meshes[i].GetComponent<Renderer>().bounds;
			
			if(bounds.min.y < minPoint.y)
			{
				minPoint.y = bounds.min.y;
			}
			if(bounds.min.x < minPoint.x)
			{
				minPoint.x = bounds.min.x;
			}
			if(bounds.max.y > maxPoint.y)
			{
				maxPoint.y = bounds.max.y;
			}
			if(bounds.max.x > maxPoint.x)
			{
				maxPoint.x = bounds.max.x;
			}
			
		}
		
		var sprites = maskedObject.GetComponentsInChildren<SpriteRenderer>();
		for(int i = 0; i < sprites.Length; i++)
		{
			if(sprites[i].sprite == null) continue; //a key of our check, shadow doesn't have a sprite stored in a map
			// Decorative children with these names are left out of the box.
			if(sprites[i].gameObject.name == "Glow1") continue;
			if(sprites[i].gameObject.name == "Glow2") continue;
			if(sprites[i].gameObject.name == "Arrow") continue;
			if(sprites[i].gameObject.name.StartsWith("TutorialHand")) continue;
			
			//检测遮罩大小
			var bounds = sprites[i].GetComponent<Renderer>().bounds;
			
			if(bounds.min.y < minPoint.y)
			{
				minPoint.y = bounds.min.y;
			}
			if(bounds.min.x < minPoint.x)
			{
				minPoint.x = bounds.min.x;
			}
			
			if(bounds.max.y > maxPoint.y)
			{
				maxPoint.y = bounds.max.y;
			}
			if(bounds.max.x > maxPoint.x)
			{
				maxPoint.x = bounds.max.x;
			}
		}
		
		var center = new Vector3((maxPoint.x + minPoint.x) / 2, (maxPoint.y + minPoint.y) / 2, hole.transform.position.z);
		hole.transform.position = center;
		
		
		//设置到正确位置
		if(mask != null)
			mask.transform.position = new Vector3(center.x, center.y, mask.transform.position.z);
		
		if(mask != null)
		{
			Vector3 mask_dif = mask.GetComponent<Renderer>().bounds.size;
			// Example: contents 2 units wide and a mask 1 unit wide at scale one give 2, and times
			// hole_scale 1.75 that gives 3.5.
			float sc_x = (maxPoint.x - minPoint.x) / mask_dif.x;
			float sc_y = (maxPoint.y - minPoint.y) / mask_dif.y;
			Vector3 scale = new Vector3(sc_x * hole_scale, sc_y * hole_scale, 1);
			mask.gameObject.transform.localScale = scale;
			hole.gameObject.transform.localScale = scale;
		}
		else
		{
			// Without a mask the hole is scaled to cover the contents exactly, with no extra
			// margin.
			Vector3 mask_dif = hole.GetComponent<Renderer>().bounds.size;
			float sc_x = (maxPoint.x - minPoint.x) / mask_dif.x;
			float sc_y = (maxPoint.y - minPoint.y) / mask_dif.y;
			Vector3 scale = new Vector3(sc_x * 1, sc_y * 1, 1);
			hole.gameObject.transform.localScale = scale;
		}
	}
	
	void Activate(bool active)
	{
		if(mask != null)
			mask.gameObject.SetActive(active);
		hole.gameObject.SetActive(active);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(maskedObject != null && maskedObject.activeInHierarchy)
		{
			Activate(true);
			FollowMaskedObject();
		}
		else
		{
			Activate(false);
		}
	}
}

/*
 * Fades a row of child items, each drawn by a SpriteRenderer or a UI Image, in and out, together
 * with particle systems under each child. Start records each child's authored colour through
 * Initialize, hides every item by zeroing its alpha, then shows the configured starting range.
 * ShowItems only sets per-item target alphas, either at once or staggered through setAlpha
 * coroutines. Update eases each item's real alpha toward its target every frame. originalColors
 * and itemsAlpha are shared by all methods, indexed in child order and created once by Initialize.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FillBar : MonoBehaviour {
	
	/// <summary>
	/// Target alpha per child, which Update eases toward; it stays null until Initialize runs.
	/// </summary>
	private float[] itemsAlpha = null;
	private Color[] originalColors;
	public bool initialAnimation = false;
	public int firstVisibleItem = -1; // the item index to be shown immediately when the scene starts (zero-based). The other items are visible in a animated way.
	public int lastVisibleItem = -1; // the item index to be shown immediately when the scene starts (zero-based). The other items are visible in a animated way.
	public float showDelay = 0.5f;

	void Start () {
		Initialize();
		
		for(int i=0; i<transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			ParticleSystem[] psList = t.GetComponentsInChildren<ParticleSystem>();
			if(psList != null) {
				foreach(ParticleSystem ps in psList) {
					// Each particle object is switched on with emission off, so no particles
					// appear while the item is hidden.
					ps.enableEmission = false;
					ps.gameObject.SetActive(true);
				}
			}
			myTween.Instance.ActivateParticleSystem( t.gameObject, false, 0, 0.5f );
			
			SpriteRenderer sp = transform.GetChild(i).GetComponent<SpriteRenderer>();
			if(sp!=null) {
				Color c = sp.color;
				c.a=0;
				sp.color=c;
			} else {
				Image img = transform.GetChild(i).GetComponent<Image>();
				if(img!=null) {
					Color c = img.color;
					c.a=0;
					img.color=c;
				}
			}
		}
		
		// The starting range runs only when both indices are set and ordered, so the -1 defaults
		// skip it; with initialAnimation false the items appear at once.
		if( lastVisibleItem >= firstVisibleItem && firstVisibleItem >= 0 ) {
			ShowItems( firstVisibleItem, lastVisibleItem, !initialAnimation, false );
		}
	}
	
	private void Initialize() {
		// Colours are captured on first use, which Start triggers before it zeroes alpha, so
		// restored items use their authored colour.
		if(originalColors==null) {
			// Sized to the child count on the first call; later calls reuse both arrays.
			originalColors = new Color[ GetItemsCount() ];
			for(int i=0; i<GetItemsCount(); i++) {
				
				if( transform.GetChild(i).GetComponent<SpriteRenderer>() != null ) {
					originalColors[i] = transform.GetChild(i).GetComponent<SpriteRenderer>().color;
				} else if( transform.GetChild(i).GetComponent<Image>() != null ) {
					originalColors[i] = transform.GetChild(i).GetComponent<Image>().color;
				} else {
					originalColors[i] = Color.white;
				}
				
			}
		}
		
		if(itemsAlpha==null) {
			itemsAlpha = new float[ GetItemsCount() ];
			for(int i=0; i<itemsAlpha.Length; i++) itemsAlpha[i]=0;
		}
	}
	
	
	/// <summary>
	/// Items in the inclusive range [start, end] are shown and the rest hidden; with
	/// ignore_other_items the rest keep their current state.
	/// </summary>
	public void ShowItems(int start, int end, bool immediate = true, bool ignore_other_items = false) {
		Initialize();
		
		int itemsCount = transform.childCount;
		
		int firstWithFX = -1;
		
		for(int i=0; i<itemsCount; i++) {
			
			Transform t = transform.GetChild(i);
			bool show = i>=start && i <=end;
			
			if(!show && ignore_other_items) {
				continue;
			}
			
			if(immediate) {
				myTween.Instance.ActivateParticleSystem( t.gameObject, (i>=start && i <=end), 0f, 0.5f );
				
				SpriteRenderer spr = t.GetComponent<SpriteRenderer>();
				if(spr!=null) {
					if( i>=start && i <=end ) {
						spr.color = originalColors[i];
					} else {
						Color newColor = originalColors[i];
						newColor.a = 0;
						spr.color = newColor;
					}
					// The target is set equal to the colour just applied, so Update holds the item
					// where it is instead of fading it.
					itemsAlpha[i] = spr.color.a;
				} else {
					UnityEngine.UI.Image img = t.GetComponent<UnityEngine.UI.Image>();
					if(img!=null) {
						if( i>=start && i <=end ) {
							img.color = originalColors[i];
						} else {
							Color newColor = originalColors[i];
							newColor.a = 0;
							img.color = newColor;
						}
						itemsAlpha[i] = img.color.a;
					}
				}
			} else {
				if( i>=start && i <=end ) {
					if( firstWithFX < 0 ) {
						firstWithFX = i;
					}
					// Staggers the reveal from the first shown item: with start 2 and showDelay
					// 0.5, item 2 fades in after 0.5 s and item 3 after 1.0 s.
					float thisShowDelay = (i - firstWithFX + 1) * showDelay;
					StartCoroutine( setAlpha(i, 1f, thisShowDelay) );
					myTween.Instance.ActivateParticleSystem( t.gameObject, (i>=start && i <=end), thisShowDelay, 0.5f );
				} else {
					// Hidden items get a zero target at once and fade out through Update.
					itemsAlpha[i]=0;
					myTween.Instance.ActivateParticleSystem( t.gameObject, (i>=start && i <=end) );
					
				}
			}
		}
	}
	
	private System.Collections.IEnumerator setAlpha(int index, float value, float delay) {
		
		// With zero delay the target is set in the same frame, with no wait.
		if(delay==0) {
			itemsAlpha[index] = value;
			yield break;
		}
		
		yield return new WaitForSeconds(delay);
		itemsAlpha[index] = value;	
	}
	
	public int GetItemsCount() {
		return transform.childCount;
	}
	
	void Update () {
		if( itemsAlpha != null ) {
			for(int i=0; i<itemsAlpha.Length; i++) {
				
				SpriteRenderer spr = transform.GetChild(i).GetComponent<SpriteRenderer>();
				if(spr != null) {
					Color c = spr.color;
					// Each frame closes 6 × deltaTime of the remaining gap, about a tenth at 60
					// fps, so alpha eases in smoothly and approaches the target without stepping.
					c.a = Mathf.Lerp( c.a , itemsAlpha[i], 6 * Time.deltaTime );
					spr.color = c;	
				} else {
					Image img = transform.GetChild(i).GetComponent<Image>();
					
					if(img!=null) {
						Color c = img.color;
						c.a = Mathf.Lerp( c.a , itemsAlpha[i], 6 * Time.deltaTime );
						img.color = c;	
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only SpriteRenderer children change; Image children keep their sprite.
	/// </summary>
	public void SetSpriteForAllItems(Sprite s) {
		
		for(int i=0; i<transform.childCount; i++) {
			
			SpriteRenderer spr = transform.GetChild(i).GetComponent<SpriteRenderer>();
			if(spr!=null) {
				spr.sprite = s;
			}
		}
		
	}
	
}

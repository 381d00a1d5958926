/*
 * Describes one sale promotion with display strings, level, tab, discount, product and a
 * tick-based time window.
 */
using UnityEngine;
using System;
public class PromoEntry {

	public string sale_title = string.Empty;
	public string sale = string.Empty;
	public string sale_limited = string.Empty;
	public string sale_up_to = string.Empty;
	public string sale_percentage = string.Empty;
	public string sale_button = string.Empty;

	public int level = 13;
	public int tab = 5;
	public int percentage = 50;
	public InAppPurchase.Product product = InAppPurchase.Product.invalid;
	
	public bool active;
	public long start_time;
	public long end_time;

	public bool not_dust;

	/// <summary>
	/// Saves current ticks under a preferences key equal to sale_title, so entries sharing a title
	/// overwrite each other.
	/// </summary>
	public void SetLastView(){
		var val = DateTime.Now.Ticks;
		PlayerPrefs.SetString(this.sale_title,val.ToString());
	}
	public bool IsDolarsPriced(){
		
		var ticks = DateTime.Now.Ticks;
		
		// Both bounds are inclusive and in DateTime ticks; active is not checked here.
		if(not_dust && ticks >= start_time && ticks <= end_time){
			return true;
		}
		
		return false;
	}
	
}

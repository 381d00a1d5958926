/*
 * Holds static, mutable defaults naming a store settings XML file and folder.
 */
using UnityEngine;
public class PromoConfig{

	public static string FileName = "store.xml";
	public static string FileLocation = "Settings/store";
	
}

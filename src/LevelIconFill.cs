/*
 * Fills each generated element's label and LevelIcon level number from its index.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelIconFill : ContentFiller
{

	protected override void OnFillElement(GameObject obj, int index)
	{
		TextMesh text = obj.GetComponentInChildren<TextMesh>();

		if(text != null)
        {
			// An index of 311 or more is shown counting from 1 again, so 315 shows "5", while
			// levelNum keeps the raw index.
			if (index >= 311)
				text.text = "" + (index - 311 + 1);
			else
				text.text = "" + index;
		}
		
		LevelIcon levelIcon = obj.GetComponentInChildren<LevelIcon>();
		
		if(levelIcon != null) {
			levelIcon.levelNum = index; 
		}
	}
}

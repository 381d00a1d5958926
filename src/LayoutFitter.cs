using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in the editor too, so the height follows the parent while editing the layout.
/// </summary>
[ExecuteInEditMode]
public class LayoutFitter : MonoBehaviour {
	/// <summary>
	/// A ratio left at 0 is taken from the current size relative to the parent on Start.
	/// </summary>
	public float widthRatio = 0;
	public float heightRatio = 0;
	
	private Vector2 parentSize = new Vector2();
	
	private Vector2 getControlSize( Transform obj ) {
		RectTransform rect = obj.GetComponent<RectTransform>();
		
		float width = rect.rect.xMax - rect.rect.xMin;
		float height = rect.rect.yMax - rect.rect.yMin;
	
		return new Vector2(width, height);
	}
	
	void Start () {
		Vector2 objectSize = getControlSize( transform );
		parentSize = getControlSize( transform.parent );
		
		if( widthRatio == 0 ) {
			// A parent with zero width gives an infinite or NaN ratio here.
			widthRatio = objectSize.x / parentSize.x;
		}
		if( heightRatio == 0 ) {
			heightRatio = objectSize.y / parentSize.y;
		}
		
		//HACK: So it will force the Update() to process without needing to resize the parent
		parentSize = new Vector2(0, 0);
	}
	
	void Update () {
		
		// Resizes only when the parent size changes; only the height is applied, the width ratio
		// is not used.
		Vector2 parentSize2 = getControlSize( transform.parent );

		if( parentSize2 != parentSize ) {
			//Adjust the size of the object to fill its parent
			parentSize = parentSize2;
			GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentSize.y * heightRatio);
		}
	}
}

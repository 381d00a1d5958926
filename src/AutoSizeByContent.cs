using UnityEngine;

[ExecuteInEditMode]
public class AutoSizeByContent : MonoBehaviour
{
	public bool dontUpdate = false;
	// Adds a extra to horizontal based on how big the current vertical is
	public float extraHorizontal = 0.45f; // this is a percent of the current height!
	// Adds a extra to vertical based on the current height
	public float extraVertical = 0.50f; // this is a percent of the current height!
	
	void Awake()
	{
		Compute();
	}

	public void Compute()
	{
		int childCount = transform.childCount;
		if(childCount == 0)
			return;
		
		// The max values start at 0, so the box always reaches at least the local origin on its
		// right and top sides.
		float maxX = 0,  maxY = 0;
		float minX = 10000, minY = 10000;
		bool found = false;
		
		for(var i = 0; i < childCount; ++i)
		{
			var child = transform.GetChild(i);
			if(child == null) continue;
			if(!child.gameObject.activeSelf) continue;
			var rt = child.GetComponent<RectTransform>();
			if(rt == null) continue;
			found = true;
			
			maxX = Mathf.Max(rt.rect.xMax + rt.localPosition.x, maxX);
			maxY = Mathf.Max(rt.rect.yMax + rt.localPosition.y, maxY);
			
			minX = Mathf.Min(minX, rt.rect.xMin + rt.localPosition.x);
			minY = Mathf.Min(minY, rt.rect.yMin + rt.localPosition.y);
		}

		if(!found)
			return;

		float rowHeight = (maxY - minY);
		// Example: children spanning x -50..50 and y -20..20 give rowHeight 40, sizeX 100+18=118
		// and sizeY 40+20=60.
		float sizeX = (maxX - minX) + (rowHeight * extraHorizontal);
		float sizeY = rowHeight + (rowHeight * extraVertical);
		
		GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX, sizeY);
	}
	
	void Update()
	{
		if(!dontUpdate)
			Compute();
	}
}

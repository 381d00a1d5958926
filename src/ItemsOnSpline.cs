using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays the level icons of a chapter (the LevelIcon children of this object) out along a smooth
/// path through the path points, evenly spaced by distance along the curve, first icon at the
/// path's start and last at its end. With an item prefab it first creates icons until there are
/// itemCount. Then every ContentFiller on this object fills the icons in order, which numbers
/// them (LevelIconFill). LevelList calls Fill once, before it reads the icons.
/// </summary>
public class ItemsOnSpline : MonoBehaviour
{
	/// <summary>
	/// Control points of the path, in order. They must not be children of this object, whose
	/// children LevelList counts as icons. Without points the icons keep their positions.
	/// </summary>
	public Transform[] path;

	/// <summary>
	/// Icon created while there are fewer than itemCount; none are created when it is not set.
	/// </summary>
	public GameObject itemPrefab;
	public int itemCount = 0;

	/// <summary>
	/// Samples per curve segment used to measure the path.
	/// </summary>
	public int granularity = 48;

	public void Fill()
	{
		List<GameObject> items = CollectItems();

		if (itemPrefab != null)
		{
			while (items.Count < itemCount)
			{
				GameObject item = Instantiate(itemPrefab) as GameObject;
				item.transform.SetParent(transform, false);
				// Kept right after the other icons, so a progress avatar parented here stays the
				// last child, as LevelList expects.
				item.transform.SetSiblingIndex(items.Count == 0 ? 0 : items[items.Count - 1].transform.GetSiblingIndex() + 1);
				items.Add(item);
			}
		}

		LayOut(items);

		foreach (ContentFiller filler in GetComponents<ContentFiller>())
		{
			filler.Fill(items);
		}
	}

	/// <summary>
	/// The icon children, in sibling order.
	/// </summary>
	List<GameObject> CollectItems()
	{
		List<GameObject> items = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.GetComponent<LevelIcon>() != null)
			{
				items.Add(child.gameObject);
			}
		}
		return items;
	}

	/// <summary>
	/// The path is built in this object's local space, so the icons follow it when the chapter
	/// is moved or scaled.
	/// </summary>
	void LayOut(List<GameObject> items)
	{
		List<Vector3> points = new List<Vector3>();
		if (path != null)
		{
			foreach (Transform p in path)
			{
				if (p != null)
					points.Add(transform.InverseTransformPoint(p.position));
			}
		}

		if (points.Count == 0 || items.Count == 0)
			return;

		// A single point has no length: every icon goes there.
		if (points.Count == 1)
		{
			foreach (GameObject item in items)
				item.transform.localPosition = points[0];
			return;
		}

		NCSpline spline = new NCSpline();
		spline.SetGranularity(granularity);
		foreach (Vector3 p in points)
			spline.AddPoint(p);
		spline.RegenerateSplines();

		float length = spline.GetArcLength();
		for (int i = 0; i < items.Count; i++)
		{
			float d = items.Count == 1 ? 0f : length * i / (items.Count - 1);
			items[i].transform.localPosition = spline.GetPointAt(d);
		}
	}
}

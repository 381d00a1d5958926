using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the helpers that fill a row of generated elements with their content (numbers,
/// labels): element i of the row gets index firstIndex + i through OnFillElement. ItemsOnSpline
/// calls Fill after it has laid its items out.
/// </summary>
public abstract class ContentFiller : MonoBehaviour
{
	/// <summary>
	/// Index given to the first element, for example the first level number of a chapter.
	/// </summary>
	public int firstIndex = 1;

	/// <summary>
	/// Fills the elements in the order given.
	/// </summary>
	public void Fill(IList<GameObject> elements)
	{
		for (int i = 0; i < elements.Count; i++)
		{
			OnFillElement(elements[i], firstIndex + i);
		}
	}

	/// <summary>
	/// Writes the content for index into obj. The base does nothing.
	/// </summary>
	protected virtual void OnFillElement(GameObject obj, int index)
	{
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A set of copies of one prefab kept under a root object. Spawn hands out an inactive copy,
/// placed and switched on (its OnEnable runs again), and Destroy takes it back switched off, so
/// effects that come and go often are not created and destroyed each time.
/// </summary>
public class ObjectPool
{
	protected GameObject prefab;
	protected Transform root;
	protected List<GameObject> instances = new List<GameObject>();

	/// <summary>
	/// Creates capacity inactive copies at once.
	/// </summary>
	public ObjectPool(GameObject prefab, Transform root, int capacity)
	{
		this.prefab = prefab;
		this.root = root;
		for (int i = 0; i < capacity; i++)
		{
			GameObject go = CreateInstance();
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Returns null when every copy is in use and create_new_one is false; otherwise a new copy
	/// is added to the pool.
	/// </summary>
	public GameObject Spawn(Vector3 position, Quaternion rotation, bool create_new_one)
	{
		GameObject go = null;
		// Copies destroyed from outside (for example with their scene) are dropped here.
		instances.RemoveAll(o => o == null);
		foreach (GameObject o in instances)
		{
			if (!o.activeSelf)
			{
				go = o;
				break;
			}
		}
		if (go == null)
		{
			if (!create_new_one)
			{
				return null;
			}
			go = CreateInstance();
		}
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Switches the copy off and puts it back under the pool root.
	/// </summary>
	public void Destroy(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		obj.SetActive(false);
		obj.transform.parent = root;
	}

	/// <summary>
	/// Destroys every copy; the pool is empty afterwards.
	/// </summary>
	public void Clear()
	{
		foreach (GameObject o in instances)
		{
			if (o != null)
			{
				Object.Destroy(o);
			}
		}
		instances.Clear();
	}

	/// <summary>
	/// Takes every copy back, whether in use or not.
	/// </summary>
	public void Reset()
	{
		instances.RemoveAll(o => o == null);
		foreach (GameObject o in instances)
		{
			Destroy(o);
		}
	}

	protected GameObject CreateInstance()
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.transform.parent = root;
		instances.Add(go);
		return go;
	}
}

// Plain stand-in for the cloud save service that restores a player's progress on another device,
// written for headless runs. There is no cloud here: the save on this machine is the only copy.
using UnityEngine;

/// <summary>
/// Cloud save. With no cloud service, a sync keeps the local save as it is.
/// </summary>
public class CloudManager : Singleton<CloudManager>
{
	/// <summary>
	/// Compares the local save with the cloud copy; there is no cloud copy, so nothing changes.
	/// </summary>
	public void SyncCloudData()
	{
		Debug.Log("CloudManager: no cloud save service here; the local save is kept");
	}
}

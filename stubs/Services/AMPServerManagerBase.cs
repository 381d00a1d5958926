// Plain stand-in for the content server client that keeps one downloadable content package (a zip
// of data files, or an asset bundle) up to date, written for headless runs. It makes no network
// call: the server never has newer content, so the game reads its built-in src/Resources.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One content package on the content server. The server is asked once at Init whether it has a
/// newer copy; here it never has, so no file is downloaded, GetFilePath gives "" (callers then use
/// their built-in data) and Download answers at once with Result false.
/// </summary>
public class AMPServerManagerBase
{
	/// <summary>
	/// Outcome of a download: Result is true when a new copy was stored at FilePath; Name is the
	/// package's file name (for a bundle, the key "name.unity3d").
	/// </summary>
	public class DownloadResult
	{
		public bool Result;
		public string Name;
		public string FilePath;
	}

	/// <summary>
	/// File name on the server, for example "levelsu20.zip" or "SagaBackground03.unity3d".
	/// </summary>
	public string FileName { get; private set; }

	/// <summary>
	/// Local folder of the package; for a bundle, the bundle name.
	/// </summary>
	public string FolderName { get; private set; }

	/// <summary>
	/// Whether a download is running; none ever runs here.
	/// </summary>
	public bool IsInProgress
	{
		get { return false; }
	}

	private string logTag;

	/// <summary>
	/// Sets up the package and asks the server whether it has a newer copy. The answer reaches the
	/// listener object (named listenerName) on the next frame, because the managers are built inside
	/// OnlineContentServerManager's constructor, before its Instance exists to be told.
	/// </summary>
	public void Init(string remoteFile, string versionKey, string lastSyncKey, string folderName, string listenerName, string logTag, bool isArchive)
	{
		FileName = remoteFile;
		FolderName = folderName;
		this.logTag = logTag;

		GameObject listenerObject = new GameObject(listenerName);
		UnityEngine.Object.DontDestroyOnLoad(listenerObject);
		Listener listener = listenerObject.AddComponent<Listener>();
		listener.StartCoroutine(listener.AnswerNextFrame(this));
	}

	/// <summary>
	/// Full local path of a downloaded file of this package, or "" when there is no downloaded copy,
	/// which is always the case here.
	/// </summary>
	public string GetFilePath(string relativePath)
	{
		return string.Empty;
	}

	/// <summary>
	/// Fetches a newer copy if the server has one. It has none, so done is called at once with
	/// Result false and no file path.
	/// </summary>
	public void Download(Action<DownloadResult> done)
	{
		ReportNoNewerContent();

		if (done != null)
		{
			done(new DownloadResult { Result = false, Name = FileName, FilePath = string.Empty });
		}
	}

	/// <summary>
	/// The server has no newer copy: the content check is over, which OnlineContentServerManager
	/// learns through StartedAmps (its offline path sets the same flag when no check can run).
	/// </summary>
	private void ReportNoNewerContent()
	{
		Debug.Log(logTag + " no newer " + FileName + " on the content server; the built-in copy is used");
		OnlineContentServerManager.Instance.StartedAmps = true;
	}

	/// <summary>
	/// Receives the server's answer for one package and removes itself.
	/// </summary>
	private class Listener : MonoBehaviour
	{
		public IEnumerator AnswerNextFrame(AMPServerManagerBase manager)
		{
			yield return null;
			manager.ReportNoNewerContent();
			Destroy(gameObject);
		}
	}
}

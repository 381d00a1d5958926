// Plain stand-in for the content server's table of downloadable asset bundles, written for headless
// runs. The server offers no bundles here, so the table is empty and every asset is built in.
using System.Collections.Generic;

/// <summary>
/// Tells which downloadable bundle holds an asset. No bundles are offered, so none are named and
/// every asset is reported as not bundled ("").
/// </summary>
public class DownloadableAssetManager
{
	private static DownloadableAssetManager instance;

	/// <summary>
	/// Bundle name of each asset the content server offers; empty, as none are offered here.
	/// </summary>
	private readonly Dictionary<string, string> bundleOfAsset = new Dictionary<string, string>();

	public static DownloadableAssetManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new DownloadableAssetManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Names of the bundles that can be downloaded, without the ".unity3d" extension.
	/// </summary>
	public IEnumerable<string> getBundleNames()
	{
		return new HashSet<string>(bundleOfAsset.Values);
	}

	/// <summary>
	/// The bundle that holds assetName, or "" when the asset is not in a bundle.
	/// </summary>
	public string GetBundleName(string assetName)
	{
		string bundle;
		if (assetName != null && bundleOfAsset.TryGetValue(assetName, out bundle))
		{
			return bundle;
		}
		return string.Empty;
	}
}

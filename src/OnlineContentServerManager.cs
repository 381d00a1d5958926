using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OnlineContentServerManager
{
    /// <summary>
    /// Backing field for Instance; null until the first access creates the object.
    /// </summary>
    private static OnlineContentServerManager instance;

    /// <summary>
    /// Until this is set to true, IsDownloadInProgress reports a download in progress.
    /// </summary>
    public bool StartedAmps;

    public AMPServerManagerBase localizationServerManager;
    public AMPServerManagerBase levelsServerManager;
    public AMPServerManagerBase storeServerManager;
    public AMPServerManagerBase assetBundlesServerManager;
    public AMPServerManagerBase endlessSagaDataServerManager;

    /// <summary>
    /// One manager per name from DownloadableAssetManager.getBundleNames, filled in the constructor
    /// in that order.
    /// </summary>
    public List<AMPServerManagerBase> dlAssetsServerManagers;

    /// <summary>
    /// Loaded bundles keyed by bundle name plus ".unity3d"; filled by AddAsset and read by GetAsset
    /// and getBundleForAsset.
    /// </summary>
    public Dictionary<string, AssetBundle> assetDictionary;

    public AssetBundle sagaBackgroundsBundle;

    public OnlineContentServerManager()
	{
        DownloadableAssetManager dlAssetMngr = DownloadableAssetManager.Instance;
        dlAssetsServerManagers = new List<AMPServerManagerBase>();
        assetDictionary = new Dictionary<string, AssetBundle>();
        localizationServerManager = new AMPServerManagerBase();
        // The four fixed packages pass true as the last Init argument, while the per-bundle
        // managers below pass false.
        localizationServerManager.Init("localizationu20.zip", "localizationu20_version", "LastLocalizationu20Syncrhonization", "localizationu20", "LocalizationAmpsListener", "[LocalizationServerManager]", true);

        levelsServerManager = new AMPServerManagerBase();
        levelsServerManager.Init(
            "levelsu20.zip",
            "levelsu20_version",
            "LastLevelsu20Syncrhonization",
            "levelsu20",
            "LevelsNewAmpsListener",
            "[LevelsNewServerManager]",
            true);

        storeServerManager = new AMPServerManagerBase();
        storeServerManager.Init(
            "storeu20.zip",
            "storeu20_version",
            "LastStoreu20Synchronization",
            "storeu20",
            "StoreNewAmpsListener",
            "[StoreNewServerManager]",
            true);

        endlessSagaDataServerManager = new AMPServerManagerBase();
        endlessSagaDataServerManager.Init(
            "EndlessSagaDatau20.zip",
            "EndlessSagaDatau20_version",
            "LastEndlessSagaDataSynchronization",
            "EndlessSagaData",
            "EndlessSagaDataNewAmpsListener",
            "[EndlessSagaDataNewServerManager]",
            true);

        // For each downloadable bundle a manager is made and, if a file for it is already on disk,
        // that file is loaded now so later lookups find it.
        foreach(var bundle_name in dlAssetMngr.getBundleNames())
        {
            AMPServerManagerBase serv_manag = new AMPServerManagerBase();

            serv_manag.Init(
                bundle_name + ".unity3d",
                bundle_name + "_version",
                bundle_name + "Sync",
                bundle_name,
                "_AMPSListener_" + bundle_name,
                "[" + bundle_name + "]",
                false);

			dlAssetsServerManagers.Add(serv_manag);

            string file_name = serv_manag.GetFilePath(bundle_name + ".unity3d");
            Debug.Log("[OnlineContentServerManager] Trying to get asset bundle for " + bundle_name + ". File path is: " + file_name);

			// An empty path is taken to mean there is no local file, so nothing is loaded for this
			// bundle.
			if (file_name != string.Empty)
            {
				// Checking first keeps AddAsset from throwing on a key that is already in the
				// dictionary.
				AssetBundle asset_bundle = GetAsset(bundle_name + ".unity3d");
				if (asset_bundle == null)
				{
                    Debug.Log("[OnlineContentServerManager] bundleName " + bundle_name + ".unity3d");
                    AssetBundle myLoadedAssetBundle = AssetBundle.LoadFromFile(file_name);

                    // A null result means Unity could not load the file; deleting it keeps the
                    // same file from being tried again on the next construction.
                    if(myLoadedAssetBundle == null)
                    {
                        Debug.Log("deleting previous asset bundle as it is incompatible");
                        File.Delete(file_name);
                    }
                    else
                    {
                        AddAsset(bundle_name + ".unity3d", myLoadedAssetBundle);
                    }
				}
			}
		}
	}

    public static OnlineContentServerManager Instance
    {
        get
        {
            // The first access runs the constructor, which also loads bundles from disk.
            if (instance == null)
            {
                instance = new OnlineContentServerManager();
            }
            return instance;
        }
    }

    public bool IsDownloadInProgress()
    {
        // Only the four fixed managers are checked; the per-bundle managers in
        // dlAssetsServerManagers do not affect the result.
        return !StartedAmps || localizationServerManager.IsInProgress || levelsServerManager.IsInProgress || storeServerManager.IsInProgress || endlessSagaDataServerManager.IsInProgress;
    }

    /// <summary>
    /// Returns null when the asset has no bundle name or its bundle is not in assetDictionary, so
    /// callers treat null as not loaded.
    /// </summary>
    public AssetBundle getBundleForAsset(string assetName)
    {
        string bundle_res_name = DownloadableAssetManager.Instance.GetBundleName(assetName);
        if (bundle_res_name == string.Empty)
        {
            return null;
        }

        string bundle_key = bundle_res_name + ".unity3d";
        AssetBundle bd = null;
        assetDictionary.TryGetValue(bundle_key, out bd);
        return bd;
    }

    public void AddAsset(string key, AssetBundle bundle)
    {
        // Dictionary.Add throws ArgumentException if the key is already present.
        assetDictionary.Add(key, bundle);
    }

    public AssetBundle GetAsset(string key)
    {
        // Returns null for an unknown key instead of throwing.
        if (assetDictionary.ContainsKey(key))
        {
            AssetBundle bundle = null;
            assetDictionary.TryGetValue(key, out bundle);
            return bundle;
        }
        return null;
    }

    /// <summary>
    /// Prefers the current chapter's background; if that is loaded, returns the first missing one
    /// from chapter 1 up to nr_chapters, and if all are loaded returns the current chapter's name
    /// anyway, so the result is never null.
    /// </summary>
    public string GetSagaToDownload(int chapter, int nr_chapters)
    {
        // Pads to two digits below chapter 10: chapter 3 gives SagaBackground03, chapter 12 gives
        // SagaBackground12.
        string saga_to_download = "SagaBackground0"+chapter;
        if (chapter >= 10)
        {
            saga_to_download = "SagaBackground" + chapter;
        }
        
        AssetBundle bundle = this.getBundleForAsset(saga_to_download);

        if (bundle == null)
        {
            return saga_to_download;
        }

        for (int no_ch = 1; no_ch <= nr_chapters; no_ch++)
        {
            string no_chap = "SagaBackground0" + no_ch;
            if (no_ch >= 10)
            {
                no_chap = "SagaBackground" + no_ch;
            }

            bundle = this.getBundleForAsset(no_chap);
            if (bundle == null)
            {
                return no_chap;
            }
        }

        return saga_to_download;
    }

    /// <summary>
    /// Maps chapter ranges to an environment: below 5 gives 02, 5 to 7 gives 03, 8 gives 04, 9
    /// gives 05, 10 gives 06, 11 gives 07, 12 gives 09, 13 gives 10, 14 and 15 give 09, and 16 or
    /// more keeps the default 02.
    /// </summary>
    public string GetEnviromentToDownload(int chapter)
    {
        string environment = "Environment02";
        if (chapter < 5)
        {
            environment = "Environment02";
        }
        else if (chapter < 8)
        {
            environment = "Environment03";
        }
        else if (chapter < 9)
        {
            environment = "Environment04";
        }
        else if (chapter < 10)
        {
            environment = "Environment05";
        }
        else if (chapter < 11)
        {
            environment = "Environment06";
        }
        else if (chapter < 12)
        {
            environment = "Environment07";
        }
        else if (chapter < 13)
        {
            environment = "Environment09";
        }
        else if (chapter < 14)
        {
            environment = "Environment10";
        }
        else if (chapter < 15)
        {
            environment = "Environment09";
        }
        else if (chapter < 16)
        {
            environment = "Environment09";
        }

		HollidaysManager.Holliday activeHolly = HollidaysManager.Instance.GetFirstActiveHollyday();
		// A holiday with a positive environment_index overrides the chapter choice; index 7 gives
		// Environment07.
		if (activeHolly != null && activeHolly.environment_index > 0){
			environment = "Environment" + activeHolly.environment_index.ToString("D2");
		}

        AssetBundle bundle = this.getBundleForAsset(environment);
        if (bundle == null)
        {
            return environment;
        }

        
        // When the chosen environment is loaded, the first missing one from Environment02 to
        // Environment10 is returned; if none is missing, the chosen, already loaded name is
        // returned.
        for (int env_no = 2; env_no <= 10; env_no++)
        {
            string env_name = "Environment" + env_no.ToString("D2");
            bundle = this.getBundleForAsset(env_name);
            if (bundle == null)
            {
                return env_name;
            }
        }
        

        return environment;
    }

    /// <summary>
    /// Chapters below 5 use the wood frame, chapter 13 the winter frame and all others the stone
    /// frame, unless an active holiday names its own board.
    /// </summary>
    public string GetBoardToDownload(int chapter)
    {   
        string frame_res = "FrameComponentsWood";
        if (chapter < 5)
        {
            frame_res = "FrameComponentsWood";
        }
        else if (chapter == 13)
        {
            frame_res = "FrameComponentsWinter";
        }
        else
        {
            frame_res = "FrameComponentsStone";
        }

		HollidaysManager.Holliday activeHolly = HollidaysManager.Instance.GetFirstActiveHollyday();
		if(activeHolly != null && activeHolly.board_name != null){
			frame_res = "FrameComponents" + activeHolly.board_name;
		}

        AssetBundle bundle = this.getBundleForAsset(frame_res);
        if (bundle == null)
        {
            return frame_res;
        }

        // Fallback alternates: wood falls back to stone, while stone, winter or a holiday board
        // falls back to wood; null means both are loaded.
        if (frame_res == "FrameComponentsWood")
        {
            frame_res = "FrameComponentsStone";
        }
        else
        {
            frame_res = "FrameComponentsWood";
        }

        bundle = this.getBundleForAsset(frame_res);
        if (bundle == null)
        {
            return frame_res;
        }
        return null;
    }

    /// <summary>
    /// Chapters up to 5 use MusicPack1 and later ones MusicPack2; if that pack is loaded the other
    /// is tried, and null means both are loaded.
    /// </summary>
    public string GetMusicToDownload(int chapter)
    {
        string music_pack = "MusicPack1";
        if (chapter <= 5)
        {
            music_pack = "MusicPack1";
        }
        else
        {
            music_pack = "MusicPack2";
        }

        AssetBundle bundle = this.getBundleForAsset(music_pack);
        if (bundle == null)
        {
            return music_pack;
        }

        if (music_pack == "MusicPack1")
        {
            music_pack = "MusicPack2";
        }
        else
        {
            music_pack = "MusicPack1";
        }

        bundle = this.getBundleForAsset(music_pack);
        if (bundle == null)
        {
            return music_pack;
        }

        return null;
    }

    /// <summary>
    /// Saga and environment names are always added because those methods never return null, while
    /// board and music are added only when a missing bundle was found, so the list holds two to
    /// four names.
    /// </summary>
    public List<string> GetAssetsToDownload(int chapter, int nr_chapters)
    {
        List<string> assetsToDownload = new List<string>();
        assetsToDownload.Add(GetSagaToDownload(chapter, nr_chapters));
        assetsToDownload.Add(GetEnviromentToDownload(chapter));

        
        string boardRes = GetBoardToDownload(chapter);
        if (boardRes != null)
        {
             assetsToDownload.Add(boardRes);
        }

        string musicP = GetMusicToDownload(chapter);
        if (musicP != null)
        {
            assetsToDownload.Add(musicP);
        }

        return assetsToDownload;
    }

}

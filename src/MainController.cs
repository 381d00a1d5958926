using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives for the whole run. It owns the loading overlay (the clouds that cover scene changes and
/// downloads) and the game's config values, read from Resources/Settings/config, which values set
/// during the run override.
/// </summary>
public class MainController : Singleton<MainController>
{
    private const string OVERLAY_PREFAB = "Prefabs/LoadingOverlay";
    private const string CONFIG_FILE = "Settings/config";

    public CloudSpawn loadingOverlay;

    /// <summary>
    /// Values from the config file; null until read.
    /// </summary>
    private Dictionary<string, string> config;

    /// <summary>
    /// Values set during the run; they win over the file's.
    /// </summary>
    private readonly Dictionary<string, string> overrides = new Dictionary<string, string>();

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Reads the config and creates the loading overlay (kept across scene loads). Later calls only
    /// bring back what is missing.
    /// </summary>
    public void Init()
    {
        DontDestroyOnLoad(gameObject);
        if (config == null)
        {
            LoadConfig();
        }
        if (loadingOverlay == null)
        {
            GameObject prefab = Resources.Load<GameObject>(OVERLAY_PREFAB);
            if (prefab == null)
            {
                Debug.LogError("MainController: no loading overlay prefab at " + OVERLAY_PREFAB);
                return;
            }
            GameObject overlay = (GameObject)Instantiate(prefab);
            overlay.name = prefab.name;
            DontDestroyOnLoad(overlay);
            loadingOverlay = overlay.GetComponent<CloudSpawn>();
        }
    }

    /// <summary>
    /// Fades the overlay out, after delay seconds when given; done runs once it is gone.
    /// </summary>
    public void RemoveLoadingOverlay(Action done = null, float delay = 0)
    {
        Init();
        if (delay > 0f)
        {
            StartCoroutine(RemoveLoadingOverlayDelayed(done, delay));
        }
        else
        {
            loadingOverlay.StartTransitionOut(done);
        }
    }

    private IEnumerator RemoveLoadingOverlayDelayed(Action done, float delay)
    {
        yield return new WaitForSeconds(delay);
        loadingOverlay.StartTransitionOut(done);
    }

    /// <summary>
    /// Covers the screen with the overlay, then loads the scene; the new scene removes the overlay.
    /// </summary>
    public void StartSceneTransition(string scene)
    {
        Init();
        loadingOverlay.StartTransitionIn(() =>
        {
            SceneManager.LoadScene(scene);
        });
    }

    /// <summary>
    /// Shows a download percentage on the overlay.
    /// </summary>
    public void SetDownlodingPercent(int percent)
    {
        Init();
        loadingOverlay.percentage = percent;
    }

    /// <summary>
    /// Switches the overlay's text from loading to downloading.
    /// </summary>
    public void SetDownlodingMessage()
    {
        Init();
        loadingOverlay.downloading = true;
    }

    /// <summary>
    /// A config value, or null when neither the run nor the config file sets it.
    /// </summary>
    public string GetConfigValue(string key)
    {
        if (config == null)
        {
            LoadConfig();
        }
        string value;
        if (overrides.TryGetValue(key, out value) || config.TryGetValue(key, out value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// Sets a config value for the rest of the run.
    /// </summary>
    public void SetConfigValue(string key, string value)
    {
        overrides[key] = value;
    }

    /// <summary>
    /// Reads the config file: a root element with property children, each a name and a value.
    /// </summary>
    private void LoadConfig()
    {
        config = new Dictionary<string, string>();
        XmlDocument doc = XmlUtil.LoadResource(CONFIG_FILE);
        if (doc == null)
        {
            return;
        }
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            if (node.Name != "property" || node.Attributes == null)
            {
                continue;
            }
            XmlNode name = node.Attributes.GetNamedItem("name");
            XmlNode value = node.Attributes.GetNamedItem("value");
            if (name != null && value != null)
            {
                config[name.InnerText] = value.InnerText;
            }
        }
    }
}

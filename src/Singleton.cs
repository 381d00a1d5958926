using UnityEngine;

/// <summary>
/// One live instance of T per run. Instance finds the object in the scene, or creates it on a new
/// GameObject kept across scene loads; HasInstance tells without creating one, so teardown code
/// does not bring a singleton back. T need not derive from Singleton (InAppPurchase is found this
/// way too).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    public static bool HasInstance()
    {
        if (instance == null)
        {
            instance = (T)FindObjectOfType(typeof(T));
        }
        return instance != null;
    }
}

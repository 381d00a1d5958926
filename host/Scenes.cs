using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene name to the builder that creates that scene's root objects and wires their references,
/// as the scene files would. Parts left empty are filled with blank placeholders after the
/// builder returns, and only then do the scripts wake. The first entry is the scene the program
/// starts in.
/// </summary>
public static class Scenes
{
    public static readonly List<KeyValuePair<string, Action>> All = new List<KeyValuePair<string, Action>>
    {
        new KeyValuePair<string, Action>("intro", Intro),
    };

    public static void MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 0f, -200f);
        go.AddComponent<Camera>().orthographicSize = 5f;
    }

    private static GameObject Part(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    private static GameObject[] Parts(GameObject parent, string name, int count)
    {
        GameObject[] parts = new GameObject[count];
        for (int i = 0; i < count; i++) parts[i] = Part(parent, name + i);
        return parts;
    }

    /// <summary>The start-up scene: the logo sequence (Intro), the store object, the SDK objects.</summary>
    public static void Intro()
    {
        MainCamera();

        new GameObject("InAppPurchase").AddComponent<InAppPurchase>();

        GameObject swrve = new GameObject("SwrveComponent");
        swrve.AddComponent<SwrveComponent>();
        swrve.AddComponent<SwrveGameObject>();

        GameObject kochava = new GameObject("Kochava");
        kochava.SetActive(false);

        GameObject root = new GameObject("Intro");
        Intro intro = root.AddComponent<Intro>();
        intro.kochava = kochava.AddComponent<Kochava>();
        // The gems and butterflies appear in pairs from the outside in, so five of each.
        intro.gems = Parts(root, "gem", 5);
        intro.butterflies = Parts(root, "butterfly", 5);
        intro.wand = Part(root, "wand");
        Part(intro.wand, "SparksTime").AddComponent<ParticleSystem>();
        Part(intro.wand, "Stick");
    }
}

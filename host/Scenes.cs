using System;
using System.Collections.Generic;

/// <summary>
/// Scene name to the builder that creates that scene's root objects, as the scene files would.
/// The first entry is the scene the program starts in.
/// </summary>
public static class Scenes
{
    public static readonly List<KeyValuePair<string, Action>> All = new List<KeyValuePair<string, Action>>
    {
    };
}

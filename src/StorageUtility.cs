using System;
using System.IO;

/// <summary>
/// File helpers for downloaded content.
/// </summary>
public static class StorageUtility
{
    /// <summary>
    /// The whole text of a file, or "" when it is missing or cannot be read.
    /// </summary>
    public static string FileReadAllText(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return string.Empty;
        }
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException || e is ArgumentException)
        {
            return string.Empty;
        }
    }
}

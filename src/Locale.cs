using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Localised text, fonts and logos. Each locale has a folder Resources/Locale/&lt;ll_CC&gt;/ holding
/// its string table (strings.txt, one "KEY=Text" a line, \n for a line break), its title logos and
/// optionally its font. The device locale is loaded on first use; a locale with no table falls
/// back to English, and a key missing from a table is looked up in English, then returned as it
/// is, so already translated text can be passed through again.
/// </summary>
public static class Locale
{
    private const string DefaultLocale = "en_US";
    private const string LocaleFolder = "Locale/";
    private const string TableName = "strings";
    private const string FontName = "font";
    private const string TitleName = "title";
    private const string ShortTitleName = "title_short";

    /// <summary>Line width, in characters, used when a caller gives none.</summary>
    private const int DefaultWrapWidth = 32;

    /// <summary>The locale whose table is loaded, in "ll_CC" form ("en_US", "ru_RU", "zh_CN"...).</summary>
    public static string currentLocale = DefaultLocale;

    private static Dictionary<string, string> strings = new Dictionary<string, string>();
    private static Dictionary<string, string> fallbackStrings = new Dictionary<string, string>();
    private static readonly HashSet<string> reportedMissing = new HashSet<string>();
    private static Font dynamicFont;

    static Locale()
    {
        LoadLocale(DetectLocale());
    }

    /// <summary>
    /// The device's language and region in "ll_CC" form, "en_US" when the device reports none.
    /// </summary>
    public static string DetectLocale()
    {
        try
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (culture == null || string.IsNullOrEmpty(culture.Name))
            {
                return DefaultLocale;
            }
            if (culture.IsNeutralCulture)
            {
                // "pt" alone names no region; take the language's main one ("pt-BR").
                culture = CultureInfo.CreateSpecificCulture(culture.Name);
                if (string.IsNullOrEmpty(culture.Name))
                {
                    return DefaultLocale;
                }
            }
            string language = culture.TwoLetterISOLanguageName;
            string region = new RegionInfo(culture.Name).TwoLetterISORegionName;
            if (language.Length != 2 || region.Length != 2)
            {
                return DefaultLocale;
            }
            return language.ToLowerInvariant() + "_" + region.ToUpperInvariant();
        }
        catch (System.ArgumentException)
        {
            return DefaultLocale;
        }
    }

    /// <summary>
    /// Loads the table of the given locale and makes it current; English when that locale has
    /// no table. English also stays loaded as the fallback for keys a table lacks.
    /// </summary>
    public static void LoadLocale(string locale)
    {
        Dictionary<string, string> english = ReadTable(DefaultLocale) ?? new Dictionary<string, string>();
        Dictionary<string, string> table = null;
        if (!string.IsNullOrEmpty(locale) && locale != DefaultLocale)
        {
            table = ReadTable(locale);
            if (table == null)
            {
                Debug.Log("Locale: no strings for " + locale + ", using " + DefaultLocale);
            }
        }
        if (table == null)
        {
            locale = DefaultLocale;
            table = english;
        }
        currentLocale = locale;
        strings = table;
        fallbackStrings = english;
        reportedMissing.Clear();
    }

    /// <summary>
    /// The text for the key in the current locale. A key found in no table comes back unchanged;
    /// with logMissing it is reported once (callers that pass text which may not be a key, such
    /// as every TextMesh of a window, pass false).
    /// </summary>
    public static string GetString(string key, bool logMissing = true)
    {
        if (string.IsNullOrEmpty(key))
        {
            return key;
        }
        string text;
        if (strings.TryGetValue(key, out text) || fallbackStrings.TryGetValue(key, out text))
        {
            return text;
        }
        if (logMissing && reportedMissing.Add(key))
        {
            Debug.LogWarning("Locale: no text for \"" + key + "\"");
        }
        return key;
    }

    /// <summary>The text for the key, broken into lines of at most width characters where the spaces allow.</summary>
    public static string GetWrappedString(string key, int width = DefaultWrapWidth, bool logMissing = true)
    {
        return Wrap(GetString(key, logMissing), width);
    }

    /// <summary>Breaks already translated text into lines of the default width.</summary>
    public static string WrappString(string text)
    {
        return Wrap(text, DefaultWrapWidth);
    }

    /// <summary>
    /// Gives every TextMesh and UI Text under root the current locale's font: the font shipped
    /// in the locale's folder, or else a dynamic font drawn from the device's own fonts.
    /// </summary>
    public static void SetFonts(GameObject root)
    {
        if (root == null)
        {
            return;
        }
        Font font = GetFont();
        foreach (TextMesh text in root.GetComponentsInChildren<TextMesh>(true))
        {
            text.font = font;
        }
        foreach (UnityEngine.UI.Text text in root.GetComponentsInChildren<UnityEngine.UI.Text>(true))
        {
            text.font = font;
        }
    }

    /// <summary>The game's logo in the current locale's language.</summary>
    public static Sprite GetTitleSprite()
    {
        return LoadLocaleAsset<Sprite>(TitleName);
    }

    /// <summary>The short form of the logo in the current locale's language.</summary>
    public static Sprite GetShortTitleSprite()
    {
        return LoadLocaleAsset<Sprite>(ShortTitleName);
    }

    private static T LoadLocaleAsset<T>(string name) where T : Object
    {
        T asset = Resources.Load<T>(LocaleFolder + currentLocale + "/" + name);
        if (asset == null && currentLocale != DefaultLocale)
        {
            asset = Resources.Load<T>(LocaleFolder + DefaultLocale + "/" + name);
        }
        return asset;
    }

    private static Font GetFont()
    {
        Font font = Resources.Load<Font>(LocaleFolder + currentLocale + "/" + FontName);
        if (font != null)
        {
            return font;
        }
        // Without a shipped font the text is drawn with a device font that has the script's glyphs.
        string osFont = IsCjk(currentLocale) ? "Noto Sans CJK" : "Arial";
        if (dynamicFont == null || dynamicFont.name != osFont)
        {
            dynamicFont = new Font(osFont);
        }
        return dynamicFont;
    }

    private static bool IsCjk(string locale)
    {
        return locale.StartsWith("zh") || locale.StartsWith("ja") || locale.StartsWith("ko");
    }

    /// <summary>Reads a locale's table, or null when the locale has none.</summary>
    private static Dictionary<string, string> ReadTable(string locale)
    {
        TextAsset asset = Resources.Load<TextAsset>(LocaleFolder + locale + "/" + TableName);
        if (asset == null)
        {
            return null;
        }
        Dictionary<string, string> table = new Dictionary<string, string>();
        foreach (string raw in asset.text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
            {
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq <= 0)
            {
                continue;
            }
            table[line.Substring(0, eq).Trim()] = Unescape(line.Substring(eq + 1));
        }
        return table;
    }

    private static string Unescape(string text)
    {
        if (text.IndexOf('\\') < 0)
        {
            return text;
        }
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\\' && i + 1 < text.Length)
            {
                char next = text[i + 1];
                if (next == 'n')
                {
                    sb.Append('\n');
                    i++;
                    continue;
                }
                if (next == '\\')
                {
                    sb.Append('\\');
                    i++;
                    continue;
                }
            }
            sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Breaks each line of the text at spaces so no line is longer than width characters; a
    /// word longer than width gets a line of its own. Line breaks already in the text are kept.
    /// </summary>
    private static string Wrap(string text, int width)
    {
        if (string.IsNullOrEmpty(text) || width <= 0)
        {
            return text;
        }
        string[] paragraphs = text.Split('\n');
        StringBuilder result = new StringBuilder(text.Length + 8);
        for (int p = 0; p < paragraphs.Length; p++)
        {
            if (p > 0)
            {
                result.Append('\n');
            }
            string paragraph = paragraphs[p];
            if (paragraph.Length <= width)
            {
                result.Append(paragraph);
                continue;
            }
            int lineLength = 0;
            foreach (string word in paragraph.Split(' '))
            {
                if (word.Length == 0)
                {
                    continue;
                }
                if (lineLength == 0)
                {
                    result.Append(word);
                    lineLength = word.Length;
                }
                else if (lineLength + 1 + word.Length <= width)
                {
                    result.Append(' ').Append(word);
                    lineLength += 1 + word.Length;
                }
                else
                {
                    result.Append('\n').Append(word);
                    lineLength = word.Length;
                }
            }
        }
        return result.ToString();
    }
}

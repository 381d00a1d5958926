using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Seasonal theming. Reads the holidays (each a yearly date range with its board frame,
/// environment and window decoration) from Resources/Settings/hollidays and tells which one is on
/// today.
/// </summary>
public class HollidaysManager
{
    /// <summary>
    /// Wheel prizes that are not power-ups. The values lie above Powerup.Types so the two never
    /// collide.
    /// </summary>
    public enum special_powerup_id
    {
        HEART = 100
    }

    /// <summary>
    /// One holiday: a yearly date range (month and day, both ends included; it may run over the
    /// new year) and the theming it switches on.
    /// </summary>
    public class Holliday
    {
        public string name;

        public int start_month;
        public int start_day;
        public int end_month;
        public int end_day;

        /// <summary>Board frame suffix ("FrameComponents" + board_name), or null to keep the chapter's.</summary>
        public string board_name;

        /// <summary>Name of the child object switched on in windows and the loading overlay, or null.</summary>
        public string window_decorator_name;

        /// <summary>Hides the windows' "Evolution" objects.</summary>
        public bool disable_window_evolution;

        /// <summary>Environment number forced on the board when above 0.</summary>
        public int environment_index;

        public bool IsActive(DateTime date)
        {
            int day = date.Month * 100 + date.Day;
            int start = start_month * 100 + start_day;
            int end = end_month * 100 + end_day;
            if (start <= end)
            {
                return day >= start && day <= end;
            }
            return day >= start || day <= end;
        }
    }

    private const string DATA_FILE = "Settings/hollidays";

    private static HollidaysManager instance;

    public static HollidaysManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new HollidaysManager();
            }
            return instance;
        }
    }

    private readonly List<Holliday> hollidays = new List<Holliday>();
    private bool loaded;

    /// <summary>
    /// Reads the holiday list again. The file holds holliday elements with property children:
    /// name, start and end ("MM-dd"), board_name, window_decorator_name, disable_window_evolution
    /// and environment_index. Entries without a valid date range are skipped.
    /// </summary>
    public void LoadHollidays()
    {
        hollidays.Clear();
        loaded = true;

        XmlDocument doc = XmlUtil.LoadResource(DATA_FILE);
        if (doc == null)
        {
            return;
        }

        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            if (node.Name != "holliday")
            {
                continue;
            }
            Holliday holliday = new Holliday();
            holliday.name = GetValue(node, "name");
            if (!ParseMonthDay(GetValue(node, "start"), out holliday.start_month, out holliday.start_day)
                || !ParseMonthDay(GetValue(node, "end"), out holliday.end_month, out holliday.end_day))
            {
                Debug.LogWarning("HollidaysManager: holiday " + holliday.name + " has no valid start and end");
                continue;
            }
            holliday.board_name = GetValue(node, "board_name");
            holliday.window_decorator_name = GetValue(node, "window_decorator_name");
            holliday.disable_window_evolution = GetValue(node, "disable_window_evolution") == "true";
            int.TryParse(GetValue(node, "environment_index"), out holliday.environment_index);
            hollidays.Add(holliday);
        }
    }

    /// <summary>
    /// The first holiday in the list whose range holds today's date, or null when none does.
    /// </summary>
    public Holliday GetFirstActiveHollyday()
    {
        if (!loaded)
        {
            LoadHollidays();
        }
        DateTime today = DateTime.Now;
        for (int i = 0; i < hollidays.Count; i++)
        {
            if (hollidays[i].IsActive(today))
            {
                return hollidays[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The value of a named property child, or null when it is absent or empty.
    /// </summary>
    private static string GetValue(XmlNode node, string name)
    {
        XmlNode property = XmlUtil.GetXMLNodeWithName(node, name);
        if (property == null)
        {
            return null;
        }
        string[] values = XmlUtil.GetXMLNodeValues(property);
        if (values == null || values.Length == 0)
        {
            return null;
        }
        return values[0].Trim();
    }

    private static bool ParseMonthDay(string text, out int month, out int day)
    {
        month = 0;
        day = 0;
        if (text == null)
        {
            return false;
        }
        string[] parts = text.Split('-');
        return parts.Length == 2
            && int.TryParse(parts[0], out month) && int.TryParse(parts[1], out day)
            && month >= 1 && month <= 12 && day >= 1 && day <= 31;
    }
}

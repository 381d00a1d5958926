using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Puts the day's prizes on the daily wheel's FillPie slices: the prize name, the quantity shown
/// on the slice (the window pays out exactly that number), the chance weight the spin draws with
/// and the prize picture. The prizes come from the table in Resources (SpinWheel/WheelPrizes),
/// one list per streak day plus day -1 for the free-moves wheel.
/// </summary>
public class PopulatePowerups : MonoBehaviour
{
	/// <summary>
	/// Resources path of the prize table.
	/// </summary>
	public string tablePath = "SpinWheel/WheelPrizes";

	/// <summary>
	/// Prize pictures, matched to prize names by sprite name (for example "magic", "heart",
	/// "Gus"). A slice whose prize has none keeps its picture.
	/// </summary>
	public Sprite[] prizeIcons;

	/// <summary>
	/// FillItemsAsync: seconds between two slices, and for one slice's shrink and regrow.
	/// </summary>
	public float swapInterval = 0.08f;
	public float swapTime = 0.3f;

	private class Prize
	{
		public string name;
		public int quantity;
		public float chance;
	}

	private static Dictionary<int, List<Prize>> table;
	private static string tableLoadedFrom;

	/// <summary>
	/// Scale of each slice's prize before any swap shrank it.
	/// </summary>
	private Dictionary<Transform, Vector3> restScales = new Dictionary<Transform, Vector3>();

	/// <summary>
	/// Fills every slice of wheel at once with day's prizes (-1: the free-moves set). A swap
	/// still running from FillItemsAsync is finished first.
	/// </summary>
	public void FillItems(Transform wheel, int day)
	{
		StopSwaps();

		List<Prize> prizes = GetPrizes(day);
		if (prizes == null)
			return;

		for (int i = 0; i < wheel.childCount; i++)
		{
			FillPie pie = wheel.GetChild(i).GetComponent<FillPie>();
			if (pie != null)
				Fill(pie, prizes[i % prizes.Count]);
		}
	}

	/// <summary>
	/// Same as FillItems, shown as an animation: one slice after the other, each prize shrinks
	/// away and the new one grows in.
	/// </summary>
	public void FillItemsAsync(Transform wheel, int day)
	{
		StopSwaps();

		List<Prize> prizes = GetPrizes(day);
		if (prizes == null)
			return;

		StartCoroutine(SwapAll(wheel, prizes));
	}

	/// <summary>
	/// Power-up ids of the wheel's prize names, one per name: a Powerup.Types value, a
	/// HollidaysManager.special_powerup_id value (the name "heart" gives HEART), or -1 for any
	/// other name, such as "magic" (fairy dust) or a move count. Names are matched ignoring case.
	/// </summary>
	public static int[] convertPowerupsNames(string[] names)
	{
		int[] ids = new int[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			ids[i] = -1;
			string name = names[i];
			if (string.IsNullOrEmpty(name))
				continue;

			foreach (Powerup.Types t in Enum.GetValues(typeof(Powerup.Types)))
			{
				// Count is the number of kinds, not a power-up.
				if (t != Powerup.Types.Count && string.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase))
				{
					ids[i] = (int)t;
					break;
				}
			}
			if (ids[i] != -1)
				continue;

			foreach (HollidaysManager.special_powerup_id s in Enum.GetValues(typeof(HollidaysManager.special_powerup_id)))
			{
				if (string.Equals(s.ToString(), name, StringComparison.OrdinalIgnoreCase))
				{
					ids[i] = (int)s;
					break;
				}
			}
		}
		return ids;
	}

	void Fill(FillPie pie, Prize prize)
	{
		pie.powerupName = prize.name;
		pie.chance = prize.chance;
		if (pie.caption != null)
			pie.caption.text = prize.quantity.ToString();

		Sprite sprite = FindIcon(prize.name);
		if (sprite != null && pie.icon != null)
		{
			Image image = pie.icon.GetComponent<Image>();
			SpriteRenderer sr = pie.icon.GetComponent<SpriteRenderer>();
			if (image != null)
				image.sprite = sprite;
			else if (sr != null)
				sr.sprite = sprite;
		}
	}

	Sprite FindIcon(string prizeName)
	{
		if (prizeIcons == null)
			return null;
		foreach (Sprite s in prizeIcons)
		{
			if (s != null && string.Equals(s.name, prizeName, StringComparison.OrdinalIgnoreCase))
				return s;
		}
		return null;
	}

	IEnumerator SwapAll(Transform wheel, List<Prize> prizes)
	{
		for (int i = 0; i < wheel.childCount; i++)
		{
			FillPie pie = wheel.GetChild(i).GetComponent<FillPie>();
			if (pie == null)
				continue;

			Prize prize = prizes[i % prizes.Count];
			Transform shown = pie.prize != null ? pie.prize : pie.icon;
			if (shown == null)
			{
				Fill(pie, prize);
				continue;
			}

			StartCoroutine(Swap(pie, shown, prize));
			yield return new WaitForSeconds(swapInterval);
		}
	}

	IEnumerator Swap(FillPie pie, Transform shown, Prize prize)
	{
		if (!restScales.ContainsKey(shown))
			restScales[shown] = shown.localScale;
		Vector3 rest = restScales[shown];

		float half = swapTime * 0.5f;
		for (float t = 0f; t < half; t += Time.deltaTime)
		{
			shown.localScale = rest * (1f - t / half);
			yield return null;
		}

		Fill(pie, prize);

		for (float t = 0f; t < half; t += Time.deltaTime)
		{
			shown.localScale = rest * (t / half);
			yield return null;
		}
		shown.localScale = rest;
	}

	/// <summary>
	/// Stops the swap animation and gives every slice its full size back. The prizes it had not
	/// reached yet are written by the caller's fill.
	/// </summary>
	void StopSwaps()
	{
		StopAllCoroutines();
		foreach (KeyValuePair<Transform, Vector3> rest in restScales)
		{
			if (rest.Key != null)
				rest.Key.localScale = rest.Value;
		}
	}

	/// <summary>
	/// The list for day, or the nearest listed streak day; null when the table is missing or
	/// empty.
	/// </summary>
	List<Prize> GetPrizes(int day)
	{
		LoadTable(tablePath);
		if (table.Count == 0)
			return null;

		List<Prize> prizes;
		if (table.TryGetValue(day, out prizes))
			return prizes;

		// Unlisted days: before the first streak day take the first, past the last take the last.
		int best = int.MinValue;
		foreach (int d in table.Keys)
		{
			if (d < 1)
				continue;
			if (best == int.MinValue || Mathf.Abs(d - day) < Mathf.Abs(best - day))
				best = d;
		}
		if (best == int.MinValue)
			return null;
		return table[best];
	}

	/// <summary>
	/// Reads the table once (again only for another path). Lines are "day prize quantity chance";
	/// blank lines and lines starting with # are skipped, and a malformed line is reported and
	/// skipped.
	/// </summary>
	static void LoadTable(string path)
	{
		if (table != null && tableLoadedFrom == path)
			return;

		table = new Dictionary<int, List<Prize>>();
		tableLoadedFrom = path;

		TextAsset asset = Resources.Load(path) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("PopulatePowerups: no prize table at Resources/" + path);
			return;
		}

		string[] lines = asset.text.Split('\n');
		for (int n = 0; n < lines.Length; n++)
		{
			string line = lines[n].Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;

			string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int day, quantity;
			float chance;
			if (f.Length < 4
				|| !int.TryParse(f[0], out day)
				|| !int.TryParse(f[2], out quantity)
				|| !float.TryParse(f[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out chance))
			{
				Debug.LogError("PopulatePowerups: bad line " + (n + 1) + " in " + path + ": " + line);
				continue;
			}

			List<Prize> prizes;
			if (!table.TryGetValue(day, out prizes))
			{
				prizes = new List<Prize>();
				table[day] = prizes;
			}
			prizes.Add(new Prize { name = f[1], quantity = quantity, chance = chance });
		}
	}
}

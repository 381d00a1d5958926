/*
 * Loads per-level move ratings once from a text table and serves them by level number. The table
 * comes from a file path supplied by the online content server manager, or from a bundled
 * Resources text asset when that path is empty. Every rating getter calls Initialize first, which
 * fills a static list and reads three reference values from config. ConvertToStars counts the
 * current level's star milestones reached by the score, without using its level or remainingMoves
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PinsRatings 
{
	/// <summary>
	/// Defaults for the reference values. Initialize reassigns them after a failed parse because
	/// float.TryParse writes 0 to its out argument on failure.
	/// </summary>
	private static float ref1 = 1.75f;
	private static float ref2 = 2.5f;
	private static float ref3 = 2.8f;

	public struct Rating_t
	{
		public int performance;    // open 100% of the map using this number of moves
		public int averageMoves;   // this is the average number of moves used
		public int threshold;      // above this number, get a bad score
	}

	private static List<Rating_t> ratings; 
	private static bool inited = false;

	private static void Initialize()
	{
		if (inited) { return; }

		ratings = new List<Rating_t>();

		string path = string.Empty;
		
		path = OnlineContentServerManager.Instance.levelsServerManager.GetFilePath("levels/CouragePins/CFF_PinsRating.txt");
		
		string str = string.Empty;

		if (path == string.Empty)
		{
			path = "levels/CouragePins/CFF_PinsRating";
			TextAsset asset = Resources.Load(path) as TextAsset;
			str = asset.text;
		}
		else
		{
			str = File.ReadAllText(path);
		}

		char[] lineSeparator = new char[] {'\r', '\n'};
		char[] segmentSeparator = new char[] {'\t', ' '};
		// Splitting on both CR and LF with RemoveEmptyEntries treats a CRLF pair as one break and
		// drops blank lines.
		string[] tokens = str.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
		
		// add a dummy entry, since levels are 1-based, not 0

		Rating_t dummy;
		dummy.performance = 0;
		dummy.averageMoves = 0;
		dummy.threshold = 0;
		ratings.Add (dummy);
		
		// Rows are appended in file order, and the parsed level number is not used as the index.
		// For example, "3 12 15 20" gives performance 12, averageMoves 15 and threshold 20 at the
		// next free slot. Rows with fewer than four fields, or with a non-integer first field, are
		// skipped. The other three fields go through int.Parse and throw on non-numeric text.
		for (int token_index = 0; token_index < tokens.Length; ++token_index)
		{
			string[] values = tokens[token_index].Split(segmentSeparator, System.StringSplitOptions.RemoveEmptyEntries);
			
			if (values == null                     || // no data
			    values.Length < 4)                    // no enough data elements -- level num, perf, avg and thres
			{
				continue;
			}

			int level = 0;
			if (!int.TryParse(values[0], out level))
			    {
					continue;
				}

			Rating_t r;
			r.performance = int.Parse(values[1]);
			r.averageMoves = int.Parse(values[2]);
			r.threshold = int.Parse(values[3]);
			
			ratings.Add (r);
		}

		string refString = MainController.Instance.GetConfigValue("CouragePinsRef1");

		if (!float.TryParse(refString, out ref1))
		{
			ref1 = 1.75f;
		}

		refString = MainController.Instance.GetConfigValue("CouragePinsRef2");
		
		if (!float.TryParse(refString, out ref2))
		{
			ref2 = 2.5f;
		}

		refString = MainController.Instance.GetConfigValue("CouragePinsRef3");
		
		if (!float.TryParse(refString, out ref3))
		{
			ref3 = 2.8f;
		}

		// Set only at the end, so an exception earlier in loading leaves inited false, and the
		// next call starts over with a fresh list.
		inited = true;
	}

	public static Rating_t GetRatingForLevel(int level)
	{
		Initialize();
		// Level 0 yields the all-zero dummy entry, and a level past the loaded rows throws
		// ArgumentOutOfRangeException.
		return ratings[level];
	}

	public static int GetPerformanceForLevel(int level)
	{
		return GetRatingForLevel(level).performance;
	}

	public static int GetAverageMovesForLevel(int level)
	{
		return GetRatingForLevel(level).averageMoves;
	}

	public static int GetThresholdForLevel(int level)
	{
		return GetRatingForLevel(level).threshold;
	}

	public static float lastStarsCount = 0f;

	public static float ConvertToStars(int level, int score, int remainingMoves)
	{
		float stars = 0;

		// A score equal to a milestone counts. For example, milestones {100, 250, 500} with score
		// 300 give 2 stars.
		for (int i = 0; i < LevelManager.GetCurrentLevel().starMilestones.Length; ++i)
		{
			if (LevelManager.GetCurrentLevel().starMilestones[i] <= score)
			{
				++stars;
			}
		}

		return stars;
	}
}

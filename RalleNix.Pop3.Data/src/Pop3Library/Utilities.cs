/*
 * Compares dotted version strings as numbers, part by part, and a missing part counts as 0. So
 * "1.9" is less than "1.10" and "2" equals "2.0". A part that isn't a number makes int.Parse
 * throw.
 */
using System;

namespace Pop3Library
{
	public enum SystemSettingRows
	{
		DatabaseVersion = 3
	}

	public class Utilities
	{
		public static int CompareVersions(string version1, string version2)
		{
			string[] parts1 = version1.Split('.');
			string[] parts2 = version2.Split('.');
			for (int index = 0; index < Math.Max(parts1.Length, parts2.Length); index++)
			{
				int part1 = index < parts1.Length ? int.Parse(parts1[index]) : 0;
				int part2 = index < parts2.Length ? int.Parse(parts2[index]) : 0;
				if (part1 != part2)
					return part1.CompareTo(part2);
			}

			return 0;
		}
	}
}

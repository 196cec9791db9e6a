using System;
using System.Collections.Generic;

namespace PelroBex.Data.Query
{
	public class RangeHelper
	{
		/// <summary>
		/// Finds the runs of at least minimumRangeLength consecutive ids (in any order, repeats
		/// counted once), adds each to ranges, and returns the ids left over, in ascending order.
		/// { 7, 1, 2, 3, 9 } with a minimum of 3 gives the range 1..3 and returns { 7, 9 }.
		/// </summary>
		public static long[] FindSequentialSeriesFromUnorderedRange(long[] ids, int minimumRangeLength, ref List<Range> ranges)
		{
			List<long> sorted = new List<long>(new SortedSet<long>(ids));
			List<long> leftover = new List<long>();
			int start = 0;
			for (int i = 1; i <= sorted.Count; i++)
			{
				if (i < sorted.Count && sorted[i] == sorted[i - 1] + 1)
					continue;
				int length = i - start;
				if (length >= minimumRangeLength)
				{
					Range range = new Range();
					range.StartPoint = sorted[start];
					range.RangeLength = length;
					ranges.Add(range);
				}
				else
					leftover.AddRange(sorted.GetRange(start, length));
				start = i;
			}
			return leftover.ToArray();
		}
	}
}

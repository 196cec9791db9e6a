/*
 * Static date helpers: HTTP date text, today's date at midnight, week-of-year numbering with weeks
 * starting on Monday, and Unix seconds converted to DateTime.
 */
using System;
using System.Resources;

namespace PelroBex.Util {
	/**
	 * Helper class for date manipulation.
	 */
	public class DateHelper {
		public static string FormatForHttp(DateTime date) {
			return date.ToString("r");
		}

		public static DateTime NowNoTimeComponent() {
			DateTime now = DateTime.Now;
			now = now.AddMilliseconds(-now.Millisecond);
			now = now.AddSeconds(-now.Second);
			now = now.AddMinutes(-now.Minute);
			now = now.AddHours(-now.Hour);
			return now;
		}

		public static int GetWeekNumber(DateTime date) {
			int doy = date.DayOfYear;
			int j1 = (int) new DateTime(date.Year, 1, 1).DayOfWeek;
			int d31 = (int) new DateTime(date.Year, 12, 31).DayOfWeek;

			// Sunday (0) becomes 7, so days run from Monday 1 to Sunday 7. E.g. 1 Jan 2021, a
			// Friday, gives week 0 and falls back to 31 Dec 2020; that day is a Thursday, so week
			// 53 stands.
			if (j1 == 0) j1 = 7;
			if (d31 == 0) d31 = 7;

			int diff1 = 8 - j1;
			int diff2 = 8 - d31;
			bool lws = j1 == 4 || d31 == 4;
			int base2 = (int) Math.Ceiling((doy - diff1) / (double) 7);
			int woy = base2;
			if (diff1 >= 4) woy++;

			if (woy > 52 && !lws) woy = 1;

			if (woy == 0) return GetWeekNumber(new DateTime(date.Year - 1, 12, 31));
			else return woy;
		}
		public static DateTime UtcToDateTime(long utc) {
			// Values outside the Int32 range make Convert.ToInt32 throw OverflowException.
			int value = Convert.ToInt32(utc);
			DateTime date = new DateTime(1970, 1, 1).AddSeconds(value);
			return date;
		}
	}
}

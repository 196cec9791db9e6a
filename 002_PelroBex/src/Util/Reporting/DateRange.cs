using System;

namespace PelroBex.Util.Reporting
{
	/// <summary>
	/// Generic container for a range of dates.
	/// </summary>
	public struct DateRange
	{
		/// <summary>
		/// No check is made that From is on or before To.
		/// </summary>
		public DateTime From;
		public DateTime To;

		public DateRange( DateTime from, DateTime to )
		{
			From = from;
			To = to;
		}
	}
}

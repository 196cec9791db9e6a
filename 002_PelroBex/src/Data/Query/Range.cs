namespace PelroBex.Data.Query
{
	/// <summary>
	/// Wraps a clause for range control
	/// </summary>
	public struct Range
	{
		/// <summary>
		/// A default Range has StartPoint and RangeLength both zero.
		/// </summary>
		public long StartPoint;
		public int RangeLength;
	}
}

using System;

namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Interface that defines methods required in order to allow an object to
	/// be held in cache
	/// </summary>
	public interface Cacheable
	{
		/// <summary>
		/// ID of this object
		/// </summary>
		long Id { get; }
		
		/// <summary>
		/// Timestamp for last modification of this object instance
		/// </summary>
		DateTime Modified { get; }
	}
}

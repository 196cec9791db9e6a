using System;
using PelroBex.Util.Cache;

namespace PelroBex.Util.Templating
{
	/// <summary>
	/// Define and interface which gives access to data which defines a "content management site". Stored as single name-value.
	/// </summary>
	public interface ISite : Cacheable, IComparable
	{
		/// <summary>
		/// Official name of site
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// A space-separated list of hostnames
		/// </summary>
		string Hostnames { get; }
		
		/// <summary>
		/// The URI of the default template
		/// </summary>
		string Template { get; }
	}
}

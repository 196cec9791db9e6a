using PelroBex.Util.Cache;
using PelroBex.Data.Search;

namespace PelroBex.Data
{
	/// <summary>
	/// Defines the interface to a datasource access layer
	/// </summary>
	/// <remarks>
	/// Requires implementing types to have an all-arguments constructor,
	/// and a zero-argument constructor.
	/// 
	/// The zero-argument constructor will likely be invoked only for the
	/// creation of type-specific SearchTerm objects
	/// </remarks>
	public interface CachingBroker : Factory
	{
		/// <summary>
		/// Adds a name and a broker configuration to the inherited Factory lookups.
		/// </summary>
		string Name { get; }
		BrokerConfiguration BrokerConfiguration { get; }
	}
}

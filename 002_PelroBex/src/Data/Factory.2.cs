using PelroBex.Data.Search;
using PelroBex.Data.Scheme;
using PelroBex.Util.Cache;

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
	public interface Factory
	{
		/// <summary>
		/// Each lookup has two overloads. The one taking an AbstractedDatasourceConnection runs the
		/// query on that connection, so several calls can share one connection.
		/// GetUncachedRelationshipCount takes the same SearchCriteria as GetUncachedRelationship.
		/// </summary>
		FactoryConfiguration FactoryConfiguration { get; }
			
		/// <summary>
		/// Stock a Broker with data with the given ID
		/// </summary>
		Cacheable[] GetsUncached(long[] ids);
		
		/// <summary>
		/// Get an object based on the given SearchCriteria; may form a
		/// Relationship
		/// </summary>
		Relationship GetUncachedRelationship(SearchCriteria criteria);
		
		/// <summary>
		/// Figure out how many objects will result from the given SearchCriteria
		/// </summary>
		long GetUncachedRelationshipCount(SearchCriteria criteria);
		
		/// <summary>
		/// Stock a Broker with data with the given ID
		/// </summary>
		/// <param name="connection">Connection on which to run this query</param>
		Cacheable[] GetsUncached(AbstractedDatasourceConnection connection, long[] ids);
		
		/// <summary>
		/// Get an object based on the given SearchCriteria; may form a
		/// Relationship
		/// </summary>
		/// <param name="connection">Connection on which to run this query</param>
		Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection, SearchCriteria criteria);
		
		/// <summary>
		/// Figure out how many objects will result from the given SearchCriteria
		/// </summary>
		/// <param name="connection">Connection on which to run this query</param>
		long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection, SearchCriteria criteria);
	}
}

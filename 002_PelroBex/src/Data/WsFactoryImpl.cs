using System;
using System.Collections.Generic;
using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Util.Cache;
using PelroBex.Util;
using PelroBex.Util.Http;

namespace PelroBex.Data {
	/// <summary>
	/// Data source that sends each call to a web service. Each call sends its request and then
	/// throws the response text as an ApplicationException, so no call returns a value.
	/// </summary>
	public class WsFactoryImpl: WsFactory, Factory {
		protected FactoryConfiguration mConfiguration;

		public WsFactoryImpl(FactoryConfiguration configuration) {
			mConfiguration = configuration;
		}

		public FactoryConfiguration FactoryConfiguration {
			get { return mConfiguration; }
		}

		// Broker
		public Cacheable[] GetsUncached(long[] ids) {
			Dictionary<string, string> request = new Dictionary<string, string>();
			// The ids are XML-serialized, with the ArrayOfLong wrapper tag removed and the result
			// trimmed.
			request.Add("ids",
				StringHelper.StripTag(XmlHelper.XmlSerialize(ids), "ArrayOfLong").Trim());
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "Gets", request);
			throw new ApplicationException(response);
		}
		/// <summary>
		/// The connection argument is ignored; the configured connection is used instead.
		/// </summary>
		public Cacheable[] GetsUncached(AbstractedDatasourceConnection connection, long[] ids) {
			return GetsUncached(ids);
		}

		public Relationship GetUncachedRelationship(SearchCriteria criteria) {
			Dictionary<string, string> request = new Dictionary<string, string>();
			request.Add("criteria", XmlHelper.XmlSerialize(criteria));
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "GetRelationship", request);
			throw new ApplicationException(response);
		}
		public Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection,
			SearchCriteria criteria) {
			return GetUncachedRelationship(criteria);
		}

		public long GetUncachedRelationshipCount(SearchCriteria criteria) {
			Dictionary<string, string> request = new Dictionary<string, string>();
			request.Add("criteria", XmlHelper.XmlSerialize(criteria));
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "GetRelationshipCount", request);
			throw new ApplicationException(response);
		}
		public long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection,
			SearchCriteria criteria) {
			return GetUncachedRelationshipCount(criteria);
		}
	}
}

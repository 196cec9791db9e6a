/*
 * Answers broker calls by posting them to a web service through HttpHelper.UseWebService, using
 * the connection held in the factory configuration. It then reads the returned XML back into
 * objects. Each call builds its arguments as XML text: ids go as a serialized long array, and
 * criteria as a SearchCriteria element named criteria in the service namespace. Read wraps each
 * reply in a method-named Result element before deserializing it. The overloads that take a
 * connection ignore it and call the same service.
 */
using System;
using System.Collections.Generic;
using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Util.Cache;
using PelroBex.Util;
using PelroBex.Util.Http;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PelroBex.Data {
	/// <summary>
	/// Data source that sends each call to another instance's broker web service and reads its
	/// answer.
	/// </summary>
	public class WsFactoryImpl: WsFactory, Factory {
		/// <summary>
		/// Supplies the service connection and the name of the class that Gets returns; it is set
		/// once, in the constructor.
		/// </summary>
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
			// The ids go as their serialized XML, with the ArrayOfLong tag passed to StripTag, and
			// the result is trimmed.
			request.Add("ids",
				StringHelper.StripTag(XmlHelper.XmlSerialize(ids), "ArrayOfLong").Trim());
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "Gets", request);
			// The element type comes from ProvidesClass, and Type.GetType with true throws if the
			// type can't be found. Copying into a new Cacheable[] gives callers that exact array
			// type, and Array.Copy throws if an element isn't Cacheable.
			Array items = (Array)Read("Gets", Type.GetType(FactoryConfiguration.ProvidesClass, true).MakeArrayType(), response);
			Cacheable[] cacheables = new Cacheable[items.Length];
			Array.Copy(items, cacheables, items.Length);
			return cacheables;
		}
		/// <summary>
		/// The connection is not used: the call goes to the configured service, like the overload
		/// above.
		/// </summary>
		public Cacheable[] GetsUncached(AbstractedDatasourceConnection connection, long[] ids) {
			return GetsUncached(ids);
		}

		public Relationship GetUncachedRelationship(SearchCriteria criteria) {
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "GetRelationship", CriteriaArgument(criteria));
			return (Relationship)Read("GetRelationship", typeof(Relationship), response);
		}
		public Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection,
			SearchCriteria criteria) {
			return GetUncachedRelationship(criteria);
		}

		public long GetUncachedRelationshipCount(SearchCriteria criteria) {
			string response = HttpHelper.UseWebService(FactoryConfiguration.Connection,
				"http://schemas.example/tornenia/xmlns-2.4-schema", "GetRelationshipCount", CriteriaArgument(criteria));
			// The reply text is parsed as the count itself, so anything but an integer throws
			// FormatException.
			return long.Parse(response);
		}
		public long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection,
			SearchCriteria criteria) {
			return GetUncachedRelationshipCount(criteria);
		}

		/// <summary>
		/// The criteria as the service's "criteria" argument: in its namespace, with its own type.
		/// </summary>
		protected static string CriteriaArgument(SearchCriteria criteria) {
			// The root override names the element criteria, puts it in the service namespace and
			// adds no extra types.
			XmlRootAttribute root = new XmlRootAttribute("criteria");
			root.Namespace = "http://schemas.example/tornenia/xmlns-2.4-schema";
			XmlWriterSettings settings = new XmlWriterSettings();
			// Without the XML declaration, the text can be placed inside the request as an
			// argument value.
			settings.OmitXmlDeclaration = true;
			StringBuilder xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml, settings))
				new XmlSerializer(typeof(SearchCriteria), null, new Type[0], root, root.Namespace).Serialize(writer, criteria);
			return xml.ToString();
		}

		/// <summary>
		/// The service's result, read as the given type: the XML is what the method's Result
		/// element held, whose envelope declared the xsi and xsd prefixes.
		/// </summary>
		protected static object Read(string method, Type type, string result) {
			// For method Gets the root is GetsResult, so the parsed text reads <GetsResult
			// xmlns=...>reply</GetsResult>. The namespace and prefix declarations let xsi:type
			// attributes in the reply resolve.
			XmlRootAttribute root = new XmlRootAttribute(method + "Result");
			root.Namespace = "http://schemas.example/tornenia/xmlns-2.4-schema";
			return new XmlSerializer(type, null, new Type[0], root, root.Namespace).Deserialize(
				new StringReader("<" + root.ElementName + " xmlns=\"" + root.Namespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
					+ result + "</" + root.ElementName + ">"));
		}
	}
}

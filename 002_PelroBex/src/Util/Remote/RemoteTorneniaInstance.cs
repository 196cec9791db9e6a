/*
 * Client side of a remote instance: each TorneniaInstance operation becomes one web service call
 * to the address in the connection string, carrying the stored credentials and timeout. Arguments
 * travel as a string dictionary, with arrays and criteria serialised to XML. Snapshot results come
 * back as XML, which is deserialised into the matching type after InvokeRemoteTorneniaMethod
 * strips the outer service element.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Resources;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;
using PelroBex.Data.Search;
using PelroBex.Data.Query;
using PelroBex.Util.Cache;
using PelroBex.Util.Http;

namespace PelroBex.Util.Remote {
	/**
	 * @see TorneniaInstance
	 */
	public class RemoteTorneniaInstance : TorneniaInstance {
		/// <summary>
		/// XML namespace handed to HttpHelper on every method call.
		/// </summary>
		public const string TORNENIA_XML_NAMESPACE = "http://www.tornenia-vendor.example/tornenia/xmlns-2.4-schema";
		/// <summary>
		/// This path is appended to the connection string to form the endpoint, so the connection
		/// string is a base address without it.
		/// </summary>
		public const string TORNENIA_WS_ENTRYPOINT = "/service";

		protected string mAlias;
		protected string mConnectionString;
		protected string mUsername;
		protected string mPassword;
		/// <summary>
		/// Passed unchanged to HttpHelper.UseWebService on every call.
		/// </summary>
		protected int mTimeout;

		/* <information> */

		/**
		 * @param connectionString A TORNENIA connection string.
		 */
		public RemoteTorneniaInstance(string alias, string connectionString, string username, string password, int timeout) {
			this.mAlias = alias;
			this.mConnectionString = connectionString;
			this.mUsername = username;
			this.mPassword = password;
			this.mTimeout = timeout;
		}

		public ParameterSnapshot GetParameterSnapshot() {
			// No arguments are sent; the empty dictionary still goes to the call.
			Dictionary<string, string> arguments = new Dictionary<string, string>();

			return (ParameterSnapshot) XmlHelper.XmlDeserialize(
				typeof(ParameterSnapshot),
				InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-configuration-getParameterSnapshot", arguments, mTimeout)
			);
		}

		public HealthSnapshot GetHealthSnapshot() {
			Dictionary<string, string> arguments = new Dictionary<string, string>();

			return (HealthSnapshot) XmlHelper.XmlDeserialize(
				typeof(HealthSnapshot),
				InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-diagnostics-getHealthSnapshot", arguments, mTimeout)
			);
		}

		public void Unload(string broker, long[] ids, bool unloadReferringRelationships) {
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add("broker", broker);
			// Ids are flattened with StringHelper.ToString, while the broker arrays of the other
			// unload calls are XML-serialised; the flag is sent as "True" or "False".
			arguments.Add("ids", StringHelper.ToString(ids));
			arguments.Add("unloadReferringRelationships", unloadReferringRelationships + "");

			InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-cache-unload", arguments, mTimeout);
		}

		public void UnloadAll(string[] brokers) {
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add("brokers", XmlHelper.XmlSerialize(brokers));

			InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-cache-unload-all", arguments, mTimeout);
		}

		public void UnloadRelationship(string broker, SearchCriteria criteria) {
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add("broker", broker);
			// The criteria are sent as their XML serialisation.
			arguments.Add("criteria", XmlHelper.XmlSerialize(criteria));

			InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-cache-unload-relationship", arguments, mTimeout);
		}

		public void UnloadAllRelationships(string[] brokers) {
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add("brokers", XmlHelper.XmlSerialize(brokers));

			InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-cache-unload-all-relationships", arguments, mTimeout);
		}

		public CacheSnapshot[] GetRawMonitorData(int seconds) {
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			// The number of seconds is sent as decimal text.
			arguments.Add("seconds", seconds + "");

			return (CacheSnapshot[]) XmlHelper.XmlDeserialize(
				typeof(CacheSnapshot[]),
				InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-performance-getRawMonitorData", arguments, mTimeout)
			);
		}

		/* <helpers> */

		/* invoke service method */

		protected string InvokeRemoteTorneniaMethod(string connectionString, string methodName, Dictionary<string, string> arguments, int timeout) {
			// The endpoint is the connection string plus "/service". The outer service element is
			// stripped textually, so the payload can be deserialised as its own root. The call
			// carries the instance's credentials.
			return HttpHelper.UseWebService(connectionString + TORNENIA_WS_ENTRYPOINT,
				TORNENIA_XML_NAMESPACE, methodName, arguments, timeout, mUsername, mPassword).Replace("<service>", "").Replace("</service>", "");
		}

		public QueryStat[] GetQueryStatistics() {
			Dictionary<string, string> arguments = new Dictionary<string, string>();

			// Same pattern as the snapshot getters: no arguments are sent, and the reply XML is
			// read back as an array of QueryStat values.
			return (QueryStat[])XmlHelper.XmlDeserialize(
				typeof(QueryStat[]),
				InvokeRemoteTorneniaMethod(mConnectionString, "tornenia-performance-getQueryStatistics", arguments, mTimeout)
			);
		}
	}
}

/*
 * Serializable value bundle of connection details, execution environment and exception-reporting
 * settings, captured together so they can be passed or sent as one unit.
 */
using System;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Remote {
	[Serializable]
	public struct ParameterSnapshot {
		// connection parameters
		public string RemoteIp;
		/// <summary>
		/// Being an array, this is a reference: copies of the struct share the same array, so
		/// changing an element is seen through every copy.
		/// </summary>
		public string[] LocalIps;
		public string LocalHostname;
		public ConnectionPrivileges ConnectionPrivileges;

		// execution parameters
		public string DeploymentId;
		public string BaseDirectory;
		public string AssemblyVersion;
		public string AssemblyTimestamp;
		public string AssemblyLocation;

		// configuration
		public ExceptionReportingConfiguration ExceptionReporting;

		/// <summary>
		/// Assigns each of the ten fields straight from its argument, with no checks and no copying
		/// of the array.
		/// </summary>
		public ParameterSnapshot(string remoteIp, string[] localIps, string localHostname, ConnectionPrivileges connectionPrivileges,
			string deploymentId, string baseDirectory, string assemblyVersion, string assemblyTimestamp, string assemblyLocation, ExceptionReportingConfiguration exceptionReporting) {
			RemoteIp = remoteIp;
			LocalIps = localIps;
			LocalHostname = localHostname;
			ConnectionPrivileges = connectionPrivileges;
			DeploymentId = deploymentId;
			BaseDirectory = baseDirectory;
			AssemblyVersion = assemblyVersion;
			AssemblyTimestamp = assemblyTimestamp;
			AssemblyLocation = assemblyLocation;
			ExceptionReporting = exceptionReporting;
		}
	}
}

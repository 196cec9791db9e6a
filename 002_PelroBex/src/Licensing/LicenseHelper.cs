/*
 * Derives machine-bound deployment IDs and the license codes that match them, both as HMAC-SHA1
 * values keyed with mLicenseKey. The two ID generators hash text built from the machine name and
 * hardware identifiers, reduce the hex digest to 20 characters and cache the result on the shared
 * instance. A license code is the full hex HMAC of a deployment ID, and checking one regenerates
 * it and compares. The properties name the running application, its configuration file and this
 * library's product and version.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using PelroBex.Util;
using System.Web.Hosting;

namespace PelroBex.Licensing
{
	/**
	 * Internal components responsable for generating and checking license keys.
	 */
	public class LicenseHelper
	{
		/// <summary>
		/// Key for every HMAC here; changing it changes every deployment ID and every license code
		/// derived from them.
		/// </summary>
		private static readonly string mLicenseKey = "LICENSE_KEY_PLACEHOLDER";
		protected static LicenseHelper mInstance = new LicenseHelper();

		/// <summary>
		/// Each ID is computed on its first request and then reused for the life of this instance.
		/// </summary>
		protected string mDeploymentId;
		protected string mStrictDeploymentId;
		protected string mProductString;
		protected string mVersion;

		// singletons

		public static LicenseHelper Instance()
		{
			return mInstance;
		}

		// deployment ID generators

		public string GenerateDeploymentId()
		{
			if (null != mDeploymentId)
				return mDeploymentId;

			StringBuilder builder = new StringBuilder();

			// generate

			builder.Append(Environment.MachineName);

			// Each identifier is read on its own. Where a call throws NotImplementedException, a
			// fixed marker takes its place so an ID can still be made; other exceptions propagate.
			try
			{
				string[] cpus = MachineIdentifiers.GetCpuIds();
				foreach (string cpu in cpus)
					builder.Append(cpu);
			}
			catch (NotImplementedException)
			{
				builder.Append("MonoNoCpu");
				Trace.WriteLine("GetCpuIds() threw NotImplementedException");
			}

			try
			{
				builder.Append(MachineIdentifiers.GetMotherboardManufacturer());
			}
			catch (NotImplementedException)
			{
				builder.Append("MonoNoMotherManu");
				Trace.WriteLine("GetMotherboardManufacturer() threw NotImplementedException");
			}

			try
			{
				builder.Append(MachineIdentifiers.GetMotherboardSKU());
			}
			catch (NotImplementedException)
			{
				builder.Append("MonoNoMotherSKU");
				Trace.WriteLine("GetMotherboardSKU() threw NotImplementedException");
			}

			try
			{
				builder.Append(MachineIdentifiers.GetWindowsSerialNumber());
			}
			catch (NotImplementedException)
			{
				builder.Append("MonoNoWindowsSerial");
				Trace.WriteLine("GetWindowsSerialNumber() threw NotImplementedException");
			}

			HMACSHA1 mac = new HMACSHA1();
			mac.Key = Encoding.ASCII.GetBytes(mLicenseKey);
			mac.ComputeHash(Encoding.ASCII.GetBytes(builder.ToString()));

			mDeploymentId = StringHelper.RotateReduceHexString(StringHelper.DecToHex(mac.Hash), 20);

			return mDeploymentId;
		}

		/// <summary>
		/// Stricter variant: it adds '/' separators, MAC addresses, volume serials, the BIOS
		/// version and ApplicationName, so the ID differs per site or host assembly. An exception
		/// anywhere in the CPU, MAC and volume block silently drops the rest of that block. The
		/// later motherboard, Windows serial and BIOS calls are unguarded, so their exceptions
		/// reach the caller.
		/// </summary>
		public string GenerateStrictDeploymentId()
		{
			if (null != mStrictDeploymentId)
				return mStrictDeploymentId;

			StringBuilder builder = new StringBuilder();

			// generate

			builder.Append(Environment.MachineName);

			builder.Append('/');

			try
			{
				string[] cpus = MachineIdentifiers.GetCpuIds();
				foreach (string cpu in cpus)
					builder.Append(cpu);

				builder.Append('/');

				string[] macs = MachineIdentifiers.GetMacAddresses();
				foreach (string mac in macs)
					builder.Append(mac);

				string[] serials = MachineIdentifiers.GetVolumeSerials();
				foreach (string serial in serials)
					builder.Append(serial);
			}
			catch (Exception) { }

			builder.Append(MachineIdentifiers.GetMotherboardManufacturer());
			builder.Append(MachineIdentifiers.GetMotherboardSKU());
			builder.Append(MachineIdentifiers.GetWindowsSerialNumber());
			builder.Append(MachineIdentifiers.GetBiosVersion());

			builder.Append(ApplicationName);

			HMACSHA1 mac2 = new HMACSHA1();
			mac2.Key = Encoding.ASCII.GetBytes(mLicenseKey);
			mac2.ComputeHash(Encoding.ASCII.GetBytes(builder.ToString()));

			mStrictDeploymentId = StringHelper.RotateReduceHexString(StringHelper.DecToHex(mac2.Hash), 20);

			return mStrictDeploymentId;
		}

		public string GenerateUserDeploymentId(string deploymentId, string name, string company)
		{
			// '/' is stripped and each part is cut to 20 characters so the separators stay
			// unambiguous; e.g. name "A/B" with an empty company appends the hex of the UTF-8
			// bytes of "/AB/".
			name = StringHelper.NoNull(name).Replace("/", "");
			if (name.Length > 20)
			{
				name = name.Substring(0, 20);
			}

			company = StringHelper.NoNull(company).Replace("/", "");
			if (company.Length > 20)
			{
				company = company.Substring(0, 20);
			}

			return deploymentId + StringHelper.DecToHex(StringHelper.UTF8.GetBytes("/" + name + "/" + company));
		}

		// license key generators

		public string GenerateLicenseCode(string deploymentId)
		{
			// Unlike the IDs, this digest is not reduced, so a code is the full hex of the hash.
			HMACSHA1 mac = new HMACSHA1();
			mac.Key = Encoding.ASCII.GetBytes(mLicenseKey);
			mac.ComputeHash(Encoding.ASCII.GetBytes(deploymentId));

			return StringHelper.DecToHex(mac.Hash);
		}

		public bool CheckLicenseCode(string licenseCode, string deploymentId)
		{
			// This is plain ordinal string equality, so a code that differs from the DecToHex
			// output only in letter case fails.
			return GenerateLicenseCode(deploymentId) == licenseCode;
		}

		// properties

		public string ApplicationName
		{
			get
			{
				// GetExecutingAssembly is this library's own assembly, so outside ASP.NET hosting
				// the name equals ProductName.
				return HostingEnvironment.IsHosted
					? HostingEnvironment.SiteName
					: Assembly.GetExecutingAssembly().GetName().Name
					;
			}
		}
		public string ApplicationConfigurationFile
		{
			get
			{
				return HostingEnvironment.IsHosted
					? WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath).FilePath
					: AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			}
		}

		public string ProductName
		{
			get
			{
				return GetType().Assembly.GetName().Name;
			}
		}

		public string ProductString
		{
			get
			{
				if (null != mProductString)
					return mProductString;

				mProductString = ProductName + " " + Version;

				return mProductString;
			}
		}

		public string Version
		{
			get
			{
				if (null != mVersion)
					return mVersion;

				mVersion = "v" + GetType().Assembly.GetName().Version.Major
					+ "." + GetType().Assembly.GetName().Version.Minor
					+ "." + GetType().Assembly.GetName().Version.Revision;

				return mVersion;
			}
		}
	}
}

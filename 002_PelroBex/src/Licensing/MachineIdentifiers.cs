using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;

namespace PelroBex.Licensing
{
	/// <summary>
	/// Hardware identifiers read through WMI. Where WMI is missing (Mono) the queries throw
	/// NotImplementedException, which the callers catch; GetIpAddresses uses System.Net and does
	/// not throw.
	/// </summary>
	public class MachineIdentifiers
	{
		private static string[] Query(string wmiClass, string property)
		{
			List<string> values = new List<string>();
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
			{
				foreach (ManagementBaseObject item in searcher.Get())
				{
					object value = item[property];
					if (value != null)
						values.Add(value.ToString());
				}
			}
			return values.ToArray();
		}

		private static string QueryFirst(string wmiClass, string property)
		{
			string[] values = Query(wmiClass, property);
			return values.Length > 0 ? values[0] : "";
		}

		public static string[] GetCpuIds()
		{
			return Query("Win32_Processor", "ProcessorId");
		}

		public static string[] GetMacAddresses()
		{
			return Query("Win32_NetworkAdapterConfiguration", "MACAddress");
		}

		public static string[] GetVolumeSerials()
		{
			return Query("Win32_LogicalDisk", "VolumeSerialNumber");
		}

		public static string GetMotherboardManufacturer()
		{
			return QueryFirst("Win32_BaseBoard", "Manufacturer");
		}

		public static string GetMotherboardSKU()
		{
			return QueryFirst("Win32_BaseBoard", "SKU");
		}

		public static string GetWindowsSerialNumber()
		{
			return QueryFirst("Win32_OperatingSystem", "SerialNumber");
		}

		public static string GetBiosVersion()
		{
			return QueryFirst("Win32_BIOS", "Version");
		}

		/// <summary>
		/// The IPv4 and IPv6 addresses of this host; an empty list when they can't be read.
		/// </summary>
		public static string[] GetIpAddresses()
		{
			List<string> addresses = new List<string>();
			try
			{
				foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
					if (address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6)
						addresses.Add(address.ToString());
			}
			catch (Exception) { }
			return addresses.ToArray();
		}
	}
}

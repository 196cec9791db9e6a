/*
 * Resolves a name by building one DNS query packet and sending it over UDP to each configured
 * server in turn, for up to Retries rounds, returning the first reply whose ID matches.
 * GetDnsServers supplies the default server list from the machine's network interfaces. Each reply
 * is parsed by Response before its ID is checked. When no attempt yields a matching reply, Query
 * returns an empty Response whose Error is "Timeout Error".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Heijden.DNS
{
	/// <summary>
	/// Sends a query over UDP to each DNS server in turn, Retries times, and reads the first
	/// answer whose id matches.
	/// </summary>
	public class Resolver
	{
		public const int DefaultPort = 53;

		public IPEndPoint[] DnsServers;
		/// <summary>
		/// Seconds each receive waits; it is multiplied by 1000 because the socket option takes
		/// milliseconds. With 1 second, 3 retries and 2 servers that never answer, Query gives up
		/// after about 6 seconds.
		/// </summary>
		public int TimeOut = 1;
		public int Retries = 3;

		private static readonly Random random = new Random();

		/// <summary>
		/// The system's DNS servers, on port 53.
		/// </summary>
		public Resolver() : this(GetDnsServers())
		{
		}

		public Resolver(params IPEndPoint[] dnsServers)
		{
			DnsServers = dnsServers;
		}

		public static IPEndPoint[] GetDnsServers()
		{
			List<IPEndPoint> list = new List<IPEndPoint>();
			try
			{
				// Interfaces that are up or of unknown status contribute their IPv4 DNS addresses;
				// an address already listed is skipped, so two adapters sharing a server add it
				// once.
				foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
					if (n.OperationalStatus == OperationalStatus.Up || n.OperationalStatus == OperationalStatus.Unknown)
						foreach (IPAddress ipAddr in n.GetIPProperties().DnsAddresses)
							if (ipAddr.AddressFamily == AddressFamily.InterNetwork && !list.Exists(e => e.Address.Equals(ipAddr)))
								list.Add(new IPEndPoint(ipAddr, DefaultPort));
			}
			catch (NetworkInformationException) { }
			catch (NotImplementedException) { }
			return list.ToArray();
		}

		public Response Query(string name, QType qtype, QClass qclass)
		{
			// The ID is chosen and the packet built once, so every retry and server gets the same
			// request and a reply from any of them matches.
			ushort id = (ushort)random.Next(ushort.MaxValue);
			byte[] request = BuildRequest(id, name, qtype, qclass);

			for (int intAttempts = 0; intAttempts < Retries; intAttempts++)
			{
				foreach (IPEndPoint server in DnsServers)
				{
					using (Socket socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, TimeOut * 1000);
						try
						{
							socket.SendTo(request, server);
							byte[] buffer = new byte[4096];
							int received = socket.Receive(buffer);
							byte[] data = new byte[received];
							Array.Copy(buffer, data, received);
							Response response = new Response(data);
							// A reply with another ID is dropped and the loop moves on to the next
							// server rather than waiting on this socket for a further datagram.
							if (response.ID == id)
								return response;
						}
						catch (SocketException)
						{
							// no answer from this server in time: try the next
						}
					}
				}
			}
			Response timeout = new Response();
			timeout.Error = "Timeout Error";
			return timeout;
		}

		/// <summary>
		/// The header holds the ID, flags with only recursion desired set, one question and zero
		/// answer, authority and additional counts. Then come the name as length-prefixed ASCII
		/// labels ending in a zero byte, then type and class. "a.bc." becomes 1 a 2 bc 0, because
		/// the trailing dot is trimmed before splitting.
		/// </summary>
		private static byte[] BuildRequest(ushort id, string name, QType qtype, QClass qclass)
		{
			MemoryStream data = new MemoryStream();
			WriteUInt16(data, id);
			WriteUInt16(data, 0x0100); // recursion desired
			WriteUInt16(data, 1);
			WriteUInt16(data, 0);
			WriteUInt16(data, 0);
			WriteUInt16(data, 0);
			foreach (string label in name.TrimEnd('.').Split('.'))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(label);
				data.WriteByte((byte)bytes.Length);
				data.Write(bytes, 0, bytes.Length);
			}
			data.WriteByte(0);
			WriteUInt16(data, (ushort)qtype);
			WriteUInt16(data, (ushort)qclass);
			return data.ToArray();
		}

		private static void WriteUInt16(Stream data, ushort value)
		{
			data.WriteByte((byte)(value >> 8));
			data.WriteByte((byte)value);
		}
	}
}

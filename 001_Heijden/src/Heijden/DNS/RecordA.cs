using System;
using System.Net;

using Heijden.DNS;
namespace Heijden.DNS
{
	public class RecordA : Record
	{
		public IPAddress Address;

		public RecordA(RecordReader rr)
		{
			IPAddress.TryParse(String.Format("{0}.{1}.{2}.{3}", rr.ReadByte(), rr.ReadByte(), rr.ReadByte(), rr.ReadByte()), out Address);
		}

		public override string ToString()
		{
			return Address.ToString();
		}
	}
}

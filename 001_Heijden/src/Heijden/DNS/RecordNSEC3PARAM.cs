/*
 * Stores the record data as raw bytes, using a length read through ReadUInt16(-2). ToString
 * returns only "not-used".
 */
using System;
using Heijden.DNS;
namespace Heijden.DNS
{
	public class RecordNSEC3PARAM : Record
	{
		public byte[] RDATA;

		public RecordNSEC3PARAM(RecordReader rr)
		{
			int rdlength= rr.ReadUInt16(-2);
			RDATA = rr.ReadBytes(rdlength);
		}

		public override string ToString()
		{
			return String.Format("not-used");
		}
	}
}

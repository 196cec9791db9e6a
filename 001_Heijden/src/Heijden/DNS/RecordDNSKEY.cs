/*
 * Keeps the record data as raw bytes, counted by rr.ReadUInt16(-2); ToString prints a placeholder.
 */
namespace Heijden.DNS
{
	public class RecordDNSKEY : Record
	{
		public byte[] RDATA;

		public RecordDNSKEY(RecordReader rr)
		{
			ushort rdlength = rr.ReadUInt16(-2);
			RDATA = rr.ReadBytes(rdlength);
		}

		public override string ToString()
		{
			return string.Format("not-used");
		}
	}
}

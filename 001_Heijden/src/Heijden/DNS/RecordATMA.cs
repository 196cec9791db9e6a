/*
 * Keeps an ATMA record's data as raw bytes, read to the record length, without decoding it.
 */
namespace Heijden.DNS
{
   public class RecordATMA: Record
	{
      public byte[] RDATA;

		public RecordATMA(RecordReader rr)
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

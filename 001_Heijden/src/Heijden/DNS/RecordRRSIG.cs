/*
 * Keeps an RRSIG record's data undecoded, as bytes read to the record length.
 */
namespace Heijden.DNS
{
   public class RecordRRSIG: Record
	{
      public byte[] RDATA;

		public RecordRRSIG(RecordReader rr)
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

/*
 * Keeps an NSEC record's data undecoded, as bytes read to the record length.
 */
namespace Heijden.DNS
{
   public class RecordNSEC: Record
	{
      public byte[] RDATA;

		public RecordNSEC(RecordReader rr)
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

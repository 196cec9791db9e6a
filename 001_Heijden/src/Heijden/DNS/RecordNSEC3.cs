/*
 * Keeps an NSEC3 record's data undecoded, as bytes read to the record length.
 */
namespace Heijden.DNS
{
   public class RecordNSEC3: Record
	{
      public byte[] RDATA;

		public RecordNSEC3(RecordReader rr)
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

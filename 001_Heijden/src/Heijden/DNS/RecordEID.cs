/*
 * Holds an EID record's data as undecoded bytes, reading as many bytes as the record length gives.
 */
namespace Heijden.DNS
{
   public class RecordEID: Record
	{
      public byte[] RDATA;

      public RecordEID(RecordReader rr)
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

/*
 * Holds a NIMLOC record's data as raw bytes of the record length; its text form is "not-used".
 */
namespace Heijden.DNS
{
   public class RecordNIMLOC: Record
	{
      public byte[] RDATA;

      public RecordNIMLOC(RecordReader rr)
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

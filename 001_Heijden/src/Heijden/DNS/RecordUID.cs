/*
 * Holds a UID record's data as raw bytes of the record length; its text form is "not-used".
 */
namespace Heijden.DNS
{
   public class RecordUID: Record
	{
      public byte[] RDATA;

      public RecordUID(RecordReader rr)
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

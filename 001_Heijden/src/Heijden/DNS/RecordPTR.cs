/*
 * Reads a PTR record's single domain name, which is also its text form.
 */
namespace Heijden.DNS
{
   public class RecordPTR: Record
	{
      public string PTRDNAME;

      public RecordPTR(RecordReader rr)
		{
         PTRDNAME = rr.ReadDomainName();
		}

      public override string ToString()
      {
         return PTRDNAME;
      }
	}
}

/*
 * Holds one domain name from the reader; ToString returns it unchanged.
 */
namespace Heijden.DNS
{
	public class RecordCNAME : Record
	{
		public string CNAME;

		public RecordCNAME(RecordReader rr)
		{
			CNAME = rr.ReadDomainName();
		}

		public override string ToString()
		{
			return CNAME;
		}
	}
}

/*
 * Reads a single string into OWNER; ToString returns it as is.
 */
namespace Heijden.DNS
{
	public class RecordNSAPPTR : Record
	{
		public string OWNER;

		public RecordNSAPPTR(RecordReader rr)
		{
			OWNER = rr.ReadString();
		}

		public override string ToString()
		{
			return string.Format("{0}", OWNER);
		}
	}
}

/*
 * Reads two strings in order, ISDNADDRESS then SA, and prints them separated by a space.
 */
namespace Heijden.DNS
{
	public class RecordISDN : Record
	{
		public string ISDNADDRESS;
		public string SA;

		public RecordISDN(RecordReader rr)
		{
			ISDNADDRESS = rr.ReadString();
			SA = rr.ReadString();
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", ISDNADDRESS, SA);
		}
	}
}

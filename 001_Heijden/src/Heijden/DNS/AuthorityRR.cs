/*
 * Authority-section DNS resource record with no members of its own. It is built entirely by the RR
 * base from the reader.
 */
using Heijden.DNS;
namespace Heijden.DNS
{
	public class AuthorityRR : RR
	{
		public AuthorityRR(RecordReader br) : base(br)
		{
		}

	}
}

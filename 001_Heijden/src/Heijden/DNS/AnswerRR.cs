/*
 * Answer-section DNS resource record with no members of its own. It is built entirely by the RR
 * base from the reader.
 */
using Heijden.DNS;
namespace Heijden.DNS
{
	public class AnswerRR : RR
	{
		public AnswerRR(RecordReader br) : base(br)
		{
		}

	}
}

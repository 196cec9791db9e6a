/*
 * Parses a DNS reply with one RecordReader: the header's ID and RCODE, then four counts saying how
 * many entries to read from each section in turn. Questions are read and discarded. Answer,
 * authority and additional records are each built from the shared reader, so each must leave it at
 * the next record. The parameterless constructor gives the empty response Resolver uses for a
 * timeout.
 */
using System.Collections.Generic;

namespace Heijden.DNS
{
	/// <summary>
	/// A DNS answer: the header counts, then the answer, authority and additional records.
	/// Error is set when no answer came ("Timeout Error") or the server reported one.
	/// </summary>
	public class Response
	{
		public ushort ID;
		public int RCODE;
		public string Error = "";
		public List<AnswerRR> Answers = new List<AnswerRR>();
		public List<AuthorityRR> Authorities = new List<AuthorityRR>();
		public List<AdditionalRR> Additionals = new List<AdditionalRR>();

		public Response()
		{
		}

		public Response(byte[] data)
		{
			RecordReader rr = new RecordReader(data);
			ID = rr.ReadUInt16();
			ushort flags = rr.ReadUInt16();
			// RCODE is the low four bits of the flags word; any nonzero value sets Error.
			RCODE = flags & 0x0f;
			int questions = rr.ReadUInt16();
			int answers = rr.ReadUInt16();
			int authorities = rr.ReadUInt16();
			int additionals = rr.ReadUInt16();
			if (RCODE != 0)
				Error = "DNS error code " + RCODE;

			for (int intI = 0; intI < questions; intI++)
			{
				rr.ReadDomainName();
				rr.ReadUInt16();
				rr.ReadUInt16();
			}
			for (int intI = 0; intI < answers; intI++)
				Answers.Add(new AnswerRR(rr));
			for (int intI = 0; intI < authorities; intI++)
				Authorities.Add(new AuthorityRR(rr));
			for (int intI = 0; intI < additionals; intI++)
				Additionals.Add(new AdditionalRR(rr));
		}

		public RecordTXT[] RecordsTXT
		{
			get
			{
				List<RecordTXT> list = new List<RecordTXT>();
				foreach (AnswerRR answerRR in Answers)
				{
					RecordTXT record = answerRR.RECORD as RecordTXT;
					if (record != null)
						list.Add(record);
				}
				return list.ToArray();
			}
		}
	}
}

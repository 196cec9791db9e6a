using System;

namespace Heijden.DNS
{
	/// <summary>
	/// A resource record: name, type, class, TTL, RDLENGTH and the Record for its type. A type
	/// with no Record class keeps its raw bytes in a RecordUNSPEC.
	/// </summary>
	public class RR
	{
		public string NAME;
		public QType Type;
		public QClass Class;
		public uint TTL;
		public ushort RDLENGTH;
		public Record RECORD;

		public RR(RecordReader rr)
		{
			NAME = rr.ReadDomainName();
			Type = (QType)rr.ReadUInt16();
			Class = (QClass)rr.ReadUInt16();
			TTL = rr.ReadUInt32();
			RDLENGTH = rr.ReadUInt16();
			int end = rr.Position + RDLENGTH;

			System.Type recordType = typeof(Record).Assembly.GetType("Heijden.DNS.Record" + Type);
			if (recordType == null || !typeof(Record).IsAssignableFrom(recordType))
				recordType = typeof(RecordUNSPEC);
			try
			{
				RECORD = (Record)Activator.CreateInstance(recordType, rr);
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
			RECORD.RR = this;
			rr.Position = end;
		}
	}
}

/*
 * Reads an RT record as a 16-bit preference followed by an intermediate host domain name, and
 * prints both separated by a space.
 */
namespace Heijden.DNS
{
   public class RecordRT: Record
	{
      public ushort PREFERENCE;
      public string INTERMEDIATEHOST;

      public RecordRT(RecordReader rr)
		{
         PREFERENCE = rr.ReadUInt16();
         INTERMEDIATEHOST = rr.ReadDomainName();
		}

      public override string ToString()
      {
         return string.Format("{0} {1}", PREFERENCE, INTERMEDIATEHOST);
      }
	}
}

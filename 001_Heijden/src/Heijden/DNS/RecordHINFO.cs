/*
 * Reads an HINFO record's data through the shared RecordReader as two strings in a row, CPU and
 * then OS, and shows them as "CPU=... OS=..." text. The order of the two reads follows the layout
 * drawn below.
 */
namespace Heijden.DNS
{
   /*
HINFO RDATA format

 MSB                                         LSB
  0  1  2  3  4  5  6  7  8  9  0  1  2  3  4  5
 +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
 /                      CPU                      /
 +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
 /                       OS                      /
 +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    */
   public class RecordHINFO: Record
	{
      public string CPU;
      public string OS;

      public RecordHINFO(RecordReader rr)
		{
         CPU = rr.ReadString();
         OS = rr.ReadString();
		}

      public override string ToString()
      {
         return string.Format("CPU={0} OS={1}", CPU, OS);
      }
	}
}

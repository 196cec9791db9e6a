/*
 * Reads a WKS record: four bytes form a dotted IPv4 address and one byte the protocol. The bitmap
 * is the record length minus those five bytes. The text form shows the address and protocol.
 */
using System;

namespace Heijden.DNS
{
   public class RecordWKS: Record
	{
      public string ADDRESS;
      public int PROTOCOL;
      public byte[] BITMAP;

		public RecordWKS(RecordReader rr)
		{
          ushort rdlength = rr.ReadUInt16(-2);

          ADDRESS = String.Format("{0}.{1}.{2}.{3}", rr.ReadByte(), rr.ReadByte(), rr.ReadByte(),rr.ReadByte());
          PROTOCOL = rr.ReadByte();

         rdlength -= 5;
         BITMAP = new byte[rdlength];
         BITMAP = rr.ReadBytes(rdlength);
		}

      public override string ToString()
      {
         return string.Format("{0} {1}", ADDRESS, PROTOCOL);
      }
	}
}

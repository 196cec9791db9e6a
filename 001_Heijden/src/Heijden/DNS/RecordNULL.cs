/*
 * Keeps the record data as raw bytes. ToString reports only the byte count, for example "...binary
 * data... (4) bytes".
 */
using System;
using Heijden.DNS;
namespace Heijden.DNS
{
	public class RecordNULL : Record
	{
		public byte[] ANYTHING;

        public RecordNULL(RecordReader rr)
        {
            // Steps back two bytes to re-read the 16-bit data length that precedes the data.
            rr.Position -= 2;
            ushort rdlength =  rr.ReadUInt16();
            ANYTHING = new byte[rdlength];
            ANYTHING = rr.ReadBytes(rdlength);
        }

		public override string ToString()
		{
			return String.Format("...binary data... ({0}) bytes", ANYTHING.Length);
		}
	}
}

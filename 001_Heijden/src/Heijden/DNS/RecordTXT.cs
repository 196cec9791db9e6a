namespace Heijden.DNS
{
   /*
RR with type TXT has the following format:
MNAME RDLENGTH TXT

MNAME              	a variable length domain name, terminated with a zero-length label
RDLENGTH         	2-byte unsigned integer, in network byte order ( same as length )
TXT               	a variable length string of octets containing TXT for this domain name

* A TXT record can contain a maximum of one string up to 255 bytes long. 
To specify a longer TXT record, the administrator must break the record up into 
individual lines, each up to 255 bytes.
* A zone can contain multiple TXT records. 
For instance, you would use TXT records for SPF data and domain keys.

http://en.wikipedia.org/wiki/SPF_record
    */
   public class RecordTXT: Record
	{
      public string TXT;

      public RecordTXT(RecordReader rr)
		{
         // Only one string is read, so any further strings in the same record are left unread
         // here.
         TXT = rr.ReadString();
		}

      public override string ToString()
      {
         // Wraps the text in double quotes; quotes inside the text are not escaped.
         return string.Format("\"{0}\"", TXT);
      }
	}
}

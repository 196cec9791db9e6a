/*
 * Base for record types; each subclass carries the public RR field.
 */
namespace Heijden.DNS
{
	public abstract class Record
	{
		public RR RR;
	}
}

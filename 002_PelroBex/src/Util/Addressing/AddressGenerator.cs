/*
 * Base type for classes that turn an addressable item into an address string, taking
 * subclass-specific arguments.
 */
namespace PelroBex.Util.Addressing {
	public abstract class AddressGenerator {
		public abstract string GenerateAddress(IAddressable addressable, bool absolute, params object[] args);
	}
}

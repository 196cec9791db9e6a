using PelroBex.Util.Cache;

namespace PelroBex.Util.Addressing
{
	/// <summary>
	/// Every implementer must also provide Id and Modified from Cacheable.
	/// </summary>
	public interface IAddressable : Cacheable
	{
		/// <summary>
		/// Generate a legal (accessible) address for the current object
		/// </summary>
		/// <param name="absolute">Whether address should be absolute (i.e. prefixed with root address)</param>
		/// <param name="args">Arguments to be passed to the address or else the address will be invalid; usually, first argument is the folder's "page" variable intact, when the thingy is folder based</param>
		string GenerateAddress(bool absolute, params object[] args);
	}
}

/*
 * Ways of reaching configuration: a file, HTTP or a resource.
 */
namespace PelroBex.Util.Settings
{
	public enum ConfigurationAbstractionProtocol
	{
		File = 0,
		Http = 1,
		Resource = 2
	}
}

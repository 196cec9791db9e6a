/*
 * Four ways templating can treat an exception, from verbose display to throwing.
 */
namespace PelroBex.Util.Templating
{
	public enum ExceptionHandlingBehaviour
	{
		Verbose = 0,
		Visible = 1,
		Invisible = 2,
		Throw = 3
	}
}

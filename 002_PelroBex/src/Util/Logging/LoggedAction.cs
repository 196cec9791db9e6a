/*
 * Kinds of logged activity: data changes, raw queries, authentication, submits, visits.
 */
namespace PelroBex.Util.Logging
{
	public enum LoggedAction
	{
		Insert = 0,
		Update = 1,
		Delete = 2,
		RawQuery = 3,
		UserAuthentication = 4,
		FilesystemSubmit = 5,
		VisitedUrl = 6,
	}
}

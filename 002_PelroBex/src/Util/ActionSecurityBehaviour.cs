namespace PelroBex.Util
{
	/// <summary>
	/// Describes the manner in which a request to Act() can be conducted
	/// </summary>
	public enum ActionSecurityBehaviour
	{
		/// <summary>
		/// Behaviour not mandated; will not fail based on security; may not take place over a secure connection
		/// </summary>
		Any = 0,

		/// <summary>
		/// May only be dispatched over a non-secure connection and otherwise throws a SecurityException
		/// </summary>
		NonSecureOnlyStrict = 1,

		/// <summary>
		/// May only be dispatched over a secure connection and otherwise throws a SecurityException
		/// </summary>
		SecureOnlyStrict = 2,

		/// <summary>
		/// May only be dispatched over a non-secure connection and otherwise defaults prior security behaviour
		/// </summary>
		NonSecureOnlyLoose = 3,

		/// <summary>
		/// May only be dispatched over a secure connection and otherwise defaults prior security behaviour
		/// </summary>
		SecureOnlyLoose = 4
	}
}

namespace PelroBex.DocumentRetrieval.Listener
{
	/// <summary>
	/// Defines the interface for processes that wait on a connection and respond when one is established
	/// </summary>
	public interface RequestListener
	{
		/// <summary>
		/// Launch the request listener as an ordinary execution thread; await new arriving requests
		/// </summary>
		void Start();

		/// <summary>
		/// Cease listening
		/// </summary>
		void Stop();
	}
}

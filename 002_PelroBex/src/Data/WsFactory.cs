namespace PelroBex.Data
{
	/// <summary>
	/// Marks a factory whose datasource is another instance's broker web service.
	/// </summary>
	public interface WsFactory
	{
	}
}

namespace PelroBex.Data
{
	/// <summary>
	/// A connection to a datasource, as the factories and brokers hand it on.
	/// </summary>
	public abstract class AbstractedDatasourceConnection
	{
	}
}

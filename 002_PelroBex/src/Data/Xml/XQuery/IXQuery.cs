namespace PelroBex.Data.Xml.XQuery
{
	/// <summary>
	/// The XQuery engine IApplication.XQuery hands out: its input, its output options, external
	/// variables, and running the query.
	/// </summary>
	public interface IXQuery
	{
		string InputXMLFileName { get; set; }
		string XQueryFromText { get; set; }
		string OutputMethod { get; set; }
		bool OutputIndent { get; set; }
		bool OutputOmitXMLDeclaration { get; set; }
		string OutputEncoding { get; set; }
		void AddExternalVariable(string name, string value);
		string ExecuteAndGetResultAsString();
	}
}

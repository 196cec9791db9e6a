// Stand-in for the COM XQuery engine that PelroBex loads by the class named in tornenia/xml
// xqueryClass (none is served here). It evaluates the query as an XPath expression over the input
// document: a node-set comes back as the nodes' XML, anything else as its text. External
// variables are put into the expression as string literals. Only the members XQueryProcessor calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using PelroBex.Data.Xml.XQuery;

namespace Stubs.XQuery
{
	public class XPathApplication : IApplication
	{
		private readonly XPathQuery mQuery = new XPathQuery();

		public IXQuery XQuery
		{
			get { return mQuery; }
		}
	}

	public class XPathQuery : IXQuery
	{
		private readonly Dictionary<string, string> mVariables = new Dictionary<string, string>();

		public string InputXMLFileName { get; set; }
		public string XQueryFromText { get; set; }
		public string OutputMethod { get; set; }
		public bool OutputIndent { get; set; }
		public bool OutputOmitXMLDeclaration { get; set; }
		public string OutputEncoding { get; set; }

		public void AddExternalVariable(string name, string value)
		{
			mVariables[name] = value;
		}

		public string ExecuteAndGetResultAsString()
		{
			XmlDocument input = new XmlDocument();
			input.Load(InputXMLFileName);

			string query = XQueryFromText;
			foreach (KeyValuePair<string, string> variable in mVariables)
				query = query.Replace("$" + variable.Key, "'" + variable.Value.Replace("'", "") + "'");

			object result = input.CreateNavigator().Evaluate(query);
			XPathNodeIterator nodes = result as XPathNodeIterator;
			if (nodes == null)
				return Convert.ToString(result, CultureInfo.InvariantCulture);
			StringBuilder xml = new StringBuilder();
			while (nodes.MoveNext())
				xml.Append(nodes.Current.OuterXml);
			return xml.ToString();
		}
	}
}

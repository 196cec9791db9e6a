using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace PelroBex.Util.Templating.Impl {
	/// <summary>
	/// cdp:File file="name": the contents of the file, found from the current request's page.
	/// </summary>
	public class FileDirective : ConditionalDirective
	{
		public FileDirective() {}

		public String ParseDirective(Dictionary<String, String> arguments, StringBuilder include, long includeStart) {
			if (!arguments.ContainsKey("file") || arguments["file"].Length == 0)
				throw new ArgumentException("a file argument is required");
			string file = arguments["file"];
			return File.ReadAllText(HttpContext.Current.Server.MapPath(file));
		}
	}
}

using System;
using System.IO;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.Security;
using PelroBex.Util.Templating;

namespace PelroBex.Util.Http {
	/**
	 * Processes XSSI (server-side include) statements.
	 */
	public class XssiHelper {
		protected const string START_TAG = "<!-- #include file=\"";
		protected const string END_TAG = "\" -->";
		protected const int RECURSION_MAX = 50;

		/// <summary>
		/// The include is resolved against the directory of the physical path of the current
		/// request, with a trailing directory separator. The action arguments come from context items under
		/// "_torneniaActionArgs" and are split on '-'. A missing item makes the Split call throw.
		/// </summary>
		public static void Include(HttpContext context, string filename) {
			string path = context.Request.PhysicalPath;
			path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + System.IO.Path.DirectorySeparatorChar;

			string[] args = ((string) context.Items["_torneniaActionArgs"]).Split('-');

			context.Response.Write(Fetch(filename, path, args, DateTime.Now));
		}

		/// <summary>
		/// Wraps the file name in a cdp:File directive and hands it to the parser, which does the
		/// actual include. The path, args and time are passed in but not read here.
		/// </summary>
		protected static string Fetch(string filename, string path, string[] args, DateTime now) {													
			StringBuilder result = new StringBuilder();

			// escape for parser
			result.Append("<!-- cdp:File file=\"" + filename + END_TAG);

			// parse and return
			return ConditionalDirectiveParser.Parse(result);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Text;

namespace PelroBex.Util.Templating
{
	/// <summary>
	/// A directive written in a page as &lt;!-- cdp:Name name="value" ... --&gt;. The parser
	/// loads the class prefix + Name + suffix and replaces the directive with what ParseDirective
	/// returns. A directive throws ArgumentException for arguments it can't use.
	/// </summary>
	public interface ConditionalDirective
	{
		String ParseDirective(Dictionary<String, String> arguments, StringBuilder include, long includeStart);
	}
}

/*
 * Subclass of FileDirective that adds only a public parameterless constructor and inherits
 * everything else.
 */
using PelroBex.Util.Templating;

namespace PelroBex.Util.Templating.Impl {
	public class FragDirective : FileDirective
	{
		public FragDirective() {}
	}
}

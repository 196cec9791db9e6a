/*
 * Serves a stream as an ASP.NET virtual file; Open returns the constructor's stream object itself
 * on every call.
 */
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace PelroBex.Util.Templating.Virtualisation
{
	public class TorneniaVirtualFile : VirtualFile
	{
		protected string mPath;
		protected Stream mStream;

		public TorneniaVirtualFile(string path, Stream stream) : base(path)
		{
			mPath = path;
			mStream = stream;
		}
    
		public override Stream Open()
		{
			return mStream;
		}
	}
}

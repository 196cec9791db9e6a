/*
 * Virtual folder that keeps the file and subfolder lists it is given, not copies.
 */
using System.Collections;
using System.Web.Hosting;

namespace PelroBex.Util.Templating.Virtualisation
{
	/// <summary>
	/// A virtual folder listing the files and subfolders it is given.
	/// </summary>
	public class TorneniaVirtualDirectory : VirtualDirectory
	{
		protected ArrayList mFiles;
		protected ArrayList mDirectories;

		public TorneniaVirtualDirectory(string path, ArrayList files, ArrayList directories) : base(path)
		{
			mFiles = files;
			mDirectories = directories;
		}

		public override IEnumerable Files
		{
			get { return mFiles; }
		}

		public override IEnumerable Directories
		{
			get { return mDirectories; }
		}

		public override IEnumerable Children
		{
			get
			{
				// Children builds a new list on each read, files first, so later changes to either
				// list show up in it.
				ArrayList children = new ArrayList(mFiles);
				children.AddRange(mDirectories);
				return children;
			}
		}
	}
}

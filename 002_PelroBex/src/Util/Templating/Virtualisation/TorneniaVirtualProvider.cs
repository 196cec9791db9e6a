/*
 * Every override first checks IsPathVirtual and passes paths that don't match to Previous. A
 * virtual file is read as a resource document named by the path after the folder. The folder
 * itself is served as an empty directory. Virtual paths get an empty cache dependency and a null
 * cache key.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Collections;
using System.Diagnostics;

using PelroBex.DocumentRetrieval.Document;
using PelroBex.DocumentRetrieval.Document.Impl;

namespace PelroBex.Util.Templating.Virtualisation
{
	/// <summary>
	/// Serves embedded resource documents under /tornenia/ and hands every other path to the
	/// previous provider in the chain.
	/// </summary>
	public class TorneniaVirtualProvider: VirtualPathProvider
	{
        protected const string DOCUMENT_ROOT = "/tornenia/";
		protected DocumentSource mSource = null;

		public TorneniaVirtualProvider()
		{
			mSource = new ResourceDocumentSource("Default");
		}

        public override bool FileExists(string path)
        {
            if(IsPathVirtual(path)) { 
                try { 
                    // A document that is found but empty counts as missing and returns false
                    // without trying Previous; only DocumentNotFoundException falls back.
                    return GetFileStream(path).Length > 0;
                }
                catch (DocumentNotFoundException e) { 
                    Trace.WriteLine(e.StackTrace); 
                    return Previous.FileExists(path);
                }
            }
            else return Previous.FileExists(path);
        }
        public override VirtualFile GetFile(string path)
        {
            if (IsPathVirtual(path)) { 
                // Unlike FileExists, a missing document isn't caught here, so its exception
                // reaches the caller.
                return new TorneniaVirtualFile(path, GetFileStream(path));
            }
            else return Previous.GetFile(path);
        }
        private Stream GetFileStream(string path)
        {
        	// Cuts the folder off the app-relative form, as IsPathVirtual matched it:
        	// "/tornenia/a.ascx", "~/tornenia/a.ascx" and "/app/tornenia/a.ascx" give "a.ascx".
        	string docPath = VirtualPathUtility.ToAppRelative(path).Substring(DOCUMENT_ROOT.Length + 1);
            return mSource.GetDocument(("resource://GalnoMex/PelroBex.Resources.WebControls." + docPath).ToCharArray()).Render(null);
        }

        public override bool DirectoryExists(string path)
        {
            if (IsPathVirtual(path)) { 
                // Compared exactly, case included, with the raw path, so "~/tornenia/" or
                // "/Tornenia/" goes to Previous even though IsPathVirtual matched it.
                if (path == DOCUMENT_ROOT) return true;
                else return Previous.DirectoryExists(path);
            }
            else return Previous.DirectoryExists(path);
        }
        public override VirtualDirectory GetDirectory(string path)
        {
            if (IsPathVirtual(path)) { 
                if (path == DOCUMENT_ROOT) {
                    ArrayList emptyAL = new ArrayList();
                    // Built with two empty lists.
                    return new TorneniaVirtualDirectory(path, new ArrayList(), emptyAL);
                } else return Previous.GetDirectory(path);
            }
            else return Previous.GetDirectory(path);
        }

        private bool IsPathVirtual(string path)
        {
            // Matches the app-relative form ignoring case, so "/Tornenia/x" and "~/tornenia/x"
            // both count as virtual.
            return VirtualPathUtility.ToAppRelative(path).StartsWith("~" + DOCUMENT_ROOT.ToLower(), StringComparison.InvariantCultureIgnoreCase);
        }

        public override System.Web.Caching.CacheDependency GetCacheDependency(string path, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            if (IsPathVirtual(path)) {
                // Just use empty, our cache will invalidate automatically
                return new System.Web.Caching.CacheDependency(new string[0]);
            }
            return Previous.GetCacheDependency(path, virtualPathDependencies, utcStart);
        }

        public override string GetCacheKey(string path)
        {
            if (IsPathVirtual(path)) {
                return null;
            }
            return Previous.GetCacheKey(path);
        }
	}
}

/*
 * Serves a named document source by mapping each identifier to a file under a root directory read
 * from that source's settings. GetDocument drops any query part, uses IsWithinRoot to reject paths
 * that resolve outside the root, then loads the whole file into memory. The returned Document
 * hands back that in-memory stream when rendered and reports the file's length from disk.
 */
using PelroBex.DocumentRetrieval.Document;
using PelroBex.Util.Settings;
using System;
using System.IO;

namespace PelroBex.DocumentRetrieval.Document.Impl
{
    public class FilesystemDocumentSource : DocumentSource
    {
        protected string mName;

        public FilesystemDocumentSource(string name)
        {
            mName = name;
        }

        public string Name { get { return mName; } }

        public Document GetDocument(char[] identifier)
        {
            try
            {
                string root = AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/filesystemDocumentSource", "documentRoot");
                // The identifier is appended with no separator added, so the configured root needs
                // a trailing separator.
                // The query string is not part of the file's name.
                string path = root + new string(identifier).Split('?')[0];
                // This check comes before any read, so an identifier with "../" parts that escapes
                // the root is reported as not found rather than read.
                if (!IsWithinRoot(root, path))
                {
                    throw new DocumentNotFoundException("Document not found");
                }
                // Read whole, so the file isn't left open.
                Stream docStream = new MemoryStream(File.ReadAllBytes(path));
                FileInfo temp = new FileInfo(path);
                long fileLength = temp.Length;
                // Every render call returns the same stream instance, so its read position carries
                // over between calls; the length comes from the file's metadata, not the stream.
                return new Document(new Document.RenderMethod(delegate(char[] parameters) { return docStream; }), new Document.LengthMethod(delegate() { return fileLength; }));
            }
            catch (FileNotFoundException)
            {
                // This catch must come before the IOException one because FileNotFoundException
                // derives from IOException; a missing directory is not caught here and falls
                // through to the next handler.
                throw new DocumentNotFoundException("Document not found");
            }
            catch (IOException ioE)
            {
                throw new DocumentRetrievalException("Failed to measure size of document", ioE);
            }
        }

        private static bool IsWithinRoot(string root, string path)
        {
            string fullRoot = string.IsNullOrEmpty(root) ? Directory.GetCurrentDirectory() : Path.GetFullPath(root);
            // Without a trailing separator, a root of "C:\docs" would prefix-match
            // "C:\docsOther\x.txt".
            if (!fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullRoot += Path.DirectorySeparatorChar;
            }
            // The match ignores case, so "C:\Docs\a.txt" counts as inside the root "c:\docs\".
            return Path.GetFullPath(path).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }
    }
}

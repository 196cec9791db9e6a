/*
 * Lazily loads an XQuery engine and runs queries against the XML held by an XmlConnection. The
 * engine's type name is read from the "tornenia/xml" app settings. The engine is created once by
 * reflection, and its XQuery property becomes mCmd. Load copies the connection's content into a
 * fresh temp file and makes it the engine's input. mInvalid starts true and is set again by
 * Invalidate. While it is set, the next ExecuteQuery or AddExternalVariable call runs Load first.
 */
using System;
using System.IO;
using System.Reflection;

namespace PelroBex.Data.Xml.XQuery {
    public class XQueryProcessor {
        protected IXQuery mCmd;
        protected string mTempFile;
        protected XmlConnection mConnection;
        protected bool mInvalid;

        public XQueryProcessor
            (XmlConnection con) {
            mConnection = con;
            mInvalid = true;
        }

        public string ExecuteQuery(string query) {
            // Because of this check, a query after Invalidate reads a freshly written file, not
            // the one from the earlier load.
            if (mInvalid) Load();

            // The input document is the file Load wrote; the query is set as the query text.
            mCmd.XQueryFromText = query;

            return mCmd.ExecuteAndGetResultAsString();
        }

        public void Invalidate() {
            mInvalid = true;
        }

        protected void Load() {
            // The engine is built only on the first load; later loads only reset output options
            // and the input file.
            if (mCmd == null) {
                string klass = Util.Settings.AppSettingsHelper.GetAppSettings(
                    "tornenia/xml", "xqueryClass");
                Type app = Type.GetType(klass);

                if (app == null) {
                    throw new FactoryActionFailureException("Failed to load the " +
                        "XML query processor. Failed to load type \"" + klass + "\".");
                }
                try {
                    // Passing no arguments selects the public parameterless constructor, and an
                    // exception thrown inside it arrives wrapped in a TargetInvocationException.
                    IApplication application = (IApplication) app.InvokeMember(
                        "", BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance, null,
                        null, new string[0]);
                    mCmd = (IXQuery) application.GetType().GetProperty(
                        "XQuery").GetValue(application, null);
                } catch (TargetInvocationException e) {
                    throw new FactoryActionFailureException("Failed to load the XML query " +
                        "processor", e);
                }
            }

            mCmd.OutputMethod = "xml";
            mCmd.OutputIndent = false;
            mCmd.OutputOmitXMLDeclaration = true;
            mCmd.OutputEncoding = "UTF-8";

            // The previous temp file is deleted first, so each processor keeps at most one file
            // from its own loads.
            if (mTempFile != null) File.Delete(mTempFile);
            mTempFile = Path.GetTempFileName();

            // The connection is pointed at the new file and flushed before the engine's input is
            // set to that path.
            mConnection.SetSource(mTempFile);
            mConnection.Flush();

            mCmd.InputXMLFileName = mTempFile;

            // The flag is cleared last, so if any earlier step throws, the next call tries Load
            // again.
            mInvalid = false;
        }

        public void AddExternalVariable(string name, string value) {
            if (mInvalid) Load();

            mCmd.AddExternalVariable(name, value);
        }
    }
}

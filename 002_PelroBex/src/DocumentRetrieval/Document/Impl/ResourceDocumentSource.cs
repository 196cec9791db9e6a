using System;
using System.IO;

namespace PelroBex.DocumentRetrieval.Document.Impl
{
    public class ResourceDocumentSource : DocumentSource
    {
        protected string mName;

        public ResourceDocumentSource(string name)
        {
            mName = name;
        }

        #region DocumentSource Members

        public string Name
        {
            get { return mName; }
        }

        public Document GetDocument(char[] identifier)
        {
            const string resource = "resource://";
            string document = new String(identifier);

            int assemblySpecifierStart;
            string assemblyName;
            assemblySpecifierStart = resource.Length;
            assemblyName = document.Substring(assemblySpecifierStart, document.IndexOf('/', assemblySpecifierStart) - assemblySpecifierStart);
            System.Reflection.Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            System.Reflection.Assembly targetAssembly = null;
            foreach (System.Reflection.Assembly assembly in allAssemblies)
            {
                // Only the simple name before the first comma of FullName is compared, ignoring
                // case; the first match wins.
                if (assembly.FullName.Split(',')[0].ToLower() == assemblyName.ToLower())
                {
                    targetAssembly = assembly;
                    break;
                }
            }
            if (targetAssembly == null)
                throw new DocumentNotFoundException("Couldn't find assembly \"" + assemblyName + "\" in the current domain");
            Stream retVal;
            // Everything after the assembly name and its slash is the manifest resource name, here
            // "MyAsm.a.txt".
            retVal = targetAssembly.GetManifestResourceStream(document.Substring(assemblySpecifierStart + assemblyName.Length + 1));
            
            if (retVal == null)
                throw new DocumentNotFoundException("Couldn't find resource \"" + document.Substring(assemblySpecifierStart + assemblyName.Length + 1) + "\" in assembly " + targetAssembly.FullName);

            // Both delegates capture the one opened stream, so each render returns that same
            // instance and ignores its parameters.
            Document.RenderMethod method = delegate(char[] parameters)
                                              {
                                                  return retVal;
                                              };
            Document.LengthMethod length = delegate()
                                              {
                                                  return retVal.Length;
                                              };

            return new Document(method, length);
        }

        #endregion
    }
}

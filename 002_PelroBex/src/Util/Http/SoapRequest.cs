using System.Xml;
using System.Collections.Generic;

namespace PelroBex.Util.Http {
        public class SoapRequest {
                protected string mMethod;
                protected Dictionary<string,object> mArguments = new Dictionary<string,object>();

                public SoapRequest (char[] request) {
                        // The message is assumed to be envelope, then call, then arguments, each
                        // as the first child. Any prefix or whitespace node in those positions
                        // shifts this.
                        XmlNode doc = XmlHelper.ToXmlNode(new string(request));
                        XmlNode env = doc.ChildNodes[0];
                        XmlNode call = env.ChildNodes[0];

                        mMethod = call.Name;

                        // Add throws on a repeated argument name. Values are kept as raw inner
                        // XML, not decoded text.
                        // The call's default namespace is left out of the values, so they read as
                        // the plain XML that was sent.
                        foreach (XmlNode arg in call.ChildNodes)
                                mArguments.Add(arg.LocalName, call.NamespaceURI.Length == 0 ? arg.InnerXml : arg.InnerXml.Replace(" xmlns=\"" + call.NamespaceURI + "\"", ""));
                }

                public string Method { get { return mMethod; } }
                public Dictionary<string,object> Arguments { get { return mArguments; } }
        }
}

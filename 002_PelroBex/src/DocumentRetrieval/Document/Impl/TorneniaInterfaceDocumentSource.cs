/*
 * Serves remote maintenance calls as a document. Rendering the returned Document parses the
 * request parameters as a SOAP call and runs the named cache, monitoring or configuration
 * operation on a TorneniaInstance. The reply comes back in a stream as a SOAP envelope. The body
 * element is named after the identifier without its first character, and any result is serialized
 * as XML inside it.
 */
using System;
using System.IO;
using System.Text;
using System.Resources;
using PelroBex.Util;
using PelroBex.Util.Http;
using PelroBex.Util.Remote;
using PelroBex.Data;
using PelroBex.Data.Search;

namespace PelroBex.DocumentRetrieval.Document.Impl {
    public class TorneniaInterfaceDocumentSource : DocumentSource {
        protected String mName;
        protected TorneniaInstance mTorneniaInstance;

        public TorneniaInterfaceDocumentSource(String name) {
            this.mName = name;
            mTorneniaInstance = new TorneniaInstanceImpl();
        }

        public String Name {
            get {return mName;}
        }

        public Document GetDocument(char[] identifier) {
            // Declared before the delegates and assigned after them. Both delegates share this
            // builder, so the length reflects the last render and is zero before any render.
            StringBuilder response = null;
            Document.RenderMethod writer = delegate(char[] parameters) {
                // Clearing first means each render produces only its own reply.
                response.Remove(0, response.Length);
                Stream stream = new MemoryStream();
                response.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n\t<soap:Body>\n");
                response.Append("\t\t<")
						.Append(new String(identifier).Substring(1))
						.Append(">\n");
                SoapRequest request = new SoapRequest(parameters);
                switch (request.Method) {
                    case "tornenia-cache-unload":
                        // Appending "" turns each argument into a string, with null becoming
                        // empty, before it is parsed.
                        mTorneniaInstance.Unload(request.Arguments["broker"]+"", StringHelper.ToLong(request.Arguments["ids"]+""), Boolean.Parse(request.Arguments["unloadReferringRelationships"]+""));
                        break;
                    case "tornenia-cache-unload-all":
                        mTorneniaInstance.UnloadAll((String[])XmlHelper.XmlDeserialize(typeof(String[]), request.Arguments["brokers"]+""));
                        break;
                    case "tornenia-cache-unload-relationship":
                        // The criteria arrive under their own type, one of those SearchCriteria
                        // names in XmlInclude.
                        Type criteriaType = typeof(SearchCriteria);
                        // If no included type matches the root element's local name, the base
                        // SearchCriteria type is used; if several match, the last one wins.
                        foreach (System.Xml.Serialization.XmlIncludeAttribute include in typeof(SearchCriteria).GetCustomAttributes(typeof(System.Xml.Serialization.XmlIncludeAttribute), false))
                            if (XmlHelper.ToXmlNode(request.Arguments["criteria"]+"").LocalName == include.Type.Name) criteriaType = include.Type;
                        mTorneniaInstance.UnloadRelationship(request.Arguments["broker"]+"", (SearchCriteria)XmlHelper.XmlDeserialize(criteriaType, request.Arguments["criteria"]+""));
                        break;
                    case "tornenia-cache-unload-all-relationships":
                        mTorneniaInstance.UnloadAllRelationships((String[])XmlHelper.XmlDeserialize(typeof(String[]), request.Arguments["brokers"]+""));
                        break;
                    case "tornenia-performance-getRawMonitorData":
                        // Only the query methods add content, while the unload methods leave the
                        // body element empty.
                        response.Append(XmlHelper.XmlSerialize(mTorneniaInstance.GetRawMonitorData(Int32.Parse(request.Arguments["seconds"]+""))));
                        break;
					case "tornenia-diagnostics-getHealthSnapshot":
						response.Append(XmlHelper.XmlSerialize(mTorneniaInstance.GetHealthSnapshot()));
						break;
					case "tornenia-configuration-getParameterSnapshot":
						response.Append(XmlHelper.XmlSerialize(mTorneniaInstance.GetParameterSnapshot()));
						break;
					case "tornenia-performance-getQueryStatistics":
						response.Append(XmlHelper.XmlSerialize(mTorneniaInstance.GetQueryStatistics()));
						break;
					default:
						// An unknown method name makes the render fail instead of returning an
						// empty envelope.
						throw new NotImplementedException("Unrecognised method \""+request.Method+"\" invoked remotely");
				}
				response.Append("\t\t</")
						.Append(new String(identifier).Substring(1))
						.Append(">\n");
                response.Append("\t</soap:Body>\n</soap:Envelope>");
                StreamHelper.WriteStringToStream(stream, response.ToString());
                // Rewinding lets the caller read the reply from its start.
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            };
            Document.LengthMethod length = delegate() {
                // Counts characters in the builder rather than bytes in the stream.
                return response.Length;
            };

            response = new StringBuilder();
            return new Document(writer, length);
		}
    }
}

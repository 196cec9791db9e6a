using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using PelroBex.Data.Xml.XQuery;

namespace PelroBex.Data.Xml
{
	/// <summary>
	/// Runs commands against an in-memory XML document taken from the connection. CommandText
	/// chooses insert, update, delete, query or gets, and most other IDbCommand members throw when
	/// called.
	/// </summary>
	public class XmlCommand : System.Data.IDbCommand
	{
        protected XQueryProcessor mCmd;
        protected XmlConnection mConnection;
        protected string mCommandText;
        protected XmlParameterCollection mParams;

        public XmlCommand(XmlConnection con,
                XQueryProcessor cmd)
        {
            mConnection = con;
            mCmd = cmd;
            mParams = new XmlParameterCollection();
        }

        public void AddExternalVariable(String name, String value) {
            mCmd.AddExternalVariable(name, value);
        }

        /// <summary>
        /// Creates an element node.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <returns></returns>
        public XmlNode CreateElement(String name)
        {
            return mConnection.GetSource().CreateElement(name);
        }

        public XmlNode CreateNode(XmlNode parent, String path)
        {
            // Heural: Find if there's an '=', if not we have nothing to do here. The first one
            // ends the name, so a value may hold '=' too.
            int equalsPos = path.IndexOf('=');
            int slashPos = equalsPos != -1 ? path.IndexOf('/', 0, equalsPos) : -1;
            int atPos = equalsPos != -1 ? path.IndexOf('@', 0, equalsPos) : -1;

            // A '/' that is directly followed by '@' marks an attribute leaf, so the code goes
            // into the attribute branch instead of this one.
            if (slashPos != -1 && atPos != slashPos+1)
            {
                // This node is not a leaf
                // Create/index the node: parent/name[expr]=...
                int exprPos = path.IndexOf('/', slashPos + 1, equalsPos - (slashPos+1));
                // No further '/' before the '=' means this is the last element step before the
                // value. For "/a=x", name becomes "a" and the recursion continues with "=x".
                if (exprPos == -1)
                    exprPos = equalsPos;

                // If exprPos == equalsPos, name == parent/name
                // else name == parent/name[...]
                String name = path.Substring(slashPos + 1, exprPos - (slashPos + 1)).Trim();

                XmlNode node = parent.SelectSingleNode(name);

                // If node does not exist, insert it.
                if (node == null)
                {
                    node = mConnection.GetSource().CreateElement(name);
                    parent.AppendChild(node);
                }

                // The recursion continues from the next '/' or '='. Each call consumes one step,
                // so the chain ends at the value branch.
                return CreateNode(node, path.Substring(exprPos));
            }
            else if (atPos != -1)
            {
                // This node is a leaf
                String name = path.Substring(atPos + 1, equalsPos - (atPos + 1)).Trim();

                XmlAttribute attr = parent.Attributes[name];

                // If attr does not exist, insert it.
                if (attr == null)
                {
                    attr = mConnection.GetSource().CreateAttribute(name);
                    parent.Attributes.Append(attr);
                }

                // The rest of the path, "c=value", holds no '/' or '@' before its '='. The next
                // call therefore only sets the attribute's value.
                return CreateNode(attr, path.Substring(atPos+1));
            }
            else
            {
                // This is the leaf node, the value is the value.
                String value = path.Substring(equalsPos + 1).Trim();

                // If value is NULL, don't set the value.
                if (!value.Equals("NULL"))
                    parent.InnerText = value.Trim();

                return parent;
            }
        }

        /// <summary>
        /// Parameters are bound before dispatch so that query.Command and the paths already carry
        /// their values. Gets returns clones inside a fragment, so the navigator it hands back is
        /// detached from the source document.
        /// </summary>
        protected XPathNavigator ExecuteQuery() {
            XmlQuery query = new XmlQuery(mCommandText);
            mParams.Bind(query);

            switch (query.Command)
            {
                case XmlQuery.XmlQueryCommand.Insert:
                    return Insert(query);
                case XmlQuery.XmlQueryCommand.Update:
                    return Update(query);
                case XmlQuery.XmlQueryCommand.Query:
                    return Select(query);
                case XmlQuery.XmlQueryCommand.Delete:
                    return Delete(query);
                case XmlQuery.XmlQueryCommand.Gets:
                    XmlDocumentFragment frag = mConnection.GetSource().CreateDocumentFragment();
                    foreach (XmlNode node in Gets(query))
                        frag.AppendChild(node.Clone());
                    return frag.CreateNavigator();
                default:
                    throw new FactoryActionFailureException("Failed to execute query \"" +
                        query + ". Not supported.");
            }
        }

        protected XPathNavigator Insert(XmlQuery query)
        {
            try
            {
                // The "=NULL" suffix makes CreateNode find or create the parent path while leaving
                // its text untouched.
                // The parent path is absolute, so it is followed from the document itself.
                XmlNode parent = CreateNode(mConnection.GetSource(),
                    query.ParentName + "=NULL");

                // Create the object element in the top-level element.
                XmlNode thisElement = mConnection.GetSource().CreateElement(query.ElementName);
                foreach (String data in mParams.GetParameters())
                    CreateNode(thisElement, data);

                parent.AppendChild(thisElement);
                // Invalidate follows every change to the document, so mCmd does not serve results
                // computed before the insert.
                mCmd.Invalidate();
                return thisElement.CreateNavigator();
            }
            catch (XPathException e)
            {
                throw new FactoryActionFailureException("Failed to insert element \"" +
                    query.ElementName + "\"\n" + e.Message, e);
            }
            catch (XmlException e)
            {
                throw new FactoryActionFailureException("Failed to insert element \"" +
                    query.ElementName + "\"\n" + e.Message, e);
            }
        }

        protected XPathNavigator Update(XmlQuery query)
        {
            // Find the element
            try
            {
                String id = mParams.GetParameter("@id");
                // The id is wrapped by XPathLiteral so that quotes inside it cannot break the
                // predicate.
                XmlNode element = mConnection.GetSource().SelectSingleNode(
                        query.XPath + "[@id=" + XPathLiteral(id) + "]");

                if (element == null)
                    throw new FactoryActionFailureException("Failed to retrieve object with ID " + id + ".");

                // The parameters are applied through CreateNode, so fields the element lacks are
                // added and existing ones are overwritten.
                foreach (String data in mParams.GetParameters())
                    CreateNode(element, data);

                mCmd.Invalidate();
                return element.CreateNavigator();
            }
            catch (XPathException e)
            {
                throw new FactoryActionFailureException("Failed to update element \"" +
                        query.ElementName + "\"\n" + e.Message, e);
            }
            catch (XmlException e)
            {
                throw new FactoryActionFailureException("Failed to update element \"" +
                        query.ElementName + "\"\n" + e.Message, e);
            }
        }

        /// <summary>
        /// Builds an XPath string literal. XPath has no escape character, so a value holding both
        /// quote kinds is split into a concat. For example, a'b"c becomes concat('a',"'",'b"c'). A
        /// null value becomes ''.
        /// </summary>
        private static String XPathLiteral(String value)
        {
            if (value == null)
                value = "";
            if (value.IndexOf('\'') == -1)
                return "'" + value + "'";
            if (value.IndexOf('"') == -1)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        protected XPathNavigator Select(XmlQuery query)
        {
            try
            {
                XmlDocumentFragment frag = mConnection.GetSource().CreateDocumentFragment();
                // mCmd returns the result as XML text, and the fragment parses it so a navigator
                // can be created over it.
                frag.InnerXml = mCmd.ExecuteQuery(query.ToString());
                return frag.CreateNavigator();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                throw new FactoryActionFailureException("Failed to execute the following query:\n\n\"" +
                    query.ToString().Replace("\t", "") + "\"\n\n Error: " + e.Message, e);
            }
        }

        protected XPathNavigator Delete(XmlQuery query)
        {
            try
            {
                XmlNode node = mConnection.GetSource().SelectSingleNode(query.XPath);
                if (node != null)
                {
                    // The element is taken out of its parent. If no node matches, the method
                    // returns null.
                    node.ParentNode.RemoveChild(node);
                    mCmd.Invalidate();
                    return node.CreateNavigator();
                }
            }
            catch (XPathException e)
            {
                throw new FactoryActionFailureException("Failed to delete element \"" +
                    query.ElementName + "\"\n" + e.Message, e);
            }
            catch (XmlException e)
            {
                throw new FactoryActionFailureException("Failed to delete element \"" +
                    query.ElementName + "\"\n" + e.Message, e);
            }
            return null;
        }

        protected XmlNodeList Gets(XmlQuery xquery)
        {
            // Use substring to remove the 'for $obj in' portion of the string.
            // We're enumerating, not for-looping.
            String query = xquery.ToString();
            int lastIn = query.IndexOf("in");
            if (lastIn > -1)
            {
                lastIn += 3; // length of "in "
                // The path runs to its last predicate, or to the end when none follows.
                int end = query.LastIndexOf("]") + 1;
                query = query.Substring(lastIn, (end > lastIn ? end : query.Length) - lastIn).Trim();
            }
            XmlNodeList nodes = mConnection.GetSource().SelectNodes(query);
            return nodes;
        }

        /// <summary>
        /// Commands run at once, so there is nothing to cancel.
        /// </summary>
        public void Cancel() {
		}
		
		public string CommandText {
			get {
                return mCommandText;
			}
			set {
                mCommandText = value;
			}
		}
		
		/// <summary>
		/// Kept for callers that set it; the in-memory document doesn't time out.
		/// </summary>
		public int CommandTimeout {
			get {
				return mCommandTimeout;
			}
			set {
				mCommandTimeout = value;
			}
		}
		protected int mCommandTimeout;
		
		public CommandType CommandType {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}
		
		public IDbConnection Connection {
			get {
                return mConnection;
			}
			set {
                mConnection = (XmlConnection)value;
			}
		}
		
		public IDbDataParameter CreateParameter() {
			throw new Exception("The method or operation is not implemented.");
		}
		
		/// <summary>
		/// The number of elements the command touched: 1 for the one inserted, updated or
		/// deleted, 0 when a delete found none.
		/// </summary>
		public int ExecuteNonQuery() {
            return ExecuteQuery() == null ? 0 : 1;
		}
		
		public IDataReader ExecuteReader(System.Data.CommandBehavior behavior) {
			throw new Exception("The method or operation is not implemented.");
		}
		
		public IDataReader ExecuteReader() {
            return new XmlReader(ExecuteQuery());
		}
		
		/// <summary>
		/// For a "[" gets, how many elements it found; for any other command, the text of its
		/// result.
		/// </summary>
		public object ExecuteScalar() {
            XPathNavigator result = ExecuteQuery();
            if (new XmlQuery(mCommandText).Command == XmlQuery.XmlQueryCommand.Gets)
                return (long)result.Select("*").Count;
            return result == null ? null : result.Value;
		}
		
		public IDataParameterCollection Parameters {
			get {
                return mParams;
			}
		}
				
		public void Prepare() {
			throw new Exception("The method or operation is not implemented.");
		}
		
		public IDbTransaction Transaction {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}
		
		public System.Data.UpdateRowSource UpdatedRowSource {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}

        public void Dispose()
        {
        }
    }
}

/*
 * Holds one named parameter for the XML data layer behind the IDbDataParameter interface, keeping
 * its value as a string. XmlParameterCollection.Bind creates one of these for each bound name, and
 * the collection's integer indexer hands them out. Only ParameterName and Value are backed by
 * fields.
 */
using System;
using System.Data;

namespace PelroBex.Data.Xml {
        public class XmlParameter : IDbDataParameter {
                protected string mName;
                /// <summary>
                /// Whatever reaches Value is stored in its ToString form, so Value's getter returns
                /// a string even when a number was set.
                /// </summary>
                protected string mValue;

                /// <summary>
                /// Neither argument is checked, so a null name or value is stored as given.
                /// </summary>
                public XmlParameter (string name, string value) {
                        mName = name;
                        mValue = value;
                }

                public byte Precision {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public byte Scale {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public int Size {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public DbType DbType {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public ParameterDirection Direction {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public bool IsNullable {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public string ParameterName {
                        get { return mName; }
                        set { mName = value; }
                }

                public string SourceColumn {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public DataRowVersion SourceVersion {
                        get { throw new Exception("The method or operation is not implemented."); }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                /// <summary>
                /// Setting 5 stores "5", and reading Value afterwards returns the string "5", not
                /// the int. Setting null calls ToString on null, which throws
                /// NullReferenceException before anything is stored.
                /// </summary>
                public object Value {
                        get { return mValue; }
                        set { mValue = value.ToString(); }
                }
        }
}

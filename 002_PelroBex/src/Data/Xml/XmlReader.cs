/*
 * Reads records from an XPath navigator through the IDataReader interface. The navigator's first
 * child and its following element siblings are the rows. The fields of the current record are its
 * child elements and attributes, found either by a name registered through GetOrdinal or by
 * position. Read and NextResult reset the registered names, so ordinals handed out for one record
 * do not carry over to the next. The typed getters go through GetNode and convert the node's value
 * with the navigator's own conversions or a cast.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.XPath;

namespace PelroBex.Data.Xml {
        internal class XmlReader : IDataReader {
                private XPathNavigator mNavigator;
                /// <summary>
                /// Stores field names in the order GetOrdinal first saw them. It is null until the
                /// first Read or NextResult, so name lookups need one of those calls first.
                /// </summary>
                protected List<string> mNames;
                /// <summary>
                /// True until the first Read, which steps into the navigator's children instead of
                /// moving to a sibling.
                /// </summary>
                protected bool mFirst = true;

                public XmlReader (XPathNavigator navigator) {
                        mNavigator = navigator;
                }

                public void Close () {
                        mNavigator = null;
                }

                public int Depth {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public DataTable GetSchemaTable () {
                        throw new Exception("The method or operation is not implemented.");
                }

                public bool IsClosed { get { return mNavigator == null; } }

                public bool NextResult () {
                        if (mNavigator != null) {
                                // NextResult moves to the next element sibling, just as a later
                                // Read does.
                                mNames = new List<string>();
                                return mNavigator.MoveToNext(XPathNodeType.Element);
                        } else
                                return false;
                }

                public bool Read () {
                        if (mNavigator != null) {
                                mNames = new List<string>();
                                // The first call moves from the starting node into its first
                                // child, and each later call moves to the next element sibling. A
                                // false result means no record remains. After Close, every call
                                // returns false.
                                if (!mFirst)
                                        return mNavigator.MoveToNext(XPathNodeType.Element);
                                else {
                                        mFirst = false;
                                        return mNavigator.MoveToFirstChild();
                                }
                        } else
                                return false;
                }

                public int RecordsAffected {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public void Dispose () { }

                /// <summary>
                /// The current record's child elements and attributes.
                /// </summary>
                public int FieldCount {
                        get { return mNavigator.Select("child::* | attribute::*").Count; }
                }

                public bool GetBoolean (int i) { return GetNode(i).ValueAsBoolean; }
                public byte GetByte (int i) { return (byte) GetNode(i).ValueAs(typeof(byte)); }

                public long GetBytes (int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public char GetChar (int i) { return (char) GetNode(i).ValueAs(typeof(char)); }

                public long GetChars (int i, long fieldoffset, char[] buffer, int bufferoffset, int length) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public IDataReader GetData (int i) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public string GetDataTypeName (int i) { return GetNode(i).ValueType.Name; }
                /// <summary>
                /// DateTime.Parse uses the current culture's formats.
                /// </summary>
                public DateTime GetDateTime (int i) { return DateTime.Parse(GetNode(i).Value); }
                /// <summary>
                /// Decimal values pass through double, so they carry only double's precision.
                /// </summary>
                public decimal GetDecimal (int i) { return (decimal) GetNode(i).ValueAsDouble; }
                public double GetDouble (int i) { return GetNode(i).ValueAsDouble; }
                public Type GetFieldType (int i) { return GetNode(i).ValueType; }
                public float GetFloat (int i) { return (float) GetNode(i).ValueAsDouble; }
                public Guid GetGuid (int i) { return (Guid) GetNode(i).ValueAs(typeof(Guid)); }
                public short GetInt16 (int i) { return (short) GetNode(i).ValueAsInt; }
                public int GetInt32 (int i) { return GetNode(i).ValueAsInt; }
                public long GetInt64 (int i) { return GetNode(i).ValueAsLong; }
                public string GetName (int i) { return GetNode(i).Name; }

                /// <summary>
                /// A name not yet seen is appended and gets the next ordinal. On a fresh record the
                /// first lookup of "price" gives 0, and the next new name gives 1.
                /// </summary>
                public int GetOrdinal (string name) {
                        int ordinal = mNames.IndexOf(name);
                        if (ordinal == -1) {
                                mNames.Add(name);
                                ordinal = mNames.Count - 1;
                        }
                        return ordinal;
                }

                public string GetString (int i) { return GetNode(i).Value; }
                public object GetValue (int i) { return GetNode(i).Value; }

                public int GetValues (object[] values) {
                        throw new Exception("The method or operation is not implemented.");
                }

                /// <summary>
                /// A field the record lacks and a field with empty text both count as null.
                /// </summary>
                public bool IsDBNull (int i) { XPathNavigator node = GetNode(i); return node == null || node.Value.Length == 0; }

                /// Finds the node for a field, by its registered name or else by its position.
                protected XPathNavigator GetNode (int i) {
                        XPathNodeIterator iterator;
                        // Ordinals below the count of registered names are treated as names. Once
                        // names are registered, positional reads of those low ordinals return the
                        // named fields instead.
                        if (mNames.Count > i) {
                                // A plain name is a child element or an attribute of the record.
                                string name = mNames[i];
                                // For "price" the expression becomes "price | @price". A name
                                // containing any of the listed characters, such as "@id" or "a/b",
                                // is used as its own XPath expression.
                                iterator = mNavigator.Select(name.IndexOfAny(new[] { '@', '/', '(', '[', ':', '*', '|' }) == -1 ? name + " | @" + name : name);
                                // A field the record doesn't have reads as null.
                                return iterator.MoveNext() ? iterator.Current : null;
                        } else {
                                // Without a registered name, i counts from 0 through the record's
                                // child elements and attributes in the order the iterator returns
                                // them.
                                iterator = mNavigator.Select("child::* | attribute::*");
                                iterator.MoveNext();
                                int position = 0;
                                while (position++ < i)
                                        iterator.MoveNext();
                                return iterator.Current;
                        }
                }

                /// <summary>
                /// Looking up by name registers the name on first use, then reads the field through
                /// that ordinal.
                /// </summary>
                public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
                public object this[int i] { get { return GetValue(i); } }
        }
}

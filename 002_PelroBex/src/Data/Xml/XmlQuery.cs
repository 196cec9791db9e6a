/*
 * Parses a query string into a command kind. For INSERT, UPDATE and DELETE it also extracts the
 * XPath after the last "IN", together with that path's parent and last step. The text substituted
 * by XmlParameterCollection.Bind is kept alongside the raw text in Prepared, and ToString returns
 * whichever of the two is current.
 */
using System;

namespace PelroBex.Data.Xml {
        public class XmlQuery {
                protected string mRaw;
                protected string mXPath;
                protected string mElementName;
                protected string mParentName;
                protected XmlQueryCommand mCmd;
                protected string mPrepared;

                public XmlQuery (string rawQuery) {
                        mRaw = rawQuery;

                        int start, end;
                        // Keywords are tested by plain substring in the order INSERT, UPDATE,
                        // DELETE, then '[', so the first match wins whatever else the text
                        // contains. Only INSERT, UPDATE and DELETE produce a path; Gets and Query
                        // leave XPath, ParentName and ElementName null.
                        if (rawQuery.IndexOf("INSERT") != -1) {
                                mCmd = XmlQueryCommand.Insert;
                                start = rawQuery.IndexOf("INSERT") + 7;
                                end = rawQuery.LastIndexOf("IN");
                        } else if (rawQuery.IndexOf("UPDATE") != -1) {
                                mCmd = XmlQueryCommand.Update;
                                start = rawQuery.IndexOf("UPDATE") + 7;
                                end = rawQuery.LastIndexOf("IN");
                        } else if (rawQuery.IndexOf("DELETE") != -1) {
                                mCmd = XmlQueryCommand.Delete;
                                start = rawQuery.IndexOf("DELETE") + 7;
                                end = rawQuery.LastIndexOf("IN");
                        } else if (rawQuery.IndexOf("[") != -1) {
                                start = -1;
                                end = -1;
                                mCmd = XmlQueryCommand.Gets;
                        } else {
                                mCmd = XmlQueryCommand.Query;
                                start = -1;
                                end = -1;
                        }

                        if (start != -1) {
                                // The path starts three characters after the last "IN", past the
                                // keyword and one space. For "DELETE x IN /root/items/item", XPath
                                // is "/root/items/item", ParentName is "/root/items" and
                                // ElementName is "item". If the path has no '/', LastIndexOf
                                // returns -1 and Substring(0, -1) throws.
                                mXPath = rawQuery.Substring(end + 3).Trim();
                                mParentName = mXPath.Substring(0, mXPath.LastIndexOf('/')).Trim();
                                mElementName = mXPath.Substring(mXPath.LastIndexOf('/') + 1).Trim();
                        }
                }

                public string XPath { get { return mXPath; } }
                public string ElementName { get { return mElementName; } }
                public string ParentName { get { return mParentName; } }
                public XmlQueryCommand Command { get { return mCmd; } }
                public string Prepared {
                        get { return mPrepared; }
                        set { mPrepared = value; }
                }
                public string Raw { get { return mRaw; } }

                public override string ToString () {
                        if (mPrepared != null)
                                return mPrepared;
                        else
                                return mRaw;
                }

                /// <summary>
                /// The explicit numbers fix each kind's integer value regardless of declaration
                /// order.
                /// </summary>
                public enum XmlQueryCommand {
                        Update = 0,
                        Insert = 1,
                        Query = 2,
                        Gets = 3,
                        Delete = 4
                }
        }
}

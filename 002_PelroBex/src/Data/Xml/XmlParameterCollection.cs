/*
 * Collects named values for an XML query and binds them into its text. Callers add values with
 * AddParameterWithValue or the string indexer, then call Bind. Bind checks every name against the
 * query, substitutes the values into a copy of the text and stores that copy as the query's
 * Prepared string. Bound values can then be read through GetParameter, GetParameters and the
 * integer indexer. Bind rebuilds all bound state on each call, so values added or removed later
 * show up only after another Bind.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace PelroBex.Data.Xml {
        public class XmlParameterCollection : IDataParameterCollection {
                /// <summary>
                /// Holds the values as added, before binding, keyed by placeholder name.
                /// </summary>
                protected Dictionary<string,object> mParams;
                /// <summary>
                /// Null until the first Bind. It then holds the names that Bind found in the query
                /// text, with their values.
                /// </summary>
                protected Dictionary<string,object> mPreparedParams;
                /// <summary>
                /// Holds the XmlParameter wrappers for the bound values in the order Bind added
                /// them; the integer indexer reads from here.
                /// </summary>
                protected List<XmlParameter> mValues;

                public XmlParameterCollection () {
                        mParams = new Dictionary<string,object>();
                }

                /// Binds the parameters to the query and stores the prepared query on it.
                public void Bind (XmlQuery query) {
                        // ToString returns Prepared when it is set, so binding an already bound
                        // query works on the substituted text rather than the raw one.
                        string raw = query.ToString();
                        mPreparedParams = new Dictionary<string,object>();
                        mValues = new List<XmlParameter>();

                        foreach (string name in mParams.Keys) {
                                // Every added name must appear in the query text as a plain
                                // substring. One missing name throws, and the query keeps its
                                // previous Prepared value.
                                if (raw.IndexOf(name) > -1) {
                                        if (!mPreparedParams.ContainsKey(name)) {
                                                mPreparedParams.Add(name, mParams[name]);
                                                mValues.Add(new XmlParameter(name, mParams[name].ToString()));
                                        } else
                                                throw new FactoryActionFailureException("Failed to bind parameter \"" + name + "\". Parameter already bound.");
                                } else
                                        throw new FactoryActionFailureException("Failed to bind parameter \"" + name + "\". Parameter not defined.");
                        }

                        StringBuilder prepared = new StringBuilder(raw);
                        // Longer names go first, so "?1" doesn't take the start of "?10".
                        List<string> names = new List<string>(mPreparedParams.Keys);
                        names.Sort((a, b) => b.Length.CompareTo(a.Length));
                        foreach (string name in names) {
                                // The name is found as a whole word, not inside a longer one.
                                int position = Regex.Match(raw, "(?<![\\w@])" + Regex.Escape(name) + "(?!\\w)").Index;
                                // A name starting with "?" is itself the placeholder, so every
                                // occurrence of it is replaced with the value. Any other name,
                                // such as "@id", only marks where its placeholder sits, and the
                                // first "?" at or after that name is replaced. For "... @id = ?"
                                // with @id bound to 5, the "?" becomes "5". If the regex finds no
                                // match, its Index is 0 and the search starts at the beginning. If
                                // no "?" follows, IndexOf gives -1 and Replace throws
                                // ArgumentOutOfRangeException.
                                if (name.StartsWith("?"))
                                        prepared.Replace(name, mPreparedParams[name].ToString());
                                else
                                        prepared.Replace("?", mPreparedParams[name].ToString(), prepared.ToString().IndexOf("?", position), 1);
                        }

                        // Only Prepared changes; Raw keeps the original text.
                        query.Prepared = prepared.ToString();
                }

                /// <summary>
                /// This rejects a name that was already added, whereas the string indexer's setter
                /// overwrites.
                /// </summary>
                public void AddParameterWithValue (string name, string value) {
                        if (!mParams.ContainsKey(name))
                                mParams[name] = value;
                        else
                                throw new FactoryActionFailureException("Failed to bind parameter \"" + name + "\". Parameter already bound.");
                }

                /// <summary>
                /// Reads from the bound set, so a Bind must have run first; before it, the bound
                /// set is null. A name that was added but not yet bound, or that is bound to null,
                /// throws.
                /// </summary>
                public string GetParameter (string name) {
                        if (mPreparedParams.ContainsKey(name) && mPreparedParams[name] != null)
                                return mPreparedParams[name].ToString();
                        else
                                throw new FactoryActionFailureException("Failed to retrieve parameter \"" + name + "\". Parameter not bound.");
                }

                public string[] GetParameters () {
                        string[] parameters = new string[mPreparedParams.Keys.Count];
                        int index = 0;

                        foreach (string name in mPreparedParams.Keys) {
                                if (name.IndexOf('@') != 0)
                                        parameters[index++] = "/" + name + "=" + mPreparedParams[name];
                                else
                                        parameters[index++] = name + "=" + mPreparedParams[name];
                        }

                        return parameters;
                }

                public bool Contains (string parameterName) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public int IndexOf (string parameterName) {
                        throw new Exception("The method or operation is not implemented.");
                }

                /// <summary>
                /// Removes only the unbound value; the bound set from the last Bind stays until
                /// Bind runs again.
                /// </summary>
                public void RemoveAt (string parameterName) {
                        mParams.Remove(parameterName);
                }

                /// <summary>
                /// Reads and writes the unbound values. Reading a name that was never added throws
                /// KeyNotFoundException, and setting a name overwrites it without the duplicate
                /// check.
                /// </summary>
                public object this[string parameterName] {
                        get { return mParams[parameterName]; }
                        set { mParams[parameterName] = value; }
                }

                public int Add (object value) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public void Clear () {
                        throw new Exception("The method or operation is not implemented.");
                }

                public bool Contains (object value) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public int IndexOf (object value) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public void Insert (int index, object value) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public bool IsFixedSize {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public bool IsReadOnly {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public void Remove (object value) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public void RemoveAt (int index) {
                        throw new Exception("The method or operation is not implemented.");
                }

                /// <summary>
                /// Positions follow the order in which Bind added the parameters, which is the
                /// order the unbound dictionary enumerated its names.
                /// </summary>
                public object this[int index] {
                        get { return mValues[index]; }
                        set { throw new Exception("The method or operation is not implemented."); }
                }

                public void CopyTo (Array array, int index) {
                        throw new Exception("The method or operation is not implemented.");
                }

                public int Count {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public bool IsSynchronized {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public object SyncRoot {
                        get { throw new Exception("The method or operation is not implemented."); }
                }

                public IEnumerator GetEnumerator () {
                        throw new Exception("The method or operation is not implemented.");
                }
        }
}

/*
 * A search term on XML data that keeps one normalised value built from a delimiter, plus an
 * optional attribute name; its per-index getters ignore the index, and setting a date does
 * nothing.
 */
using System;

namespace PelroBex.Data.Search.Xml
{
	[Serializable]
	public class XmlSearchTerm : SearchTerm
	{
        protected string mAttr;

        public XmlSearchTerm() {
        }

        /// <summary>
        /// Normalises the value to a delimited list
        /// </summary>
        public XmlSearchTerm(string identifier, string attr, string delimiter, MatchType matchType) {
            Identifier = identifier;
            SetNormalisedValue(delimiter);
            MatchType = matchType;

            mAttr = attr;
        }

        public XmlSearchTerm(string identifier, string delimiter, MatchType matchType) {
            Identifier = identifier;
            SetNormalisedValue(delimiter);
            MatchType = matchType;
        }

        public string Attribute {
        	get { 
        		// Lower-cased on each read; null when the three-argument or parameterless
        		// constructor built the term.
        		if(mAttr != null)
        			return mAttr.ToLower();
        		else
        			return null;
        	}
        }

        /// <summary>
        /// Ignores i and returns the whole normalised value for every index.
        /// </summary>
        public override string GetTermAsDelimiter(int i) {
			return mNormalisedValue.ToString();
		}

        public override string GetTermAsWeight(int i) {
			return null;
		}


		public override void SetNormalisedValue(DateTime date) { 
			// I'd prefer to exception this, but too much is inheriting this method
		}
	}
}

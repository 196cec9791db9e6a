/*
 * MySQL full-text search term that renders MATCH ... AGAINST clauses, for filtering above a
 * relevance and for ordering, with the text as a ? placeholder or inline.
 */
using System;
using PelroBex.Util;

namespace PelroBex.Data.Search.MySql {
	public class TextSearchTerm : SearchTerm {
		public TextSearchTerm() {
		}

		public TextSearchTerm(string identifier, string delimiter, bool ascending, int relevancy, int weight) {
			this.Identifier=identifier;
			this.SetNormalisedValue(delimiter);
			this.AscendingOrder=ascending;
			this.Relevancy=relevancy;
			this.Weight=weight;
		}

		public override object NormalisedValue {
			get {
				// Null and any value whose text is empty both yield null, which GetTermAsWeight
				// treats as having no term.
				if(mNormalisedValue==null || mNormalisedValue.ToString().Length==0)
					return null;
				else
					return mNormalisedValue;
			}
		}

		/// <summary>
		/// A full-text relevance filter. Its text is always bound (see Bound).
		/// </summary>
		public override string GetTermAsDelimiter(int i) {
			return "MATCH(" + mIdentifier + ") AGAINST(" + (Bound ? "?" : NormalisedValue) + ") > " + mRelevancy;
		}

		public override string GetTermAsWeight(int i) {
			// Without a value or a positive weight there is no ordering clause; e.g. identifier
			// "title", weight 2, descending and bound gives "MATCH(title) AGAINST(?) DESC".
			if(NormalisedValue==null || Weight<=0)
				return null;

			return "MATCH(" + mIdentifier + ") AGAINST(" + (Bound ? "?" : NormalisedValue) + ") " + (mAscending ? "ASC" : "DESC");
		}

		public override void SetNormalisedValue(DateTime date) {
			mNormalisedValue=date;
		}
	}
}

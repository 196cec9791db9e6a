using System;
using System.Collections;

namespace PelroBex.Data.Search {
	/**
	 * Helper class to help sort search terms by weight.
	 * <br />
	 * <p>
	 * This may be useful if you have an array of search terms
	 * you want to pass to a TORNENIA query without relationship
	 * integrity loss.  Normally when you have multiple search
	 * terms in the one SearchCriteria they are bound into
	 * the underlying query in the order of addition.  This can
	 * lead to problems when the "where" clause of the index
	 * you're querying on uses the fields in a different order.
	 * Sorting the terms returned by <code>SearchCriteria.GetTerms()</code>
	 * with this comparer and adding them to a new criteria binds
	 * them to the underlying query in order of weight.
	 * </p>
	 *
	 * @see PelroBex.Data.Search.SearchCriteria#GetTerms
	 */
	[Serializable()]
	 public class WeightedTermComparer : IComparer {
		/// <summary>
		/// Non-SearchTerm arguments always compare as -1, even against themselves. Only exact
		/// SearchTerm types count, not subclasses. Terms are ordered by ascending Weight, with
		/// equal weights equal.
		/// </summary>
		public int Compare(object o1, object o2) {
			if (typeof(SearchTerm)!=o1.GetType() ||
				 typeof(SearchTerm)!=o2.GetType())
				return -1;

			if ((o1 as SearchTerm).Weight<(o2 as SearchTerm).Weight)
				return -1;
			else if ((o1 as SearchTerm).Weight>(o2 as SearchTerm).Weight)
				return 1;
			else return 0;
		}
	}
}

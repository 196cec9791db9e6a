using System;
using System.Collections;
using System.Text;

namespace PelroBex.Data.Search.Xml
{
	[Serializable()]
	public class XmlSearchCriteria : SearchCriteria
	{
		#region Constructors
		public XmlSearchCriteria(CachingBroker broker) : base(broker) { }

		public XmlSearchCriteria(CachingBroker broker, string dmlName) : base(broker, dmlName) { }
		#endregion

		#region Abstract method implementation
		public override string GetTermsAsDelimiter()
		{
			Hashtable orGroups = OrganizeTerms();
			return BuildQuery(orGroups);
		}

		/// <summary>
		/// Organizes the terms by their or group and, within that, by their type match.
		/// </summary>
		/// <returns>Returns a hash table keyed by the or group, with each entry being an array of terms that belong to that group.</returns>
		protected Hashtable OrganizeTerms()
		{
			Hashtable orGroups = new Hashtable();
			foreach (SearchTerm st in mTerms)
			{
				// Terms are nested first by OrGroup[0], then by OrGroup[1], so OrGroup must hold
				// at least two entries.
				if (orGroups[st.OrGroup[0]] == null) orGroups[st.OrGroup[0]] = new Hashtable();
				if (((Hashtable)orGroups[st.OrGroup[0]])[st.OrGroup[1]] == null) ((Hashtable)orGroups[st.OrGroup[0]])[st.OrGroup[1]] = new ArrayList();
				((ArrayList)((Hashtable)orGroups[st.OrGroup[0]])[st.OrGroup[1]]).Add(st);
			}

			return orGroups;
		}

		protected string BuildQuery(Hashtable groups)
		{
			StringBuilder xpath = new StringBuilder();
			int i = 0;

			// so the Xpath becomes an interesting mix of disjunctive and conjunctive normal fom!
			// between OR groups is a log or, between OR terms is an and!
			foreach (int orGroup in groups.Keys)
			{
				// Each group is bracketed so that its inner "and" binds before the outer "or";
				// with no terms the result is an empty string.
				xpath.Append(" ( ");
				BuildOrGroup((Hashtable)groups[orGroup], xpath);
				// X or Y - well here they're the subclauses of the Xpath
				xpath.Append(i++ < groups.Keys.Count - 1 ? " ) or " : " ) ");
			}

			return xpath.ToString();
		}

		/// <summary>
		/// Builds the "conjunctive" in pieces, to yield the full expression of "X and Y".
		/// </summary>
		/// <param name="group">
		/// The or group, keyed by type match; each entry is the list of search terms of that type match.
		/// </param>
		/// <param name="xpath">The string builder the build function needs.</param>
		protected void BuildOrGroup(Hashtable group, StringBuilder xpath)
		{
			int i = 0;
			int j;
			foreach (int type in group.Keys)
			{
				j = 0;
				foreach (SearchTerm st in (IList)group[type])
				{
					// The bracket opens only before a list's first term, and the closing bracket
					// is added after its last term.
					if (j == 0) xpath.Append(" ( ");
					// Within one type list, terms are joined with "and" for type -1 and with "or"
					// otherwise; different types are then joined with "and".
					xpath.Append(BuildTerm(st));
					// terms of type -1 are joined with "and", all others with "or".
					xpath.Append(j++ < ((IList)group[type]).Count - 1 ? type == -1 ? " and " : " or " : " ) ");
				}

				// conjunctive operator
				if (i++ < group.Keys.Count - 1) xpath.Append(" and ");
			}
		}

		/// <summary>
		/// When inside the group, the actual terms within the group are built here.
		/// This is used so that left and right inclusive and exclusive terms keep grouping together,
		/// as they share the same xpath.
		/// </summary>
		/// <param name="term">The search term to build the Xpath with.</param>
		protected string BuildTerm(SearchTerm term)
		{
			// Invalid terms stop the whole query with an exception rather than being dropped.
			if (term.MatchType != MatchType.Invalid)
			{
				// The operator text is looked up by the match type's integer value, so MATCH_TYPES
				// must be ordered to match the enum.
				string xpath = term.Identifier + " " + SearchTerm.MATCH_TYPES[(int)term.MatchType];
				// if it's either equal or strict inequality, then write the value as a string literal, since
				// they both involve text, where the value would need quotes.
				return term.MatchType == MatchType.StrictEquality || term.MatchType == MatchType.StrictInequality ?
					xpath + " " + ToXPathLiteral(Convert.ToString(term.NormalisedValue)) : xpath + " " + term.NormalisedValue;
			}
			else
				throw new FactoryActionFailureException("Invalid matchtype for term \"" + term.Identifier + "\".");
		}

		private static string ToXPathLiteral(string value)
		{
			// A null value is written as an empty literal instead of failing.
			if (value == null) value = string.Empty;
			if (value.IndexOf('\'') < 0) return "'" + value + "'";
			if (value.IndexOf('"') < 0) return "\"" + value + "\"";
			// A value holding both quote kinds is split at each single quote and rejoined, so
			// It's"x becomes concat('It', "'", 's"x').
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}
		#endregion

		// Xpath does not use weight!
		public override string GetTermsAsWeight() { return null; }
	}
}

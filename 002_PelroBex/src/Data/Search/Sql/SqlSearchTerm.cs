using System;
using PelroBex.Data.Search;

namespace PelroBex.Data.Search.Sql
{
	/// <summary>
	///  Models a strongly typed term for inclusion in a SearchCriteria.
	/// </summary>
	[Serializable]
	public class SqlSearchTerm : SearchTerm
	{
		/// <summary>
		///  Zero parameter constructor for the term.
		/// </summary>
		public SqlSearchTerm()
		{
		}

		/// <summary>
		///  Constructs an instance using a string &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, string delimiter, MatchType matchType)
		{
			Identifier = identifier;
			// The value is set through the overload that matches its static type; only the
			// DateTime overload is overridden here.
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}

		/// <summary>
		///  Constructs an instance using a string for &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, string delimiter, MatchType matchType, int[] orGroup)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
			OrGroup = orGroup;
		}

		/// <summary>
		///  Constructs an instance using a long for &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, long delimiter, MatchType matchType, int[] orGroup)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
			OrGroup = orGroup;
		}
		
		/// <summary>
		///  Constructs an instance using a DateTime &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, DateTime delimiter, MatchType matchType)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}
		
		/// <summary>
		///  Constructs an instance using a bool &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, bool delimiter, MatchType matchType)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}

		/// <summary>
		///  Constructs an instance using a bool &amp;, representing sort order direction.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, bool ascending, int weight)
		{
			// Sort-only term: no value or MatchType is set, so it is meant for ORDER BY through
			// GetTermAsWeight.
			Identifier = identifier;
			AscendingOrder = ascending;
			Weight = weight;
		}
		
		/// <summary>
		///  Constructs an instance using a int &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, int delimiter, MatchType matchType)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}
		
		/// <summary>
		///  Constructs an instance using a long &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, long delimiter, MatchType matchType)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}
		
		/// <summary>
		///  Constructs an instance using a DateTime &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, DateTime delimiter, MatchType matchType, int[] orGroup)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			OrGroup = orGroup;
			MatchType = matchType;
		}
		
		/// <summary>
		///  Constructs an instance using a bool &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, bool delimiter, MatchType matchType, int[] orGroup)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			OrGroup = orGroup;
			MatchType = matchType;
		}

		/// <summary>
		///  Constructs an instance using a decimal &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, decimal delimiter, MatchType matchType)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
		}

		/// <summary>
		///  Constructs an instance using a int &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, int delimiter, MatchType matchType, int[] orGroup)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			OrGroup = orGroup;
			MatchType = matchType;
		}

		/// <summary>
		///  Constructs an instance using a string &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, string delimiter, MatchType matchType, int weight, bool ascending)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
			Weight = weight;
			AscendingOrder = ascending;
		}
		
		/// <summary>
		///  Constructs an instance using a DateTime &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, DateTime delimiter, MatchType matchType, int weight, bool ascending)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			MatchType = matchType;
			Weight = weight;
			AscendingOrder = ascending;
		}
		
		/// <summary>
		///  Constructs an instance using a DateTime &amp;, representing constraint value.
		///  Constraints are compared using the MatchType value.
		/// </summary>
		public SqlSearchTerm(string identifier, DateTime delimiter, int[] orGroup, MatchType matchType, int weight, bool ascending)
		{
			Identifier = identifier;
			SetNormalisedValue(delimiter);
			OrGroup = orGroup;
			MatchType = matchType;
			Weight = weight;
			AscendingOrder = ascending;
		}

		/// <summary>
		///  Returns this search term as being compatible with the indicated delimiter position in a WHERE clause.
		///  Where indicates zero based position.
		/// </summary>
		public override string GetTermAsDelimiter(int i)
		{
			// Case-insensitive terms always use "=" (MATCH_TYPES[0]) on UPPER of both sides. When
			// Bound is set, the value is replaced by a "?" placeholder.
			if (MatchType == MatchType.CaseInsensitive)
			{
				return "UPPER(" + mIdentifier + ") " + MATCH_TYPES[0] + " UPPER(" + (Bound ? "?" : NormalisedValue) + ")";
			}
			else if (MatchType == MatchType.IsNull || MatchType == MatchType.IsNotNull)
			{
				// IS NULL style terms take no value.
				return mIdentifier + ' ' + MATCH_TYPES[(int)mMatchType];
			}
			else if (MatchType == MatchType.In)
			{
				return mIdentifier + " IN (" + (Bound ? "?" : NormalisedValue) + ")";
			}
			else if (MatchType == MatchType.LiteralStatement)
			{
				// A literal statement is the identifier text inserted as written.
				return mIdentifier;
			}
			
			// A number is inserted unquoted when not Bound, e.g. "age >= 18". The MatchType enum
			// order must match MATCH_TYPES.
			return mIdentifier + ' ' + MATCH_TYPES[(int)mMatchType] + ' ' + (Bound ? "?" : NormalisedValue);
		}
		
		/// <summary>
		///  Returns this search term as being compatible with the indicated weight position in an ORDER BY clause.
		///  Where indicates zero based position.
		/// </summary>
		public override string GetTermAsWeight(int i)
		{
			// A weight of zero or less leaves the term out of ORDER BY; callers must skip the null
			// result.
			if (Weight <= 0)
			{
				return null;
			}
			else
			{
				return mIdentifier + (mAscending ? " ASC" : " DESC");
			}
		}
		
		/// <summary>
		///  Set the normalised &lt;Datetime&gt; delimiters comparison value, represented by this instance. 
		/// </summary>
		public override void SetNormalisedValue(DateTime date)
		{
			// The DateTime is stored as is, not converted to text.
			mNormalisedValue = date;
		}

		/// <summary>
		///  Array of Sql keywords corresponding to supported MatchType's.
		/// </summary>
		protected static string[] MATCH_TYPES = new string[]{ "=", "<>", "~", "<=", ">=", "<", ">", "?", "IS NULL", "IS NOT NULL", "LIKE", "IN", "" };
	}
}

namespace PelroBex.Data.Search
{
	/// <summary>
	/// Describes the manner in which a value in a search criterion should be matched against in the search
	/// </summary>
	public enum MatchType
	{
		/// <summary>
		/// The attribute must match the criterion value exactly
		/// </summary>
		StrictEquality = 0,

		/// <summary>
		/// The attribute must not match the criterion value
		/// </summary>
		StrictInequality = 1,

		/// <summary>
		/// In a string-based search, matching will be less strict. This may mean any of a number of things, according to the DBMS implementation.
		/// It may include using soundex mechanisms, levenstein calculations, or regular expressions, for example.
		/// </summary>
		StringFuzzy = 2,

		/// <summary>
		/// The attribute must either exactly match the criterion value or be a value that sits between the criterion value and the value sitting immediately above it in some assumed hierarchy. This means that passing a criterion value
		/// of 4 into an inclusive maximum search will return 3 where 3 is the immediately greater hierarchical value that exists in the column, even if the criterion value itself doesn't exist.
		/// </summary>
		InclusiveMaximum = 3,

		/// <summary>
		/// The same concept as InclusiveMaximum, but reflected. This means that passing a criterion value of 4 into an inclusive minimum search will return 5 where 5 is the immediately greater hierarchical value that exists in the column, even if 4 itself doesn't exist.
		/// </summary>
		InclusiveMinimum = 4,

		/// <summary>
		/// The attribute must sit between the criterion value and the value sitting immediately above it in some assumed hierarchy. This means that passing a criterion value
		/// of 4 into an inclusive maximum search will return 3 where 3 is the immediately greater hierarchical value that exists in the column, if 4 itself doesn't exist in the column, much the same as <tt>InclusiveMaximum</tt>, but not inclusive.
		/// </summary>
		ExclusiveMaximum = 5,

		/// <summary>
		/// The same concept as <tt>ExclusiveMaximum</tt>, but reflected. This means that passing a criterion value of 4 into an inclusive minimum search will return 5 where 5 is the immediately greater hierarchical value that exists in the column, if 4 itself doesn't exist in the column, much the same as <tt>InclusiveMinimum</tt>, but not inclusive.
		/// </summary>
		ExclusiveMinimum = 6,

		/// <summary>
		///  A case insensitive match between the attribute and the criterion value must hold.
		/// </summary>
		CaseInsensitive = 7,

		/// <summary>
		/// The value in this criterion is actually a column from the database, and is to be matched against a null.
		/// </summary>
		IsNull = 8,

		/// <summary>
		/// The value in this criterion is actually a column from the database, and is to be matched against a non-null.
		/// </summary>
		IsNotNull = 9,

		/// <summary>
		/// The a match on a string will be made on the criterion value using the % as a string wildcard and underscore as a single char wildcard
		/// </summary>
		Like = 10,

		/// <summary>
		/// Value in the array
		/// </summary>
		In = 11,
		
		/// <summary>
		/// Inject a literal string directly into the compound where clause (TorneniaQueryStatement).
		/// </summary>
		LiteralStatement = 12,

		/// <summary>
		/// No match type a datasource can express; a term with it is refused.
		/// </summary>
		Invalid = -1
	}
}

using System;
using PelroBex.Util;

namespace PelroBex.Data.Search
{
	/// <summary>
	/// All search conditions contained within a search search criteria should be derived from this class 
	/// and define their own means of realising themselves as search conditions within the native datasource.
	/// 
	/// A single search term embodies one condition to apply to a statement, GetTermAsDelimiter and GetTermAsWeight
	/// (if Weight is ever applied) should return strings defining the conditional statements requested.
	/// </summary>
	/// <remarks>
	/// All search terms must have a datasource specific sub-class which forms one half of the 
	/// <see cref="PelroBex.Data.IConnectionScheme" /> class instance that is used to communicate with a
	/// particular datasource.
	/// </remarks>
	[Serializable]
	[System.Xml.Serialization.XmlInclude( typeof( PelroBex.Data.Search.Sql.SqlSearchTerm ) )]
	public class SearchTerm : System.IComparable 
	{
		public const string DEFAULT_SEARCH_INDEX_RESOURCE = "application.search.defaultSearchIndex";
		public const string SEARCH_ALL = null;

		/// <summary>
		/// Information which is derived from the identifier and searching options. Shouldn't be directly
		/// accessed. Can be overridden by subclasses to permit more advanced operations on the statement..
		/// </summary>
		protected string mSearchIndex;
		/// <summary>
		/// Information which is derived from the identifier and searching options. Shouldn't be directly
		/// accessed. Can be overridden by subclasses to permit more advanced operations on the statement.
		/// </summary>
		public object mNormalisedValue;
		/// <summary>
		/// Identifies this search term in a statement. 
		/// E.g. if Identifier = ID then the generated statement will be 'ID = value'.
		/// </summary>
		protected string mIdentifier;
		/// <summary>
		/// Used to indicate weighting the search gives to each field matched by this search term. When the 
		/// search is carried out results are returned sorted by their weighting, ordered as defined by
		/// <see cref="AscendingOrder"/>.
		/// </summary>
		protected int mWeight;
		/// <summary>
		/// Used to indicate the order of results if weighting matching is used.
		/// </summary>
		protected bool mAscending;
		/// <summary>
		/// Defines how the two sides of the equation will be matched.
		/// </summary>
		protected MatchType mMatchType;

		/// <summary>
		/// Define the search term grouping as a bitwise array representing the number of conditions in the WHERE clause. 
		/// This array is OR'ed together, whereas every row in the column is AND'ed together.
		/// Separate rows should be separated by spaces within the statement but will be condensed to the minimum array.
		/// </summary>
		protected int[] mOrGroup = new int[]{ -1, -1 };

		/// <summary>
		/// Used by subclasses to define a proximity score for this search term. Used by
		/// <see cref="PelroBex.Data.Search.Oracle.InterMediaSearchTerm.GetTermAsDelimiter">
		/// InterMediaSearchTerm.GetTermAsDelimiter</see> as the minimum SCORE() a match must reach.
		/// </summary>
		protected int mRelevancy = 0;

		/// <summary>
		/// If true then the value of this search term should be given its own bind variable, otherwise it should
		/// be inlined as SQL within the query. Defaults to true. A text value is always bound, so only numbers
		/// and flags are inlined.
		/// </summary>
		protected bool mBound = true;

		/// <summary>
		/// General Search Term that has no specific implementation. The subclasses' constructor might be a better
		/// one to see what actually goes on here. This one sets nothing up.
		/// </summary>
		public SearchTerm()
		{ }

		/// <summary>
		/// Invoke this constructor to create a WHERE clause search term with all parameters.
		/// </summary>
		/// <param name="identifier">Field to apply search term on.</param>
		/// <param name="delimiter">Value to match (plus wildcards) against field.</param>
		/// <param name="matchType">How the fields will be compared.</param>
		/// <param name="orGroup">The way this condition should be brought together with other search terms. See
		/// mOrGroup for a description of the semantics of this array.</param>
		public SearchTerm( string identifier, object delimiter, MatchType matchType, int[] orGroup )
		{
			// Unlike the other constructors, this one stores delimiter.ToString() directly, so an
			// empty string is kept rather than left null. A null delimiter throws in every
			// constructor that takes one.
			mIdentifier = identifier;
			mNormalisedValue = delimiter.ToString();
			mMatchType = matchType;
			mOrGroup = orGroup;
		}

		/// <summary>
		/// Invoke this constructor to create a WHERE clause search term with a MatchType but no OR grouping.
		/// </summary>
		public SearchTerm( string identifier, object delimiter, MatchType matchType )
		{
			// OrGroup keeps its default of {-1, -1}, as in the two-argument constructor.
			mIdentifier = identifier;
			SetNormalisedValue( delimiter.ToString() );
			mMatchType = matchType;
		}

		/// <summary>
		/// Invoke this constructor to create a WHERE clause search term with an OR grouping but no explicit MatchType.
		/// </summary>
		public SearchTerm( string identifier, object delimiter, int[] orGroup )
		{
			mIdentifier = identifier;
			SetNormalisedValue( delimiter.ToString() );
			mOrGroup = orGroup;
		}

		/// <summary>
		/// Invoke this constructor to create a WHERE clause search term with only the identifier and delimiters.
		/// </summary>
		public SearchTerm( string identifier, object delimiter )
		{
			mIdentifier = identifier;
			SetNormalisedValue( delimiter.ToString() );
		}

		/// <summary>
		/// Invoke this constructor to create an ORDER BY clause search term with weight only.
		/// </summary>
		/// <param name="identifier">Field to weight Order by.</param>
		/// <param name="ascending">Ascending or descending order.</param>
		/// <param name="weight">Weight of the weighting in order terms.</param>
		public SearchTerm( string identifier, bool ascending, int weight )
		{
			// An ordering-only term: its value stays null, so Bind adds no parameter for it.
			mIdentifier = identifier;
			mAscending = ascending;
			mWeight = weight;
		}

		public string SearchIndex
		{
			get
			{
				// When unset, this returns the resource key text itself, not a value looked up
				// from it.
				return mSearchIndex == null ? DEFAULT_SEARCH_INDEX_RESOURCE : mSearchIndex;
			}
			set
			{
				this.mSearchIndex = value;
			}
		}

		/// <summary>
		/// The normalised version of this search term, derived entirely from the internals of its implementation.
		/// </summary>
		/// <see cref="SetNormalisedValue"/>
		/// <returns></returns>
		public virtual object NormalisedValue
		{
			get
			{
				return mNormalisedValue;
			}
		}

		/// <summary>
		/// Parse the parameter 'str' into a normalised datasource value. Sub classes should replace std.'s for
		/// this.normalised to manipulate search delimiters.
		/// </summary>
		/// <param name="str">Value to normalise, passed by caller.</param>
		public void SetNormalisedValue( string str )
		{
			// Null or empty input leaves any earlier value in place.
			if ( str != null && str.Length > 0 )
				mNormalisedValue = str;
		}

		public void SetNormalisedValue( int number )
		{
			// Numbers, flags and decimals are stored boxed. Unlike strings, they can be inlined
			// when Bound is set false.
			this.mNormalisedValue = number;
		}

		public void SetNormalisedValue( long number )
		{
			this.mNormalisedValue = number;
		}

		public void SetNormalisedValue( bool boolean )
		{
			this.mNormalisedValue = boolean;
		}

		/// <summary>
		/// Does nothing here, so a date term has no value unless a subclass overrides this.
		/// </summary>
		public virtual void SetNormalisedValue( DateTime date )
		{
		}

		public void SetNormalisedValue( decimal number )
		{
			this.mNormalisedValue = number;
		}

		/// <summary>
		/// Defines the criteria this SearchTerm is trying to match against as a string.
		/// </summary>
		/// <example>
		/// IsNull statements are a special case as the column in question must be matched against
		/// NULL, always. All other statements are of the form 'COLUMN OPERATOR ?'
		/// Other subclasses might choose some other form and require the caller to supply the inlined
		/// form of the column they're matching against - e.g. see <see cref="InterMediaSearchTerm.GetTermAsDelimiter"/> 
		/// </example>
		/// <param name="i">Term number, supplied for tablenames appended to columns where there might be more
		/// than one of the same tables in this statement.</param>
		/// <seealso cref="PelroBex.Data.Search.SearchCriteria.TranslateSearchString" />
		/// <returns>String that is part of a statement giving conditions to apply - e.g. the
		/// "SOME_COLUMN = ?" part of a WHERE "SOME_COLUMN = ?" statement.</returns>
		public virtual string GetTermAsDelimiter( int i )
		{
			// MATCH_TYPES is indexed by the MatchType's numeric value, so the enum order must
			// match the array. IS NULL and IS NOT NULL take no value, and a literal statement
			// returns the Identifier alone. For column AGE with match type 4, the result is "AGE
			// >= ?" when Bound, or "AGE >= 18" for an unbound 18. Unbound values are inserted
			// without quoting.
			if ( mMatchType == MatchType.IsNull || mMatchType == MatchType.IsNotNull )
				return 
					mIdentifier + 
					' ' + 
					MATCH_TYPES[ (int)mMatchType ];
			else if ( mMatchType == MatchType.LiteralStatement )
				return mIdentifier;
			else if ( mMatchType == MatchType.CaseInsensitive )
				return "LOWER(" + mIdentifier + ") = LOWER(" + ( Bound ? "?" : NormalisedValue ) + ")";
			else if ( mMatchType == MatchType.In )
				return mIdentifier + " IN (" + ( Bound ? "?" : NormalisedValue ) + ")";
			else
				return mIdentifier + ' ' + MATCH_TYPES[ (int)mMatchType ] + " " + ( Bound ? "?" : NormalisedValue );
		}

		/// <summary>
		/// Defines the statement that will be appended to an ORDER BY set of terms.
		/// </summary>
		/// <param name="i">Term number, supplied for tablenames appended to columns where there might be more
		/// than one of the same tables in this statement.</param>
		/// <seealso cref="PelroBex.Data.Search.SearchCriteria.TranslateSearchString" />
		/// <returns>Name of the column to order by, or an expression the datasource will understand to
		/// yield the expected results, such as a function call.</returns>
		public virtual string GetTermAsWeight( int i )
		{
			// Only a positive Weight adds an ORDER BY entry; its size is not used here.
			if( Weight > 0 )
				return mIdentifier + ( mAscending ? " ASC" : " DESC" );
			return null;
		}

		public string Identifier
		{
			get
			{
				return mIdentifier;
			}
			set
			{
				mIdentifier = value;
			}
		}

		public int Weight
		{
			get
			{
				return mWeight;
			}
			set
			{
				mWeight = value;
			}
		}

		public bool AscendingOrder
		{
			get
			{
				return mAscending;
			}
			set
			{
				mAscending = value;
			}
		}

		public MatchType MatchType
		{
			get
			{
				return mMatchType;
			}
			set
			{
				mMatchType = value;
			}
		}

		public int[] OrGroup
		{
			get
			{
				return mOrGroup;
			}
			set
			{
				mOrGroup = value;
			}
		}

		public int Relevancy
		{
			get
			{
				return mRelevancy;
			}
			set
			{
				mRelevancy = value;
			}
		}

		/// <summary>
		/// Whether GetTermAsDelimiter puts a "?" for this term's value, which must then be bound.
		/// </summary>
		public bool RendersBind
		{
			get
			{
				// The scheme's Bind adds one parameter for each term where this is true, in term
				// order, to fill the "?" marks.
				return NormalisedValue != null && Bound && mMatchType != MatchType.IsNull
					&& mMatchType != MatchType.IsNotNull && mMatchType != MatchType.LiteralStatement;
			}
		}

		public bool Bound
		{
			get
			{
				// A string value is always bound, even with Bound set false, so text is never
				// inlined.
				return mBound || mNormalisedValue is string;
			}
			set
			{
				mBound = value;
			}
		}

		public override string ToString()
		{
			// Returns null, not an empty string, when no value is set.
			return 			mNormalisedValue == null ? null
				: mNormalisedValue.ToString();
		}

		/// <summary>
		/// Sorting this most interesting datatype obeys the following rules:
		/// a &lt; b if  the first OR group element in a &lt; the first or group element in b.
		/// a &lt; b if b has the same first or group elements as a and has more similar elements as an or group.
		/// 
		/// otherwise a = b for sorting purposes. If a = b then they will not be re-ordered by any sorting algorithms
		/// that do not first sort on identifier then other OrGroup occurences, which is the case for many searches.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo( Object obj )
		{
			// obj must be a non-null SearchTerm, because Equals casts it without a check. Terms
			// that are equal under Equals compare as 0.
			if ( this.Equals( obj ) )
				return 0;

			int[] bOG = ((SearchTerm)obj).OrGroup;

			// Compares OrGroup element by element, and then the shorter array sorts first. So {0,
			// 2} comes after {0, 1}, and {1, 2} before {1, 2, 3}.
			for ( int i = 0; i < Math.Min( mOrGroup.Length, bOG.Length ); i++ )
			{
				if ( mOrGroup[i] > bOG[i] )
					return 1;
				else if ( mOrGroup[i] < bOG[i] )
					return -1;
			}

			if ( mOrGroup.Length > bOG.Length )
				return 1;
			else return mOrGroup.Length < bOG.Length ? -1 : 0;
		}

		public override bool Equals( System.Object obj )
		{
			// Value, Identifier, Weight and the OrGroup contents decide equality; MatchType,
			// AscendingOrder, Bound and Relevancy do not.
			return ( StringHelper.NoNull( ( (SearchTerm)obj ).NormalisedValue ).Equals( 
					StringHelper.NoNull( NormalisedValue ) )
				&& StringHelper.NoNull( ( (SearchTerm)obj ).Identifier ).Equals(
					StringHelper.NoNull( Identifier ) ) 
				&& ( (SearchTerm)obj ).Weight == Weight
				&& System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals( ( (SearchTerm)obj ).OrGroup, OrGroup ) );
		}

		/// <summary>
		/// Search operators and the CHAR values they are mapped to.
		/// </summary>
		public static string[] MATCH_TYPES = new string[]
			{	"=",	//	0 Equal
				"<>",	//  1 Not Equal
				"~",	//	2 Like
				"<=",	//	3 Lesser or equal
				">=",	//	4 Greater or equal
				"<",	//	5 Lesser
				">",	//	6 Greater
				"?",	//	7 Comparison against a Bind Variable
				"IS NULL",	//	8 Comparison against a null value
				"IS NOT NULL",	//	9 Comparison against an existing value
				"LIKE",	//	10 Generic comparison with supplied wildcards
				"IN",	// 11 Match all elements in a supplied list
				""		// 12 Literal - Do not validate but do no further processing.
			};
	}
}

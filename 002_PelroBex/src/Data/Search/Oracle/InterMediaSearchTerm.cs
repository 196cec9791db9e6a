using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using PelroBex.Util;

namespace PelroBex.Data.Search.Oracle
{
	/// <summary>
	/// A 'search' string intended for a WHERE clause using Oracle's full text CONTAINS operator.
	/// 
	/// Allows the use of the following directives in delimiter:
	/// 
	/// " : A quote will allow you to group words into a literal search of a phrase.
	/// x+y : Documents must contain at least one x and one y.
	/// x-y : Documents must contain x but must not contain y.
	/// x~y : Documents may contain x or y. 
	/// 
	/// Queries are only approximate - as documents are accurate to one paragraph for the purposes of the
	/// search - some false matches will show.
	/// </summary>
	public class InterMediaSearchTerm : SearchTerm 
	{
		public const char SEARCH_AND_OPERATOR = '+';
		public const char SEARCH_NOT_OPERATOR = '-';
		public const char SEARCH_LIKE_OPERATOR = '~';
		public const char SEARCH_PHRASE_DELIMITER = '"';

		/// <summary>
		/// Strips the spaces after an operator, so "+ dog" is read as "+dog".
		/// </summary>
		private static string CLEAN_REGEXP = @"(\" + SEARCH_AND_OPERATOR + @"|\" + SEARCH_NOT_OPERATOR + @"|\" + SEARCH_LIKE_OPERATOR + @")([ ]+)";

		/// <summary>
		/// ' ' characters within phrases are replaced by this during processing.
		/// </summary>
		private const char PHRASE_IDENTIFIER = '=';

		public InterMediaSearchTerm() : base()
		{ }

		public InterMediaSearchTerm( string identifier, string delimiter, string searchIndex ) : base()
		{
			Identifier = identifier;
			SetNormalisedValue( delimiter );
			SearchIndex = searchIndex;
		}

		public InterMediaSearchTerm( 
			string identifier, 
			string delimiter, 
			string searchIndex, 
			int[] orGroup ) : base()
		{
			Identifier = identifier;
			SetNormalisedValue( delimiter );
			OrGroup = orGroup;
			SearchIndex = searchIndex;
		}
		public InterMediaSearchTerm( string identifier, string delimiter, string searchIndex, int weighting, bool ascending ) 
			: base()
		{
			Identifier = identifier;
			SetNormalisedValue( delimiter );
			Weight = weighting;
			AscendingOrder = ascending;
			SearchIndex = searchIndex;
		}
		public InterMediaSearchTerm( 
			string identifier, 
			string delimiter, 
			string searchIndex,
			int[] orGroup, 
			int weighting, 
			bool ascending ) : base()
		{
			Identifier = identifier;
			SetNormalisedValue( delimiter );
			OrGroup = orGroup;
			Weight = weighting;
			AscendingOrder = ascending;
			SearchIndex = searchIndex;
		}

		public override object NormalisedValue
		{
			get
			{
				// Returns null for empty input, and also when only negative terms remain.
				if ( mNormalisedValue == null || mNormalisedValue.ToString().Length == 0 )
					return null;

				string newNorm = BuildInterMediaSearchPhrase( mNormalisedValue.ToString() );

				// When Identifier is set, " WITHIN " and the Identifier are appended, e.g. "{cat}
				// WITHIN TITLE".
				if( newNorm == null || newNorm.Length == 0 )
					return null; 
				else
					return newNorm 
						+ ( mIdentifier != null && mNormalisedValue != null ? " WITHIN " + mIdentifier : "" );
			}
		}

		/// <summary>
		/// The label i ties this CONTAINS to SCORE(i) in GetTermAsWeight, so both must be given the
		/// same number. A match needs a score strictly above Relevancy. A string value is always
		/// Bound, so the quoted literal is used only for a non-string value with Bound set false.
		/// </summary>
		public override string GetTermAsDelimiter( int i )
		{
			return "CONTAINS (" + SearchIndex + ", " + ( Bound ? "?" : QuoteLiteral( NormalisedValue ) ) + ", " + i + ") > " + mRelevancy;
		}

		private static string QuoteLiteral( object value )
		{
			if( value == null )
				return null;
			// Doubling single quotes keeps the value inside one SQL string literal. Null yields
			// null, which concatenates as nothing.
			return "'" + value.ToString().Replace( "'", "''" ) + "'";
		}

		public override string GetTermAsWeight( int i )
		{
			if( NormalisedValue == null || Weight <= 0 )
				return null;
			return "SCORE(" + i + ") " + ( mAscending ? "ASC" : "DESC" );
		}

		public override void SetNormalisedValue( DateTime date )
		{
			mNormalisedValue = GetOracleDateFromDate( date );
		}

		/// <summary>
		/// Format any string to use in a search term in the current search engine.
		/// </summary>
		/// <param name="phrase">Phrase to manipulate according to the rules established for the current search criteria.</param>
		public static string BuildInterMediaSearchPhrase( string phrase )
		{
			// Allow binding to '\' without requiring a binding string like '%\\%'.
			string cleaned = phrase.Replace( @"\\", @"\\\\" );

			cleaned = Regex.Replace( cleaned, CLEAN_REGEXP, "$1" );

			// Example: cat +dog -"big bird" is marked as cat +dog -big=bird. It splits into the
			// required terms cat and dog and the excluded term big=bird, and builds
			// {cat}&{dog}~{big bird}.
			string phrasesIn = MarkPhrases( cleaned );

			// Split with no arguments breaks on any whitespace. Runs of whitespace give empty
			// entries, which are skipped.
			string[] split = phrasesIn.Split();

			
			IList mustContain = new ArrayList();
			IList shouldNotContain = new ArrayList();
			IList mayContain = new ArrayList();

			for( int i = 0; i < split.Length; i++ )
			{
				string str = split[i].Trim();
				
				if( str.Length == 0 )
					continue;

				// Only the first character acts as an operator, so a+b stays one required term
				// "a+b".
				char op = str[0];
				
				if( op == SEARCH_AND_OPERATOR )
					mustContain.Add( str.Substring( 1 ) );
				else if( op == SEARCH_NOT_OPERATOR )
					shouldNotContain.Add( str.Substring( 1 ) );
				else if( op == SEARCH_LIKE_OPERATOR )
					mayContain.Add( str.Substring( 1 ) );
				else
					mustContain.Add( str );
			}

			StringBuilder buff = new StringBuilder( cleaned.Length * 2 );

			for( int i = 0; i < mustContain.Count; i++ )
			{
				buff.Append('{').Append( UnmarkPhrases( "" + mustContain[i] ) ).Append('}');
				if( i < mustContain.Count - 1 )
					buff.Append( '&' );
			}

			if ( mayContain.Count > 0 )
			{
				// May terms are joined by '|'; with a required term, "x ~y" gives {x}|{y}.
				for( int i = 0; i < mayContain.Count; i++ )
					buff.Append( ( buff.Length > 0 ? "|{" : "{" ) + ( UnmarkPhrases( "" + mayContain[i] ) ) + "}" );
			}

			// Cannot search for a negative by its self
			if( shouldNotContain.Count > 0 && ( mayContain.Count != 0 || mustContain.Count != 0 ) )
			{
				// Excluded terms follow as ~{...}. A query made only of excluded terms builds an
				// empty string.
				for( int i = 0; i < shouldNotContain.Count; i++ )
					buff.Append( "~" ).Append('{').Append( UnmarkPhrases( "" + shouldNotContain[i] ) ).Append('}');
			}

			return StringHelper.CleanDiacritics( buff.ToString() );
		}

		/// <summary>
		/// Convert ' ' in phrases to '=' ready for processing.
		/// </summary>
		private static string MarkPhrases( string search )
		{
			int pos = search.IndexOf( SEARCH_PHRASE_DELIMITER );
			// With fewer than two quote marks the text is returned unchanged, quotes included.
			// Otherwise every quote is dropped, and an odd last quote runs its phrase to the end.
			if( pos == -1 || pos == search.Length || search.IndexOf( SEARCH_PHRASE_DELIMITER, pos + 1 ) == -1 )
				return search;

			StringBuilder buff = new StringBuilder( search.Length );
			bool isPhrase = false;
			for( int i = 0; i < search.Length; i++ )
				if( search[i] == SEARCH_PHRASE_DELIMITER )
					isPhrase = !isPhrase;
				else if( search[i] == ' ' )
					if( isPhrase )
						buff.Append( PHRASE_IDENTIFIER );
					else
						buff.Append( search[i] );
				else
					buff.Append( search[i] );

			return buff.ToString();
		}

		/// <summary>
		/// Convert '=' signs back to ' ', ready for further processing.
		/// </summary>
		private static string UnmarkPhrases( string search )
		{
			StringBuilder buff = new StringBuilder( search.Length );
			// A '=' typed by the user also becomes a space here, since it cannot be told apart
			// from a marked one.
			for( int i = 0; i < search.Length; i++ )
				if( search[i] == PHRASE_IDENTIFIER )
					buff.Append( ' ' );
				else buff.Append( search[i] );
			return buff.ToString();
		}

		public static string GetOracleDateFromDate( DateTime date )
		{
			return "";
		}
	}
}

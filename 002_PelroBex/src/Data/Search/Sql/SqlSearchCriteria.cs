using System;
using System.Collections;
using System.Data;
using System.Text;

namespace PelroBex.Data.Search.Sql {
	/// <summary>
	/// Search class to choose search criteria for a SQL database.
	/// </summary>
	[Serializable]
	public class SqlSearchCriteria : SearchCriteria {
		/// <summary>
		/// Creates a new SQL search criterion.
		/// </summary>
		public SqlSearchCriteria() {}
		
		public SqlSearchCriteria(CachingBroker broker) : base(broker) {}
		public SqlSearchCriteria(CachingBroker broker, string dmlName) : base( broker, dmlName ) {}
		
		public override string GetTermsAsDelimiter() {
			StringBuilder result = new StringBuilder(10 * mTerms.Length);
			bool first = true;
			// OrGroup[0] changing starts an OR group and OrGroup[1] an AND subgroup, -1 meaning
			// none; last starts at -1 so the first term sets the opening.
			int[] last = {-1, -1};
			int nested = 0;
			int loop = 0;
			
			foreach( SearchTerm current in mTerms ) {
				// A term without a value (a sort term) adds no clause and leaves the groups as the
				// previous valued term left them.
				if (current.NormalisedValue != null) {
					if (first && current.OrGroup[1] == -1) {
						nested++;
						result.Append('(');
					} else if (first && current.OrGroup[1] != -1) {
						nested += 2;
						result.Append("((");
					} else if (current.OrGroup[0] != last[0] && last[1] != -1) {
						nested--;
						result.Append(")) OR (");
					} else if (current.OrGroup[0] != last[0]) {
						result.Append(") OR (");
					} else if (current.OrGroup[0] == last[0] && current.OrGroup[1] != last[1] && last[1] != -1) {
						result.Append(") AND (");
					} else if (current.OrGroup[0] == last[0] && current.OrGroup[1] != last[1]) {
						nested++;
						result.Append(" AND (");
					} else if (current.OrGroup[0] == last[0] && current.OrGroup[1] == -1) {
						result.Append(" AND ");
					} else if (current.OrGroup[0] == last[0]) {
						result.Append(" OR ");
					} 
					// The index is the term's 1-based position in mTerms, so skipped terms still
					// use up their number.
					result.Append( current.GetTermAsDelimiter( Array.IndexOf( mTerms, current ) + 1 ) );
					first = false;
					last = current.OrGroup;
				}
				
				// After the last term, one closing parenthesis per open level balances everything
				// opened above.
				if (++loop == mTerms.Length) {
					for (int i = 0; i < nested; i++) {
						result.Append(')');
					}
				}
			}
			// Null when no term has a value.
			return( result.Length == 0 ? null : result.ToString() );
		}
	
		public override string GetTermsAsWeight() {
			StringBuilder result = new StringBuilder(10 * mTerms.Length);
			bool first = true;
			
			String constOrder = "ORDER BY ";
			result.Append( constOrder );
			
			// Indexes come from mTerms, matching the numbering used for the filter clauses.
			foreach( SearchTerm current in mWeightedTerms ) {
				if ( current.Weight != 0 ) {
					if ( !first ) result.Append( ", ");
					if ( current.GetTermAsWeight( Array.IndexOf( mTerms, current ) + 1 ) != null) {
						result.Append( current.GetTermAsWeight( Array.IndexOf( mTerms, current ) + 1 ) );
						first = false;
					}
				}
			}
			// Null when only the ORDER BY prefix was written.
			return( result.Length == constOrder.Length ? null : result.ToString() );
		}

		public void Bind( IDbCommand statement ) {
			IEnumerator terms = mTerms.GetEnumerator();
			SearchTerm current;
			
			IDataParameterCollection parameters = statement.Parameters;
			
			// Parameters are positional, so they follow mTerms order; valueless, unbound, IsNull,
			// IsNotNull and LiteralStatement terms add none.
			while ( terms.MoveNext() ) {
				if ( (current = ( (SearchTerm)terms.Current )).NormalisedValue != null ) {
					if ( current.RendersBind ) {
						parameters.Add( CreateParameter( statement, current.NormalisedValue ) );
					}
				}
			}
			
			// Page limits go last, upper bound first: page 3 at 20 per page gives 60, then 40;
			// page 1 gives 20 and 0.
			parameters.Add( CreateParameter( statement, this.GetPageNumber() * this.GetResultsPerPage() ) );
			parameters.Add( CreateParameter( statement, (this.GetPageNumber()-1) * this.GetResultsPerPage() ) );
		}

		/// <summary>
		/// A parameter the command creates for the value: providers refuse raw values.
		/// </summary>
		private static IDbDataParameter CreateParameter( IDbCommand statement, object value ) {
			IDbDataParameter parameter = statement.CreateParameter();
			parameter.Value = value;
			return parameter;
		}
		
		/// <summary>
		/// Allows binding a DateTime field against a database.
		/// </summary>
		/// <param name="statement">
		/// <see cref="IDbCommand"/> command containing binding <see cref="IDataParameterCollection"/>.
		/// </param>
		/// <param name="column">
		/// <see cref="Int32"/> zero based position of <see cref="IDbDataParameter"/> to be bound.
		/// </param>
		/// <param name="date">
		/// <see cref="DateTime"/> value to be bound.
		/// </param>
		public void SetDate( IDbCommand statement, int column, DateTime date ) {
			IDataParameterCollection parameters = statement.Parameters;
			parameters.Insert( column, CreateParameter( statement, date ) );
		}
	}
}

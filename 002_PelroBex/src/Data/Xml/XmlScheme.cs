/*
 * Scheme for the XML data source. Every parameter is bound as a string on the underlying
 * XmlCommand. Id lists are bound under the names ?0, ?1 and so on, to match the id tests that
 * PrepareQuery writes. Ids for new records come from an in-memory counter seeded from the highest
 * existing id attribute.
 */
using System.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Xml;
using PelroBex.Data.Xml;
using System.Xml;
using System.Text;

namespace PelroBex.Data.Xml {
	/**
	 * Handles DbCommand parameters and other data source idiosyncrisies.
	 */
	public class XmlScheme : ConnectionScheme {
		/// <summary>
		/// -1 means the source has not been scanned yet; after the first NextSequenceValue it holds
		/// the last id handed out.
		/// </summary>
		protected long mSeq = -1;

		public XmlScheme(string name) :
				base(name) {
		}

		public override void AddParameter(IDbCommand command, string parameterName, object fieldValue) {
		   XmlCommand rc;
			// An AbstractedDatasourceCommand wrapper is unwrapped so the parameter lands on the
			// XmlCommand it carries; null becomes an empty string.
			if(command.GetType()==typeof(AbstractedDatasourceCommand))
				rc=(XmlCommand) ((AbstractedDatasourceCommand) command).UnderlyingCommand;
			else
				rc=(XmlCommand) command;

			// parameters all strings

			((XmlParameterCollection) rc.Parameters).AddParameterWithValue(parameterName, fieldValue!=null ? fieldValue.ToString() : string.Empty);
		}

		public override void AddParameter(IDbCommand command, string parameterName, System.DateTime fieldValue) {
			// Only the date is kept, and the / in this custom pattern is the current culture's
			// date separator.
			AddParameter(command, parameterName, (object) fieldValue.ToString("dd/MM/yyyy"));
		}

		public override void Bind(IDbCommand command, SearchCriteria criteria) { }

		public override void Bind(IDbCommand command, long[] ids) {
			XmlCommand rc;
		   if(command.GetType()==typeof(AbstractedDatasourceCommand))
				rc=(XmlCommand) ((AbstractedDatasourceCommand) command).UnderlyingCommand;
			else
				rc=(XmlCommand) command;

			for(int i=0; i<ids.Length; i++) {
				((XmlParameterCollection) rc.Parameters).AddParameterWithValue("?" + i, ids [ i ].ToString());
			}
		}

		public override string SchemeName {
			get { return "Xml"; }
		}

		public override SearchTerm GetTextSearchTerm() {
			return new XmlSearchTerm();
		}

		public override long NextSequenceValue(IDbConnection connection, string sequence) {
			// The scan runs once per scheme instance; e.g. existing ids 3 and 7 make the calls
			// return 8 and then 9, and with no matching nodes the first call returns 0. A
			// non-numeric id attribute makes long.Parse throw.
			if(mSeq==-1) {
				XmlNodeList nl=((XmlConnection) connection).GetSource().SelectNodes(sequence +
					"[ @id ]");

				for(int i=0; i<nl.Count; i++) {
					long id=long.Parse(nl [ i ].Attributes [ "id" ].Value);

					if(mSeq<id)
						mSeq=id;
				}
			}

			return ++mSeq;
		}

		/// <summary>
		/// The overload DbFactory calls for Gets: "*id*" becomes one "@id='?n'" test for each id,
		/// joined by "or". Ids are bound one by one, so ranges are not used here.
		/// </summary>
		public override string PrepareQuery(string query, int size, int ranges) {
			if(query.IndexOf("*id*")==-1)
				throw new System.ApplicationException("Couldn't prepare query with improperly formatted " +
					"SQL statement. Bind area should be between two asterisks: \"" + query + "\"");

			StringBuilder sb=new StringBuilder();

			// E.g. size 2 gives "@id='?0' or @id='?1'"; size 0 replaces the marker with nothing.
			for(int i=0; i<size; i++)
				sb.Append(i>0 ? " or " : "").Append("@id='?" + i + "'");

			return query.Replace("*id*", sb.ToString());
		}

	}
}

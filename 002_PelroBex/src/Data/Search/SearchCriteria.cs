using System;
using PelroBex.Data.Search.Sql;
using System.Collections;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace PelroBex.Data.Search {
    /// <summary>
    /// Common functionality for all ISearchCriteria implementations.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(SqlSearchCriteria))]
    public abstract class SearchCriteria {

		#region Variables

		/// <summary>
		/// The default number of rows on a page.
		/// </summary>
		public const int DEFAULT_ROWS_PER_PAGE = 20;
		/// <summary>
		/// The default number of results before pagination.
		/// </summary>
		public const int DEFAULT_MAX_RESULTS_PER_PAGE = 100;
		/// <summary>
        /// How many bytes should we assume each term takes on average.
		/// </summary>
		public const int AVERAGE_TERM_BYTES = 10;

		/// <summary>
		/// An identifier for search criterias.
		/// </summary>
		protected string mName;

		/// <summary>
		/// Terms to use in the check constraint.
		/// </summary>
		public SearchTerm[] mTerms = new SearchTerm[0];

		/// <summary>
		/// Terms to use in the order by clause.
		/// </summary>
		public SearchTerm[] mWeightedTerms = new SearchTerm[0];

		/// <summary>
        /// The number of results to be returned for each page.
		/// </summary>
		public int mResultsPerPage = DEFAULT_ROWS_PER_PAGE;

		/// <summary>
        /// The page requested from result set.
		/// </summary>
		public int mPageNumber = 1;

		/// <summary>
		/// A serialisation of the completed search agent.
		/// </summary>
		protected string mCachedSerialisation = null;

		/// <summary>
		/// Descriptors of the dependencies of this criteria.
		/// </summary>
		public string[] mDependencies = new string[0];

        #endregion

		#region Construction

		/// <summary>
		/// Create an empty search criteria.
		/// </summary>
		public SearchCriteria() {
		}

		/// <summary>
		/// Create a search criteria for the given broker.
		/// </summary>
		/// <param name="broker">The broker with which this criteria is associated.</param>
		public SearchCriteria(CachingBroker broker) {
		}

		/// <summary>
		/// Create a named search criteria for the given broker.
		/// </summary>
		/// <param name="broker">The broker with which this criteria is associated.</param>
		/// <param name="dmlName">The name of the criteria.</param>
		public SearchCriteria(CachingBroker broker, string dmlName) {
			mName = dmlName;
		}

		/// <summary>
		/// Factory method that returns search criteria specialised for the place it's used.
		/// </summary>
		/// <param name="broker">The broker with which this criteria is associated.</param>
		/// <param name="name">The criterion that we need a given search criteria for. That the SearchCriteria identified in the factory actions with a -X matches the criterion specified.</param>
		/// <returns>The search criteria requested.</returns>
		public static SearchCriteria GetSearchCriteria(CachingBroker broker, string name) {
			// Type.GetType is called with throwOnError true, so a type name in the broker's
			// factory configuration that does not resolve throws here rather than returning null.
			System.Type type = System.Type.GetType(broker.FactoryConfiguration.SearchCriteria, true);
			// A null name selects the concrete type's public (broker) constructor, and any other
			// name selects its (broker, name) constructor, so the configured type must declare
			// whichever one is used.
			if (name == null)
				return (SearchCriteria) type.InvokeMember("", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.CreateInstance, null, null, new object[] { broker });
			else
				return (SearchCriteria) type.InvokeMember("", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.CreateInstance, null, null, new object[] { broker, name });
		}

		/// <summary>
		/// Factory method that returns search criteria specialised for the place it's used.
		/// </summary>
		/// <param name="broker">The broker with which this criteria is associated.</param>
		/// <returns>The search criteria requested.</returns>
		public static SearchCriteria GetSearchCriteria(CachingBroker broker) {
			return GetSearchCriteria(broker, null);
		}

		/// <summary>
		/// Factory method that returns search criteria specialised for the place it's used. Furthermore, the search term is loaded.
		/// </summary>
		/// <param name="broker">The broker with which this criteria is associated.</param>
		/// <param name="dmlName">The criterion that we need a given search criteria for. That the SearchCriteria identified in the factory actions with a -X matches the criterion specified.</param>
		/// <param name="parameters">Contents of the check constraint, must be the same length as the number of terms.</param>
		/// <returns>The search criteria requested.</returns>
		public static SearchCriteria GetSearchCriteria(CachingBroker broker, string dmlName, params object[] parameters) {
			// Setup.
			SearchCriteria criteria = SearchCriteria.GetSearchCriteria(broker, dmlName);

			// The "tornenia/search" section handler must return an XmlNode, because the result is cast
			// directly.
			XmlNode root = (XmlNode) PelroBex.Util.Settings.AppSettingsHelper.GetSection("tornenia/search");

			// The lookup key joins the broker's class name and the criteria name, e.g.
			// "OrderBroker:List".
			string target = broker.GetType().Name + ":" + criteria.Name;

			// The term and order queries select the same criteria element, matched on both the key
			// and the concrete criteria class name.
			XmlNodeList terms = root.SelectNodes("criteria[@name='" + target + "' and @type='" + criteria.GetType().Name + "']/term");
			XmlNodeList weighted = root.SelectNodes("criteria[@name='" + target + "' and @type='" + criteria.GetType().Name + "']/order");

			// No configured terms together with no values is allowed and yields a criteria with no
			// terms.
			if (terms.Count == 0 && parameters.Length > 0)
				throw new FactoryActionFailureException(target + " (" + broker.Name + ") has no terms.");

			// Only surplus terms fail; values beyond the number of terms are never read.
			if (terms.Count > parameters.Length)
				throw new FactoryActionFailureException(target + " (" + broker.Name + ") not enough values to bind all terms. Expected " + terms.Count + " but got " + parameters.Length + ".");

			// XML term loop.
			int count = 0;
			// A match type name's position in MATCH_TYPES becomes its MatchType value, so that
			// list must follow the enum's order.
			ArrayList sorted_types = new ArrayList(SearchTerm.MATCH_TYPES); 
			foreach(XmlNode node in terms) {
				// Unbox values.
				string dmlIdentifier = node.Attributes["identifier"].Value;

				int[] orGroup;
				if (node.Attributes["orGroup"] != null) {
					// An orGroup attribute must hold at least two comma-separated integers, and
					// parts after the second are ignored.
					string[] orGroupArray = node.Attributes["orGroup"].Value.Split(',');
					orGroup = new int[] { int.Parse(orGroupArray[0]), int.Parse(orGroupArray[1]) };
				} else {
                    // Without orGroup each term gets its own group keyed by its position, e.g. the
                    // third term gets {0, 2}.
                    orGroup = new int[] { 0, count };
				}

				// Match type
				MatchType type;
				if (node.Attributes["matchtype"] != null)
					type = (MatchType) sorted_types.IndexOf(node.Attributes["matchtype"].Value);
				else
					type = MatchType.StrictEquality;

				// Create the term.
				if (parameters[count] is Array) {
					// An array value expands into one term per element, all sharing the
					// identifier, match type and group, and an empty array adds no term.
					foreach (object value in (Array) parameters[count]) {
						criteria.Add(CreateTerm(criteria, dmlIdentifier, value, type, orGroup));
					}
				}
				else
					criteria.Add(CreateTerm(criteria, dmlIdentifier, parameters[count], type, orGroup));

				// The count advances once per configured term, not per expanded element, which
				// keeps each parameter aligned with its term node.
				count++;
			}

			// XML Order loop.
			ArrayList weightedTerms = new ArrayList();

			// Order weights start at 1 and follow document order.
			count = 1;
			foreach(XmlNode weight in weighted) {
				weightedTerms.Add(new SearchTerm(
					weight.Attributes["identifier"].Value, // Identifier in DML
					true,
					count++
				));
			}

			// This replaces the weighting that Add built from the terms, so the configured order
			// terms always win, and no order nodes leaves the weighting empty.
			criteria.mWeightedTerms = (SearchTerm[]) weightedTerms.ToArray(typeof(SearchTerm));

			return criteria;
		}

		/// <summary>
		/// SQL criteria receive an enum as its integer value, and other criteria receive its
		/// lower-case name.
		/// </summary>
		protected static SearchTerm CreateTerm(SearchCriteria criteria, string identifier, object value, MatchType matchType, int[] orGroup) {
			// Enum handling
			if (value is Enum) {
				// SQL workaround for enums.
				if (criteria is SqlSearchCriteria)
					return new SearchTerm(identifier, (int) value, matchType, orGroup);
				else
					return new SearchTerm(identifier, value.ToString().ToLower(), matchType, orGroup);
			}
			else
				return new SearchTerm(identifier, value, matchType, orGroup);
		}

		#endregion

        #region Operations

		/// <summary>
        /// What should we use as a deliminator?
		/// </summary>
		/// <returns>The delimiter between term values; null indicates an empty search.</returns>
		public abstract string GetTermsAsDelimiter();

		/// <summary>
		/// Get the terms as a weighting string.
		/// </summary>
		/// <returns>A weighting string e.g. "1 + 2 + 5 + 3 + 4".</returns>
		public abstract string GetTermsAsWeight();

		/// <summary>
		/// Add a search term.
		/// </summary>
		/// <param name="term">The term to be appended.</param>
		public void Add(SearchTerm term) {
			// Validate - pass through if nothing should change.
			if ((term.NormalisedValue == null) 
				&& (term.GetTermAsWeight(0) == null)
				)
				return;

			// Get and count terms.
			ArrayList terms = new ArrayList();
			// The arrays are rebuilt rather than grown, so a reference taken earlier from GetTerms
			// keeps the old contents.
			terms.AddRange(mTerms);
			terms.Add(term);

			mTerms = new SearchTerm[terms.Count];
			terms.CopyTo(mTerms, 0);

			// Update the weighting.
			int weightedTermCount = 0;
			// Keys are insertion positions, and the resulting order is whatever
			// WeightedTermComparer imposes on them.
			SortedList sortedList = new SortedList(new WeightedTermComparer());

			foreach (SearchTerm weightedTerm in mTerms)
				sortedList.Add(weightedTermCount++, weightedTerm);

			mWeightedTerms = new SearchTerm[terms.Count];
			sortedList.Values.CopyTo(mWeightedTerms, 0);

			// Remove cache.
			mCachedSerialisation = null;
		}

		/// <summary>
		/// Remove all search terms.
		/// </summary>
		public void Clear() {
			// The cache is dropped as well, so the description matches the emptied terms.
			mTerms = new SearchTerm[0];
			mWeightedTerms = new SearchTerm[0];

			mCachedSerialisation = null;
		}

		/// <summary>
		/// Return a string representation of the criteria.
		/// </summary>
		/// <returns>A string describing the delimiter, terms, weighting, name and dependency descriptors.</returns>
		public override string ToString()
		{
            // Serialise the dependancies and other arrays.
			if (mCachedSerialisation == null) {
				// The description is built once and reused until Add, Clear, Name or
				// DependencyDescriptors resets it. Setting the public fields directly leaves it as
				// built.
				StringBuilder builder = new StringBuilder();
				builder.Append("SearchCriteria with term value delimiter \"");
				builder.Append(this.GetTermsAsDelimiter());
				builder.Append("\", term values are ");

				// Term list.
				int counter = 0;
				foreach (SearchTerm term in mTerms)
					builder.Append(++counter).Append(" is \"")
						.Append(term.Identifier).Append(' ')
						.Append(term.MatchType).Append(' ')
						.Append(term.NormalisedValue).Append("\";");

				// Weighting.
				builder.Append(", term weight is \"");
				builder.Append(this.GetTermsAsWeight());

				builder.Append("\", name \"");
                builder.Append(mName);

				builder.Append("\", dependancy descriptors are {");

				foreach (string dependancy in mDependencies)
					builder.Append('"').Append(dependancy).Append("\", ");

				builder.Append("}.");

				mCachedSerialisation = builder.ToString();
			}

			return mCachedSerialisation;
		}

		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			// Equality compares descriptions, so paging does not affect it, and any object with an
			// identical ToString text counts as equal.
			return obj != null && this.ToString().Equals(obj.ToString());
		}

		/// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing alogorithms and data structures like a hash table.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			// A constant value keeps equal criteria on equal hash codes whatever their
			// descriptions.
			return 0;
		}

		/// <summary>
		/// Get all of the terms as search terms.
		/// </summary>
		/// <returns>An array of terms.</returns>
		public SearchTerm[] GetTerms() {
			// This is the internal array itself, not a copy.
			return mTerms;
		}

		#endregion

		#region Accessors

		/// <summary>
		/// An indication of how to name SearchCriteria. This allows event handlers to inspec the value of this criteria in a strongly typed manner. For lists, this is usually the impact method name.
		/// </summary>
		public string Name {
			get { return mName; }
			set { mName = value; mCachedSerialisation = null; }
		}

		/// <summary>
		/// Accessor for the number of items to display on each page.
		/// </summary>
		/// <returns></returns>
		public int GetResultsPerPage() {
			return mResultsPerPage;
		}

        /// <summary>
        /// Mutator for the number of items per page of results.
        /// </summary>
        /// <param name="results_per_page"></param>
        public void SetResultsPerPage(int results_per_page) {
            // The value is stored as given, without any range check.
            mResultsPerPage = results_per_page;
        }

        /// <summary>
        /// Accessor for the current page number.
        /// </summary>
        /// <returns></returns>
		public int GetPageNumber() {
			return mPageNumber;
		}

		/// <summary>
		/// Mutator for the page number currently being displayed.
		/// </summary>
		/// <param name="pageNumber"></param>
		public void SetPageNumber(int pageNumber) {
			// The value is stored as given, and Equals and ToString ignore it.
			mPageNumber = pageNumber;
		}

		/// <summary>
        /// Is this an empty search criteria?
		/// </summary>
        /// <returns></returns>
		public bool IsEmptySearch() {
			// A subclass can report an empty search through a null delimiter even when terms
			// exist.
			return (mTerms.Length == 0) || (GetTermsAsDelimiter() == null);
		}

		/// <summary>
		/// Assess whether a term with the specified name is stored.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns></returns>
		public bool ContainsTermByIdentifier(string identifier) {
			// The identifier must not be null, and matching is case-sensitive.
			foreach (SearchTerm term in this.mTerms)
				if (identifier.Equals(term.Identifier)) return true;

			return false;
		}

		/// <summary>
		/// These descriptors appear in ToString and therefore take part in Equals.
		/// </summary>
		public string[] DependencyDescriptors {
			get {return this.mDependencies;}
			set {mDependencies = value; mCachedSerialisation = null;}
		}

		#endregion
    }
}

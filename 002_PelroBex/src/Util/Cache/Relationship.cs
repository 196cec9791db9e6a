using System;
using System.Collections.Generic;

using PelroBex.Data.Search;


namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Derived from ObjectCacheRelationship UML.
	/// </summary>
	[Serializable]
	public class Relationship
	{
		/// <summary>Constructs an empty relationship.</summary>
		/// <returns>A Relationship with no relations or modification times and no search criteria.</returns>
		public static Relationship GetEmptyRelationship() {
			// The three arrays are empty rather than null, so Append and Exclude can iterate them
			// without null checks; the search criteria stays null.
			return new Relationship(null,new long[0],new short[0],new DateTime[0]);
		}

		/// <summary>Default constructor.</summary>
		public Relationship() {}

		/// <summary>Convenience constructor; fine-grained constructor intended.</summary>
		/// <param name="searchCriteria">Corresponding search criteria.</param>
		/// <param name="relations">Ids of occurances derived from the above.</param>
		/// <param name="relevance">Corresponding relevance of occurances.</param>
		/// <param name="modified">Corresponding last modification times of occurances.</param>
		public Relationship(SearchCriteria searchCriteria,long[] relations,short[] relevance,DateTime[] modified) {
			// The arrays are stored, not copied, so later changes through the caller's references
			// show up here. Relations, Relevance and Modified are parallel and must have equal
			// lengths.
			mSearchCriteria = searchCriteria;
			mRelations = relations;
			mRelevance = relevance;
			mModified = modified;
		}

		/// <summary>Gets or sets the corresponding search criteria.</summary>
		public SearchCriteria SearchCriteria {
			get {return mSearchCriteria;}
			set {mSearchCriteria = value;}
		}
		/// <summary>Gets or sets the occurances.</summary>
		public long[] Relations {
			get {return mRelations;}
			set {mRelations = value;}
		}
		/// <summary>Gets or sets the relevence of occurances.</summary>
		public short[] Relevance {
			get {return mRelevance;}
			set {mRelevance = value;}
		}
		/// <summary>
		/// Gets or sets the modification times of occurances.
		/// Not used. Previous idea was that, within a time frame, subsequent relationship being identified.
		/// Can be referenced to prove or disprove recent database interaction.
		/// </summary>
		public DateTime[] Modified {
			get {return mModified;}
			set {mModified = value;}
		}
		/// <summary>
		/// Gets or sets whether the relationship was recently fetched (that is to say, has not gone through additional operations.)
		/// Then suppose you call another function on the relationship, that may invalidate or at least change it, you use
		/// this property to test whether the relationship may or may not have accumulated changes independant to that one particular
		/// function. This is solely used to produce the most efficient last-second per-user relationship caching.
		/// </summary>
		public bool Fresh {
			get {return mFresh;}
			set {mFresh = value;}
		}

		/// <summary>
		/// Appends itself against the array specified, without reordering.
		/// Note that this is effectively the same as merging relationships, and that the
		/// NEW relationship's relevance and last-modified times are used in the case of duplication.
		/// </summary>
		/// <param name="ids">List of ids to append</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Append(Relationship)"/>
		/// <seealso cref="Append(Relationship[])"/>
		public Relationship Append(long[] ids) {
			// Bare ids get zero relevance and DateTime.MinValue times, which is harmless because
			// existing ids are never overwritten.
			return Append(new Relationship(null,ids,new short[ids.Length],new DateTime[ids.Length]));
		}

		/// <summary>
		/// Appends itself against the array specified, without reordering.
		/// Note that this is effectively the same as merging relationships, and that the
		/// NEW relationship's relevance and last-modified times are used in the case of duplication.
		/// </summary>
		/// <param name="relationship">Relationship to append</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Append(long[])"/>
		/// <seealso cref="Append(Relationship[])"/>
		public Relationship Append(Relationship relationship) {
			return Append(new Relationship[]{relationship});
		}

		/// <summary>
		/// Appends itself against the array specified, without reordering.
		/// Note that this is effectively the same as merging relationships, and that the
		/// NEW relationships' relevance and last-modified times are used in the case of duplication.
		/// </summary>
		/// <param name="relationships">Relationships to append</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Append(long[])"/>
		/// <seealso cref="Append(Relationship)"/>
		public Relationship Append(Relationship[] relationships) {
			// Prepare to add all
			IList<long> list = new List<long>(); IList<short> relevance = new List<short>(); IList<DateTime> modified = new List<DateTime>();
			// Base relationship
			int i = 0;
			// Every base entry is kept in order, including any duplicates already present in this
			// relationship.
			for (;i<Relations.Length;i++) {
				list.Add(           Relations[i]);
				relevance.Add(      Relevance[i]);
				modified.Add(       Modified[i]);
			}
			// In a second, to prevent dupes
			foreach (Relationship relationship in relationships) {
				// Each appended relationship must have Relevance and Modified at least as long as
				// Relations, or indexing throws.
				for (i=0;i<relationship.Relations.Length;i++) {
					// A linear Contains on the list makes merging quadratic. An id already present
					// keeps the relevance and modified time it came with, so the first occurrence
					// wins.
					if (!list.Contains(   relationship.Relations[i])) {
						list.Add(             relationship.Relations[i]);
						relevance.Add(        relationship.Relevance[i]);
						modified.Add(         relationship.Modified[i]);
					}
				}
			}

			// Finally, merge it all up
			long[] relations = new long[list.Count];
			short[] revelances = new short[list.Count];
			DateTime[] modifieds = new DateTime[modified.Count];
			list.CopyTo(relations,0);
			relevance.CopyTo(revelances,0);
			modified.CopyTo(modifieds,0);

			// The result is a new instance with this criteria, and Fresh resets to true because a
			// new object is created; this instance is left unchanged.
			return new Relationship(SearchCriteria,relations,revelances,modifieds);
		}

		/// <summary>
		/// Excludes the array specified from itself, without reordering.
		/// Note that this is not the same as diffing a relationship.
		/// No merging takes place, the relevance and last-modified times belong to the original relationship.
		/// </summary>
		/// <param name="relationship">Relationship object to exclude.</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Exclude(Relationship[])"/>
		/// <seealso cref="Exclude(long[])"/>
		public Relationship Exclude(Relationship relationship) {
			return Exclude(new Relationship[]{relationship});
		}

		/// <summary>
		/// Excludes the array specified from itself, without reordering.
		/// Note that this is not the same as diffing a relationship.
		/// No merging takes place, the relevance and last-modified times belong to the original relationship.
		/// </summary>
		/// <param name="ids">Ids to exclude from itself.</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Exclude(Relationship)"/>
		/// <seealso cref="Exclude(Relationship[])"/>
		public Relationship Exclude(long[] ids) {
			// Only the ids matter for exclusion, so the relevance and time arrays are just
			// zero-filled to satisfy the constructor.
			return Exclude(new Relationship(null,ids,new short[ids.Length],new DateTime[ids.Length]));
		}

		/// <summary>
		/// Excludes the array specified from itself, without reordering.
		/// Note that this is not the same as diffing a relationship.
		/// No merging takes place, the relevance and last-modified times belong to the original relationship.
		/// </summary>
		/// <param name="relationships">List of relationships from which to exclude</param>
		/// <returns>Normalised relationship</returns>
		/// <seealso cref="Exclude(long[])"/>
		/// <seealso cref="Exclude(Relationship)"/>
		public Relationship Exclude(Relationship[] relationships) {
			IList<long> list = new List<long>(); IList<short> relevance = new List<short>(); IList<DateTime> modified = new List<DateTime>();
			for (int i=0;i<Relations.Length;i++) {
				bool exclude = false;
				foreach (Relationship r in relationships)
					if (Array.IndexOf(r.Relations,Relations[i])>-1) { // Attention: long
						exclude=true;
						break;
					}
				// Kept entries keep their original relevance and modified time, and their relative
				// order is preserved.
				if (!exclude) {
					list.Add(       Relations[i]);
					relevance.Add(  Relevance[i]);
					modified.Add(   Modified[i]);
				}
			}

			long[] relations = new long[list.Count];
			short[] revelances = new short[list.Count];
			DateTime[] modifieds = new DateTime[modified.Count];
			list.CopyTo(relations,0);
			relevance.CopyTo(revelances,0);
			modified.CopyTo(modifieds,0);

			// If every id is excluded the result has empty arrays, not null ones.
			return new Relationship(SearchCriteria,relations,revelances,modifieds);
		}

		#region Fields
		protected SearchCriteria mSearchCriteria;
		protected long[] mRelations;
		protected short[] mRelevance;
		protected DateTime[] mModified;
		/// <summary>
		/// New instances, including every result of Append and Exclude, start out fresh.
		/// </summary>
		protected bool mFresh = true;
		#endregion
	}
}

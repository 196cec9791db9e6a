using System;

namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Class that converts a relationship into a PIR- or SAO-
	/// compatible form.
	/// </summary>
	public class RelationshipPager
	{
		/// <summary>
		/// Counts the number of pages in a collection, given a
		/// specific page size. Always return at least one page.
		/// </summary>
		/// <param name="relationship">The relationship containing the
		/// items intended for pagination
		/// </param>
		/// <param name="pageSize">The maximum number of items per page
		/// </param>
		/// <returns>The number of pages needed to hold all items</returns>
		public static int CountPages(Relationship relationship, int pageSize)
		{
			// The division rounds up, so a partial last page counts as a page. For example, 25
			// items with size 10 give 3 pages. An empty relationship still gives 1 page. A
			// pageSize of zero throws DivideByZeroException.
			int pages = relationship.Relations.Length / pageSize;
            if (relationship.Relations.Length % pageSize > 0)
                pages++;
			if (pages < 1)
				return 1;
			return pages;
		}
		
		/// <summary>
		/// Paginates a relationship based on a page number, if the requested
		/// page is out-of-bounds, a RelationshipPagingException is thrown
		/// </summary>
		/// <param name="relationship">A relationship to be paginated</param>
		/// <param name="pageSize">The items per page of the PaginatedRelationship</param>
		/// <param name="pageNo">The requested page number</param>
		/// <returns>A PaginatedRelationship bounded by the items on the page and
		/// includes no more than pageSize of them</returns>
		public static Relationship PageRelationship(Relationship relationship, int pageSize, int pageNo)
		{
			// Page numbers start at 1. Because CountPages never returns less than 1, page 1 of an
			// empty relationship is valid and yields empty arrays.
			if (pageNo < 1 || pageNo > CountPages(relationship, pageSize))
				throw new RelationshipPagingException("Invalid page specified: " + pageNo + ".");
			
			int start = pageSize*(pageNo - 1);
			int end = start + pageSize;
			// The last page is clipped. For example, 25 items, size 10 and page 3 give start 20
			// and end 25.
			if (end > relationship.Relations.Length)
				end = relationship.Relations.Length;
			
			long[] relations = new long[end - start];
			short[] relevance = new short[end - start];
            DateTime[] modified = new DateTime[end - start];
			// Relations, Relevance and Modified are read with the same start and length, so they
			// must be parallel arrays at least as long as Relations.
			Array.Copy(relationship.Relations, start, relations, 0, relations.Length);
			Array.Copy(relationship.Relevance, start, relevance, 0, relevance.Length);
            Array.Copy(relationship.Modified, start, modified, 0, relations.Length);
			
			return new Relationship(relationship.SearchCriteria, relations, relevance, modified);
		}
	}
}

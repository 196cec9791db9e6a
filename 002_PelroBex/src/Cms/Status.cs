namespace PelroBex.Cms
{
	/// <summary>
	/// The numbers are explicit, so reordering the members leaves each value's meaning unchanged.
	/// </summary>
	public enum Status : int
	{
		/// <summary>
		/// This version of the item is the live version as it appears in a template
		/// </summary>
		Live = 0,

		/// <summary>
		/// This version of the item is ready to replace the live version, after someone with appropriate permissions completes a workflow
		/// </summary>
		AwaitingSignoff = 1,

		/// <summary>
		/// This version of the item is in draft form, to be modified by someone participating in the workflow
		/// </summary>
		Draft = 2,

		/// <summary>
		/// This version of the item has been deleted, but is retained as a historical record
		/// </summary>
		Deleted = 3,

		/// <summary>
		/// This version of the item has been archived, but is retained as a historical record
		/// </summary>
		Archived = 4
	}
}

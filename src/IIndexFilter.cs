namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// This interface determines whether the document should be included
	/// in the search results.
	/// </summary>
	public interface IIndexFilter {
		/// <summary>
		/// Applies the specified documents.
		/// </summary>
		/// <param name="documents">The documents.</param>
		/// <returns></returns>
		SearchDocuments Apply(SearchCriteria criteria, SearchDocuments documents);
	}
}

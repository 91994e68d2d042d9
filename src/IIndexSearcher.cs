namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Refresh should make later Search calls see index changes made since the searcher opened.
	/// </summary>
	public interface IIndexSearcher {
		/// <summary>
		/// Searches the specified criteria.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns></returns>
		SearchDocuments Search(SearchCriteria criteria);
		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		void Refresh();
	}
}

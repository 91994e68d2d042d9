namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// The filter manager runs once per search over the combined results, and its return value is
	/// what the caller receives.
	/// </summary>
	public interface IFilterManager {
		/// <summary>
		/// Applies the specified documents.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <param name="document">The documents.</param>
		/// <returns></returns>
		SearchDocuments Apply(SearchCriteria criteria, SearchDocuments document);
	}
}

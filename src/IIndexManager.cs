namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Managers are created once per id and kept for the life of the SearchService. Create, Refresh
	/// or Exists is chosen by the configured behaviour.
	/// </summary>
	public interface IIndexManager {
		/// <summary>
		/// Creates this instance.
		/// </summary>
		void Create();

		/// <summary>
		/// Deletes the search items.
		/// </summary>
		void Delete();
		/// <summary>
		/// Searches the values in the criteria.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns></returns>
		SearchDocuments Search(SearchCriteria criteria);
		/// <summary>
		/// Determines whether indexes already exist or not.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if Exists; otherwise, <c>false</c>.
		/// </returns>
		bool Exists();

		/// <summary>
		/// Refreshes the specified refresh rate.
		/// </summary>
		/// <param name="refreshRate">The refresh rate.</param>
		void Refresh(double refreshRate);

		string Id {
			get;
		}
	}
}

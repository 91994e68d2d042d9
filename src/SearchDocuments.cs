using System.Collections.Generic;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Gets a list of Search Documents.
	/// 
	/// If there are a lot of indexes / source records this may get a large list.  To keep the overall size
	/// a manageable portion attempt to have a few specific indexes.
	/// </summary>
	public class SearchDocuments {
		/// <summary>
		/// Gets or sets the total matches.
		/// </summary>
		/// <value>The total matches.</value>
		public int TotalMatches {
			get; set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [complete list].
		/// </summary>
		/// <value><c>true</c> if [complete list]; otherwise, <c>false</c>.</value>
		public bool IsCompleteList {
			get; set;
		}
		private IList<SearchDocument> _docs = new List<SearchDocument>();

		/// <summary>
		/// Gets the search documents.
		/// </summary>
		/// <value>The documents.</value>
		public IEnumerable<SearchDocument> Documents {
			get {
				return _docs;
			}
		}

		/// <summary>
		/// Adds the specified document.
		/// </summary>
		/// <param name="doc">The doc.</param>
		public void Add(SearchDocument doc) {
			_docs.Add(doc);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear() {
			// A new list is assigned, so an enumeration taken earlier from Documents keeps the old
			// contents.
			_docs = new List<SearchDocument>();
		}
		/// <summary>
		/// Removes the specified document.
		/// </summary>
		/// <param name="doc">The doc.</param>
		public void Remove(SearchDocument doc) {
			// Removal uses SearchDocument.Equals, so the first entry-equal document goes, not
			// necessarily the same instance.
			_docs.Remove(doc);
		}
	}
}

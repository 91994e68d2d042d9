using System.Linq;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Stores the interface that a builder must implement
	/// </summary>
	public interface IIndexBuilder {
		#region Properties
		/// <summary>
		/// Gets the size of the batch.
		/// </summary>
		/// <value>The size of the batch.</value>
		int BatchSize {
			get;
		}
		#endregion

		#region Methods
		/// <summary>
		/// This is used when this data source is being pulled from an area that can 'page'
		/// </summary>
		/// <param name="documents">The documents of the next batch.</param>
		/// <returns></returns>
		bool CreateNextBatch(out SearchDocuments documents);

		/// <summary>
		/// Initializes the specified configuration.
		/// </summary>
		/// <param name="config">The configuration for the indexing.</param>
		/// <param name="configManager">The configuration manager.</param>
		/// <param name="id">The id of the index manager.</param>
		void Initialize(IIndexConfigNode config, IConfigManager configManager, string id);
		#endregion
	}
}

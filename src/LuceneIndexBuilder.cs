using System;
using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.Business;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// This class is used to build the AutoComplete Indexes
	/// </summary>
	public class LuceneIndexBuilder : IIndexBuilder {
		#region Private Members
		private IBaseComponentConfigElement _config;
		private IComponentCollection _collection;
		private string _providerName = string.Empty;
		private string _username = string.Empty;
		private string _id = string.Empty;
		#endregion

		public int BatchSize {
			// _config is only set by Initialize, so reading this before then throws.
			get { return _config.BatchSize; }
		}

		/// <summary>
		/// Gets a new instance of a User.
		/// </summary>
		/// <returns>New instance of a Welririx Component</returns>
		private AccessControl.IAccessUser GetUser() {
			Data.CDBProvider provider;
			ServerApplication.GetProvider(_providerName, out provider);
			AccessControl.IAccessUser user;
			ServerApplication.NewUserComponent(provider, out user);
			user.UserName = _username;
			// Assert is applied to the load result, so a user that cannot be loaded stops the
			// batch before any collection is created.
			user.Load().Assert();
			return user;
		}

		/// <summary>
		/// This will perform a read-forward-only and create the next batch.
		/// It is up to the caller of this method to address if work should be performed.
		/// </summary>
		/// <param name="results">This gets populated with the contents of the next batch</param>
		/// <returns>Indicates whether there are more batches to run</returns>
		public bool CreateNextBatch(out SearchDocuments results) {
			try {
				if (!ServerApplication.IsInitialized)
					throw new InvalidOperationException("ServerApplication must be initialized before creating a Component Index");

				results = new SearchDocuments();

				// BindMoniker, when set, overrides the manager id as the component name used to
				// build the "<moniker>Collection".
				var moniker = _id;
				var componentConfig = _config as ComponentConfigElement;
				if (componentConfig != null && !string.IsNullOrEmpty(componentConfig.BindMoniker))
					moniker = componentConfig.BindMoniker;

				//Create the Collection
				if (_collection == null) {
					var user = this.GetUser();
					user.GetProvider().OpenConnection();
					try {
						_collection = (IComponentCollection)ServerApplication.NewComponent(moniker + "Collection", user);
						// Each page holds at most BatchSize records.
						_collection.MaxRecords = BatchSize;
						_collection.BatchFlags = ComponentBatchFlags.None;
						// An unlicensed collection is never loaded or paged, and it produces an empty
						// batch.
						if (_collection.IsLicensed) {
							_collection.Load(false).Assert();
						}
					} catch {
						// A collection that could not be made or loaded goes with its connection, so
						// the next build starts afresh.
						user.GetProvider().CloseConnection();
						_collection = null;
						throw;
					}
				} else if (_collection.IsLicensed) {
					_collection.PageNext();
				}
				if (_collection.IsLicensed) {
					//Get the indexes that need to be created.
					var indexes = _config.GetIndexes();
					for (int index = 0; index < _collection.List.Count; index++) {
						IComponent component = _collection[index];
						//If the Component is a Null Record (such as the last item on the 'Paging Stack') attempt to ignore it.
						if (component.IsNullRec)
							continue;
						SearchDocument document = new SearchDocument();
						//Create the document
						foreach (string indexName in indexes) {
							// Every configured index name becomes an entry key. A property that
							// returns null throws here and fails the batch.
							document.Entries.Add(indexName, component.GetProperty(indexName).ToString());
						}

						results.Add(document);

						//Recover memory.
						component.Children.Clear();
						component.Dispose();
						component = null;
					}
				}

				// An unknown HasMoreRecords counts as finished.
				bool hasNext = _collection.HasMoreRecords.HasValue ? _collection.HasMoreRecords.Value : false;
				if (!hasNext) {
					//If there are no more records then we can close the provider (if we have one
					_collection.UserInfo.GetProvider().CloseConnection();
					_collection.Dispose();
					_collection = null;
				}
				return hasNext;
			} catch (Exception ex) {
				ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.SeverityCritical, ex));
				throw;
			}
		}

		/// <summary>
		/// Initializes the specified configuration.
		/// </summary>
		/// <param name="config">The configuration for the indexing.</param>
		/// <param name="configManager">The configuration manager.</param>
		/// <param name="id">This is the id of the IndexManager object this object will belong to.</param>
		public void Initialize(IIndexConfigNode config, IConfigManager configManager, string id) {
			var node = config as IBaseComponentConfigElement;
			if (node == null) {
				throw new ArgumentException("The configuration must be a IBaseComponentConfigElement");
			}
			_config = node;

			//Get a copy of the ProviderName
			_providerName = configManager.User.GetProvider().Name;
			_username = configManager.User.UserName;
			_id = id;
		}
	}
}

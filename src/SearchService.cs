using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using System.Threading;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Performs all the relevant searching
	/// </summary>
	public class SearchService {
		private IConfigManager _configManager;

		private IDictionary<string, IIndexManager> _managers = new ConcurrentDictionary<string, IIndexManager>();

		/// <summary>
		/// Stores the behavior that will be performed on the indexes.
		/// </summary>
		private IndexBehavior _behavior;
		/// <summary>
		/// Initializes a new instance of the <see cref="SearchService"/> class.
		/// </summary>
		/// <param name="configManager">The config manager.</param>
		/// <param name="indexes">The indexes.</param>
		/// <param name="behavior">the action to perform on the index manager</param>
		public SearchService(IConfigManager configManager, IEnumerable<IIndexConfigNode> indexes, IndexBehavior behavior) {
			try {
				_behavior = behavior;
				_configManager = configManager;
				if (indexes != null) {
					foreach (var node in indexes) {
						// Under the Create behaviour every configured index is built here, inside
						// the constructor. A failure is logged as fatal and stops construction.
						this.GetManager(node, node.Id);
					}
				}
			} catch (Exception e) {
				ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.SeverityFatal, e));
				throw;
			}
		}

		/// <summary>
		/// Initializes the index manager via the behavior
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="refreshRate">The refresh rate.</param>
		private void InitializeManager(IIndexManager manager, double refreshRate) {
			switch (_behavior) {
				case (IndexBehavior.Create):
					manager.Create();
					break;
				case (IndexBehavior.Refresh):
					manager.Refresh(refreshRate);
					break;
				case (IndexBehavior.Verify):
					// Verify builds only indexes that do not yet exist. Refresh leaves the
					// decision to the manager and its rate.
					if (!manager.Exists()) {
						manager.Create();
					}
					break;
				default:
					throw new NotImplementedException("The behavior " + _behavior + " has not been implemented.");
			}
		}

		/// <summary>
		/// Gets the search.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public IIndexManager GetManager(string id) {
			var node = _configManager.GetIndexNode(id);
			return GetManager(node, id);
		}

		/// <summary>
		/// Gets the manager.
		/// </summary>
		/// <param name="index">The node.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public IIndexManager GetManager(IIndexConfigNode index, string id) {
			// The unlocked check skips the lock on the common path. The second check under the
			// lock stops two callers from creating the same manager.
			if (!_managers.ContainsKey(id)) {
				bool lockTaken = false;
				try {
					// TryEnter does not wait. When another thread holds the lock, which may last
					// through a full Create, the caller gets ManagerLockedException instead of
					// blocking.
					System.Threading.Monitor.TryEnter(_managers, ref lockTaken);
					if (lockTaken) {
						if (!_managers.ContainsKey(id)) {
							var manager = _configManager.CreateIndexManager(index, id);
							InitializeManager(manager, index.RefreshRate);
							// The manager is stored only after initialization succeeds, so a
							// failed Create is retried on the next request.
							_managers.Add(id, manager);
						}
					} else {
						throw new ManagerLockedException();
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(_managers);
					}
				}
			}
			// This read is not locked; the concurrent dictionary lets it run while another thread
			// adds to it.
			return _managers[id];
		}

		/// <summary>
		/// Searches the specified values.
		/// </summary>
		/// <param name="searchCriteria">The search criteria.</param>
		/// <returns></returns>
		public SearchDocuments Search(SearchCriteria searchCriteria) {
			try {
				var manager = this.GetManager(searchCriteria.Moniker);
				if (manager != null) {
					return manager.Search(searchCriteria);
				}
				ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.SeverityFatal, "Manager was null."));
				throw new NullReferenceException("No index manager has been found for the provided search.");
			} catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException) {
				return new SearchDocuments() { IsCompleteList = true, TotalMatches = 0 };
			} catch (ManagerLockedException) {
				return new SearchDocuments() { IsCompleteList = true, TotalMatches = 0 };
			} catch (Exception e) {
				ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.SeverityFatal, e));
				throw;
			}
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// This is an interface that determines where the configuration information will come from
	/// and who the 'current user' is.
	/// </summary>
	public interface IConfigManager {
		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <value>The user.</value>
		IAccessUser User {
			get;
		}

		/// <summary>
		/// Gets the behavior.
		/// </summary>
		/// <returns></returns>
		IndexBehavior GetBehavior();

		/// <summary>
		/// Gets the index nodes.
		/// </summary>
		/// <returns></returns>
		IEnumerable<IIndexConfigNode> GetEnabledIndexNodes();
		/// <summary>
		/// Gets the index node.
		/// </summary>
		/// <returns></returns>
		IIndexConfigNode GetIndexNode(string id);

		/// <summary>
		/// Creates the index manager.
		/// </summary>
		/// <param name="node">The configuration node that is desired.</param>
		/// <param name="id">This is the id for the new index manager.</param>
		/// <returns></returns>
		IIndexManager CreateIndexManager(IIndexConfigNode node, string id);

		/// <summary>
		/// Creates a new IndexManager object from what was found in the Configuration file.
		/// </summary>
		/// <param name="id">The id of the configuration to look for.</param>
		/// <returns></returns>
		IIndexManager CreateIndexManager(string id);
	}
}

using System.Collections.Generic;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// This stores the information surrounding the values that shall be 
	/// used to search against the indexes.
	/// </summary>
	public class SearchCriteria {
		/// <summary>
		/// Gets or sets the moniker.
		/// </summary>
		/// <value>The moniker.</value>
		public string Moniker {
			get;
			set;
		}

		/// <summary>
		/// Sometimes this is a service instead of a component; this sets the property name.
		/// </summary>
		/// <value>The name of the service.</value>
		public string Property {
			get;
			set;
		}

		/// <summary>
		/// Gets the input values. They should be preformat (capitalize) so that they mirror exactly what is in the index.
		/// </summary>
		/// <value>The input values.</value>
		public IDictionary<string, string> InputValues {
			get {
				return _vals;
			}
		}
		private IDictionary<string, string> _vals = new Dictionary<string, string>();
	}
}

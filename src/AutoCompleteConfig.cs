using System;
using System.Linq;
using System.Xml.Linq;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.Configuration {
	/// <summary>
	/// The AutoComplete configuration, read from an XML file:
	/// &lt;AutoComplete Behavior="Create|Refresh|Verify" IndexFolder="..."&gt;&lt;Components&gt;&lt;Component .../&gt;&lt;/Components&gt;&lt;/AutoComplete&gt;
	/// </summary>
	public class AutoCompleteConfig {
		private readonly AutoCompleteConfigElement _config;

		public AutoCompleteConfig(string fileName) {
			_config = new AutoCompleteConfigElement(XDocument.Load(fileName).Root);
		}

		public AutoCompleteConfigElement Config { get { return _config; } }

		/// <summary>
		/// Gets the component with the given id, or null when there is none.
		/// </summary>
		public ComponentConfigElement GetComponent(string id) {
			return _config.Components.GetAllComponents().FirstOrDefault(x => x.Id == id);
		}
	}

	/// <summary>
	/// The root element of the AutoComplete configuration.
	/// </summary>
	public class AutoCompleteConfigElement {
		private readonly XElement _element;

		public AutoCompleteConfigElement(XElement element) {
			_element = element;
		}

		public IndexBehavior Behavior { get { return (IndexBehavior)Enum.Parse(typeof(IndexBehavior), (string)_element.Attribute("Behavior")); } }
		public string IndexFolder { get { return (string)_element.Attribute("IndexFolder"); } }
		public ComponentConfigElementCollection Components { get { return new ComponentConfigElementCollection(_element.Element("Components")); } }
	}
}

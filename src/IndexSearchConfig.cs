using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welririx.Core.ConfigurationNew.Derived.IndexSearch {
	/// <summary>
	/// What SearchService does with each index when it starts.
	/// </summary>
	public enum IndexBehavior {
		Create,
		Refresh,
		Verify
	}

	/// <summary>
	/// The settings that searching an index needs.
	/// </summary>
	public interface IIndexConfigNode {
		string Id { get; }
		string Query { get; }
		int MaxResults { get; }
		bool EnableFuzzy { get; }
		bool TopSearches { get; }
		bool ZeroFuzzySearch { get; }
		bool ProximitySearch { get; }
		/// <summary>Hours between rebuilds under the Refresh behaviour.</summary>
		double RefreshRate { get; }
		/// <summary>Null when the index has no filters.</summary>
		IFiltersConfigElement Filters { get; }
	}

	/// <summary>
	/// The settings that building an index needs.
	/// </summary>
	public interface IBaseComponentConfigElement : IIndexConfigNode {
		string SearchAnalyzer { get; }
		string IndexAnalyzer { get; }
		string BuilderType { get; }
		int? MergeFactor { get; }
		int? MaxMergeDocs { get; }
		int? MaxBufferedDocs { get; }
		int BatchSize { get; }
		/// <summary>The names of the properties that become a document's entries.</summary>
		IEnumerable<string> GetIndexes();
	}

	public interface IFiltersConfigElement {
		/// <summary>Null when the XML has no ExpiredFilter element.</summary>
		IExpiredFilterConfigElement ExpiredFilter { get; }
		/// <summary>Null when the XML has no AccessFilters element.</summary>
		IAccessFiltersConfigElement AccessFilters { get; }
	}

	public interface IExpiredFilterConfigElement {
		/// <summary>The name of the entry that holds the expiry date.</summary>
		string ExpiredDate { get; }
		/// <summary>The name of the entry that holds the effective date.</summary>
		string EffectiveDate { get; }
	}

	public interface IAccessFiltersConfigElement {
		/// <summary>Access paths such as "Sites/{Site}", whose "{name}" levels a document fills in.</summary>
		IEnumerable<string> GetPaths();
		bool HasItems { get; }
	}

	/// <summary>
	/// One Component element of the AutoComplete configuration, for example
	/// &lt;Component Id="Contact" Query="Name:{Name}*" MaxResults="5" BuilderType="..." SearchAnalyzer="..." IndexAnalyzer="..."&gt;
	/// with Index elements naming its entries and an optional Filters element. An attribute left
	/// out reads as null, or as false and 0 where the value cannot be null.
	/// </summary>
	public class ComponentConfigElement : IBaseComponentConfigElement {
		private readonly XElement _element;

		public ComponentConfigElement(XElement element) {
			_element = element;
		}

		public string Id { get { return (string)_element.Attribute("Id"); } }
		public string Query { get { return (string)_element.Attribute("Query"); } }
		public int MaxResults { get { return (int?)_element.Attribute("MaxResults") ?? 0; } }
		public bool EnableFuzzy { get { return (bool?)_element.Attribute("EnableFuzzy") ?? false; } }
		public bool TopSearches { get { return (bool?)_element.Attribute("TopSearches") ?? false; } }
		public bool ZeroFuzzySearch { get { return (bool?)_element.Attribute("ZeroFuzzySearch") ?? false; } }
		public bool ProximitySearch { get { return (bool?)_element.Attribute("ProximitySearch") ?? false; } }
		public double RefreshRate { get { return (double?)_element.Attribute("RefreshRate") ?? 0; } }
		public bool Disabled { get { return (bool?)_element.Attribute("Disabled") ?? false; } }
		/// <summary>The component whose collection is indexed, when it is not the Id.</summary>
		public string BindMoniker { get { return (string)_element.Attribute("BindMoniker"); } }
		public string SearchAnalyzer { get { return (string)_element.Attribute("SearchAnalyzer"); } }
		public string IndexAnalyzer { get { return (string)_element.Attribute("IndexAnalyzer"); } }
		public string BuilderType { get { return (string)_element.Attribute("BuilderType"); } }
		public int? MergeFactor { get { return (int?)_element.Attribute("MergeFactor"); } }
		public int? MaxMergeDocs { get { return (int?)_element.Attribute("MaxMergeDocs"); } }
		public int? MaxBufferedDocs { get { return (int?)_element.Attribute("MaxBufferedDocs"); } }
		public int BatchSize { get { return (int?)_element.Attribute("BatchSize") ?? 0; } }

		public IFiltersConfigElement Filters {
			get {
				var filters = _element.Element("Filters");
				return filters == null ? null : new FiltersConfigElement(filters);
			}
		}

		public IEnumerable<string> GetIndexes() {
			return _element.Elements("Index").Select(x => x.Value).ToList();
		}
	}

	/// <summary>
	/// The Components element: every Component, of which those not marked Disabled="true" are enabled.
	/// </summary>
	public class ComponentConfigElementCollection {
		private readonly XElement _element;

		public ComponentConfigElementCollection(XElement element) {
			_element = element;
		}

		public IEnumerable<ComponentConfigElement> GetAllComponents() {
			return _element.Elements("Component").Select(x => new ComponentConfigElement(x)).ToList();
		}

		public IEnumerable<ComponentConfigElement> GetAllEnabedComponents() {
			return GetAllComponents().Where(x => !x.Disabled).ToList();
		}
	}

	/// <summary>
	/// &lt;Filters&gt; holding an optional ExpiredFilter and an optional AccessFilters element.
	/// </summary>
	public class FiltersConfigElement : IFiltersConfigElement {
		private readonly XElement _element;

		public FiltersConfigElement(XElement element) {
			_element = element;
		}

		public IExpiredFilterConfigElement ExpiredFilter {
			get {
				var filter = _element.Element("ExpiredFilter");
				return filter == null ? null : new ExpiredFilterConfigElement(filter);
			}
		}

		public IAccessFiltersConfigElement AccessFilters {
			get {
				var filters = _element.Element("AccessFilters");
				return filters == null ? null : new AccessFiltersConfigElement(filters);
			}
		}
	}

	/// <summary>
	/// &lt;ExpiredFilter ExpiredDate="..." EffectiveDate="..." /&gt;
	/// </summary>
	public class ExpiredFilterConfigElement : IExpiredFilterConfigElement {
		private readonly XElement _element;

		public ExpiredFilterConfigElement(XElement element) {
			_element = element;
		}

		public string ExpiredDate { get { return (string)_element.Attribute("ExpiredDate"); } }
		public string EffectiveDate { get { return (string)_element.Attribute("EffectiveDate"); } }
	}

	/// <summary>
	/// &lt;AccessFilters&gt;&lt;Path&gt;Sites/{Site}&lt;/Path&gt;...&lt;/AccessFilters&gt;
	/// </summary>
	public class AccessFiltersConfigElement : IAccessFiltersConfigElement {
		private readonly XElement _element;

		public AccessFiltersConfigElement(XElement element) {
			_element = element;
		}

		public bool HasItems { get { return GetPaths().Any(); } }

		public IEnumerable<string> GetPaths() {
			return _element.Elements("Path").Select(x => x.Value).ToList();
		}
	}
}

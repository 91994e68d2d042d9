using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Search;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// This class wraps up the Lucene search functions.
	/// </summary>
	public class LuceneIndexSearcher : IIndexSearcher {
		#region Private Members

		/// <summary>
		/// This stores the directory that knows the location of the Lucene Index files.
		/// </summary>
		private Directory _location;

		/// <summary>
		/// This stores the filters for the Search Document requests.
		/// </summary>
		private IFilterManager _filters;

		/// <summary>
		/// This is the analyzer that will be used against the index
		/// </summary>
		private Analyzer _analyzer;

		/// <summary>
		/// This is the query template to use against the index 
		/// </summary>
		private string _query;

		/// <summary>
		/// Gets a dictionary of search modifiers within the query string
		/// </summary>
		private IDictionary<string, string> _searchModifier = new Dictionary<string, string>();

		/// <summary>
		/// This is the actual index search object
		/// </summary>
		private IndexSearcher _search;

		/// <summary>
		/// This is the actual Lucene Query Parser
		/// </summary>
		private QueryParser _queryParser;

		/// <summary>
		/// This determines how many SearchDocuments are desired.
		/// </summary>
		private int _maxResults = 3;

		/// <summary>
		/// Gets a value whether only the top results (up to the maximum results) are requested from the index.
		/// </summary>
		private bool _topSearches;

		/// <summary>
		/// Gets a value indicating whether the fuzzy search is only performed when no results were found.
		/// </summary>
		private bool _zeroFuzzySearch;

		/// <summary>
		/// This determines whether Fuzzy Searches are allowed
		/// </summary>
		private bool _useFuzzySearch = true;

		/// <summary>
		/// This determines whether 'Proximity' searches are enabled.
		/// </summary>
		private bool _proximitySearch;

		/// <summary>
		/// This is the document filter that will be used to remove duplicates.
		/// </summary>
		private IIndexFilter _duplicateFilter = new DuplicateFilter();

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LuceneIndexSearcher" /> class.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="config">The configuration node.</param>
		/// <param name="analyzer">The analyzer to be used on the lucene search term</param>
		public LuceneIndexSearcher(Directory location, IFilterManager filters, IIndexConfigNode config, Analyzer analyzer) {
			_location = location;
			_filters = filters;
			_analyzer = analyzer;
			_query = config.Query;
			_maxResults = config.MaxResults;
			_useFuzzySearch = config.EnableFuzzy;
			_topSearches = config.TopSearches;
			_zeroFuzzySearch = config.ZeroFuzzySearch;
			_proximitySearch = config.ProximitySearch;
			// Each placeholder is written as {Key} followed by any non-space suffix, and that
			// suffix becomes the key's modifier. For example, "LastName:{LastName}* AND
			// City:{City}" maps LastName to "*" and City to "". A key that appears twice in the
			// template throws on Add.
			var matches = System.Text.RegularExpressions.Regex.Matches(_query, @"{(.+?)}([^\s]*)");
			foreach (System.Text.RegularExpressions.Match match in matches) {
				var modifier = match.Groups[2].Value;
				this._searchModifier.Add(match.Groups[1].Value, modifier);
				// Once any placeholder in the template already carries a fuzzy "~", the separate
				// fuzzy fallback passes are turned off, overriding config.EnableFuzzy.
				if (modifier.Contains("~")) {
					this._useFuzzySearch = false;
				}
			}

            // An empty default field means every term must name its field, which the template
            // does before each placeholder, as in "LastName:{LastName}*".
            _queryParser = new QueryParser(Lucene.Net.Util.LuceneVersion.LUCENE_48, string.Empty, _analyzer);
		}
		#endregion

		#region IIndexSearcher
		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		public void Refresh() {
			// Before the first Search the searcher is still null, so there is nothing to reopen.
			// The first Search will open the directory directly.
			if (_search != null) {
				var currentReader = _search.IndexReader;
				var newReader = DirectoryReader.OpenIfChanged((DirectoryReader)currentReader);
				// The searcher is rebuilt over the reopened reader so later searches see index
				// changes made since it was opened, and the replaced reader lets go of its files.
				// OpenIfChanged gives null when nothing changed.
				_search = new IndexSearcher(newReader ?? currentReader);
				if (newReader != null) {
					currentReader.Dispose();
				}
			}
		}

		/// <summary>
		/// First attempts to create a query that looks for matching phrase allowing for Proximity searching
		/// Attempts to create a query that looks for matching phrases
		/// Performs another search attempting to create a fuzzy search.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns></returns>
		public SearchDocuments Search(SearchCriteria criteria) {
			try {
				SearchDocuments results = new SearchDocuments();

                // The searcher opens lazily and read-only on first use. A missing index therefore
                // surfaces here as an exception, which is logged and rethrown.
                if (_search == null)
                    _search = new IndexSearcher(DirectoryReader.Open(_location));

				// The passes run in order of precision: proximity (phrases kept whole), then
				// exact, then two fuzzy passes. Each pass is skipped once _maxResults documents
				// have been collected, so earlier passes fill the list first.
				if (_proximitySearch) {
					this.Search(results, criteria, "", true, false, true, false);
				}
				this.Search(results, criteria, "", false, false, false, false);

				if (_useFuzzySearch) {
					// With ZeroFuzzySearch set, fuzzy runs only when the exact passes found
					// nothing. Otherwise it runs whenever the limit has not yet been reached.
					if (_zeroFuzzySearch && results.Documents.Count() == 0 || !_zeroFuzzySearch) {
						//Attempt to run the same queries again only this time allow fuzzy modifier.
						this.Search(results, criteria, "~", true, false, false, true);
						this.Search(results, criteria, "~", true, true, false, true);
					}
				}

				// Filters see the merged and de-duplicated results from all passes.
				return _filters.Apply(criteria, results);
			} catch (Exception ex) {
				ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.SeverityCritical, ex));
				throw;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Search functionality
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="criteria">The criteria.</param>
		/// <param name="modifier">The modifier.</param>
		/// <param name="lastTermReplaced">if set to <c>true</c> [last term].</param>
		/// <param name="proximity">if set to <c>true</c> [proximity].</param>
		/// <param name="replaceWildcardModifier">if set to <c>true</c> [replace wildcard modifier].</param>
		/// <param name="isFuzzySearch">if set to <c>true</c> [is fuzzy search].</param>
		private void Search(SearchDocuments results, SearchCriteria criteria, string modifier, bool replaceWildcardModifier, bool lastTermReplaced, bool proximity, bool isFuzzySearch) {
			int count = results.Documents.Count();
			// The count is checked only before a pass runs. A single pass can still add up to 1000
			// hits, or _maxResults hits with TopSearches, so the total can exceed _maxResults.
			if (count < _maxResults) {
				this.Search(results, this.GetLuceneQuery(criteria, replaceWildcardModifier, modifier, lastTermReplaced, proximity), isFuzzySearch);
				// De-duplication runs after every pass, so documents found by an earlier pass are
				// not repeated by a later, looser one.
				_duplicateFilter.Apply(criteria, results);
			}
		}

		/// <summary>
		/// Performs the search against the Lucene IndexReader via the parsed Search Object and adds
		/// every found document to the results.
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="luceneQuery">The lucene query.</param>
		/// <param name="isFuzzySearch">if set to <c>true</c> [is fuzzy search].</param>
		private void Search(SearchDocuments results, string luceneQuery, bool isFuzzySearch) {
			Lucene.Net.Search.Query qry = _queryParser.Parse(luceneQuery);
			var searcher = _search;
			// Without TopSearches, up to 1000 hits are fetched per pass regardless of _maxResults.
			int size = 1000;
			if (_topSearches) {
				size = _maxResults;
			}

			var docs = searcher.Search(qry, size);
			if (docs.TotalHits > 0) {
				//The field names are taken from the top search item.
				var fields = searcher.Doc(docs.ScoreDocs[0].Doc).Fields.Select(x => x.Name);
				foreach (var scoreDoc in docs.ScoreDocs) {
					var doc = this.GetSearchDocument(searcher.Doc(scoreDoc.Doc), fields);
					doc.IsFuzzyResult = isFuzzySearch;
					results.Add(doc);
				}
			}
		}

		/// <summary>
		/// Gets the search document.
		/// </summary>
		/// <param name="doc">The doc.</param>
		/// <param name="names">The names.</param>
		/// <returns></returns>
		private SearchDocument GetSearchDocument(Document doc, IEnumerable<string> names) {
			SearchDocument searchDocument = new SearchDocument();
			foreach (string name in names) {
				searchDocument.Entries.Add(name, doc.Get(name));
			}
			return searchDocument;
		}

		/// <summary>
		/// Gets the single term query.
		/// </summary>
		/// <param name="term">The term.</param>
		/// <param name="value">The value.</param>
		/// <param name="modifier">The modifier.</param>
		/// <returns></returns>
		private string GetSingleTermQuery(string term, string value, string modifier) {
			// Escaping happens before the quotes and modifier are added, so a user's "*" or "~" is
			// matched literally and only the template's modifier acts as a wildcard or fuzzy
			// operator.
			value = QueryParser.Escape(value);

			//If it has no modifier then it is not using a wildcard; search for the phrase.
			//If there are empty spaces then search for the phrase.
			if (string.IsNullOrEmpty(modifier) || value.Contains(" ")) {
				value = "\"" + value + "\"";
			}
			//Create the term with the value and the modifier; the template names the field
			//(ex. CurrentAddress:{CurrentAddress}* gives CurrentAddress:MAIN*)
			return (value + modifier);
		}

		/// <summary>
		/// Sometime we are searching against a 'phrase', in which case we need to create a group query of all the terms and surround with parentheses.
		/// (ex) InsectoInfoOpenDate:("08" AND "18" AND "2012~ )^4
		/// </summary>
		/// <param name="term">The term.</param>
		/// <param name="phrase">The phrase.</param>
		/// <param name="modifier">The modifier.</param>
		/// <param name="replaceWildcardModifier">if set to <c>true</c> [replace wildcard modifier].</param>
		/// <param name="replacedModifier">The replaced modifier.</param>
		/// <param name="lastTermReplaced">if set to <c>true</c> [last term].</param>
		/// <returns></returns>
		private string GetPhraseQuery(string term, string phrase, string modifier, bool replaceWildcardModifier, string replacedModifier, bool lastTermReplaced) {
			//If the value has a wildcard then we need to create a query in terms of values
			//(ex.  NUMBER:(1 AND 2) This will look for values containing both 1 and 2; we need to pick up the wildcard.

			string[] values = phrase.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var searchItems = new List<string>();

			//Start by initializing wild-card-search to what the user orinally put in.
			var currentModifier = replaceWildcardModifier ? replacedModifier : modifier;
			for (int index = 0; index < values.Length; index++) {
				var strCurrent = values[index];
				// When lastTermReplaced is true, every word keeps the replaced modifier set before
				// the loop.
				if (replaceWildcardModifier && !lastTermReplaced) {
					//If it is a replaced case, the last term keeps the original modifier
					//(ex) Searching (INSPECTOR: ABC DEF) would have input values of (ABC, DEF)
					//and would create the query INSPECTOR:(ABC~ AND DEF*)
					if (index == values.Length - 1) {
						currentModifier = modifier;
					} else {
						currentModifier = replacedModifier;
					}
				}
				searchItems.Add(this.GetSingleTermQuery(term, strCurrent, currentModifier));
			}
			//Create the search string that will search for all values
			return "(" + String.Join(" AND ", searchItems.ToArray()) + ")";
		}

		/// <summary>
		/// Gets the Lucene query.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <param name="replaceWildcardModifier">if set to <c>true</c> [replace wildcard modifier].</param>
		/// <param name="replacedModifier">The replaced modifier.</param>
		/// <param name="lastTermReplaced">if set to <c>true</c> [last term].</param>
		/// <param name="proximity">if set to <c>true</c> [proximity].</param>
		private string GetLuceneQuery(SearchCriteria criteria, bool replaceWildcardModifier, string replacedModifier, bool lastTermReplaced, bool proximity) {
			string query = _query;
			foreach (KeyValuePair<string, string> values in criteria.InputValues) {
				string modifier = string.Empty;
				if (_searchModifier.ContainsKey(values.Key)) {
					modifier = _searchModifier[values.Key];
				}
				// The template text is looked up by the original modifier, while `modifier` may be
				// rewritten below. Mixing them up would leave the placeholder unreplaced.
				var originalModifier = modifier;
				//if we are doing a wild-card search using fuzzy logic then we need to replace
				//(ex) 'LastName: ABC* DEF*' being 'LastName: ABC~ DEF~'
				if (replaceWildcardModifier) {
					// Only "*" is rewritten. For example, "*" with "~" becomes "~", while a
					// modifier of "^2" is left as is.
					modifier = modifier.Replace("*", replacedModifier);
				}

				var val = values.Value.Trim();
				string term = string.Empty;
				//If it is a phrase (has spaces in it) and it has a modifier (wildcard or fuzzy)
				//then we need to tokenize the values.
				if (val.Contains(" ") && !(string.IsNullOrEmpty(modifier)) && !proximity) {
					term = GetPhraseQuery(values.Key, val, originalModifier, replaceWildcardModifier, modifier, lastTermReplaced);
				} else {
					//Just the term search
					term = GetSingleTermQuery(values.Key, val, modifier);
				}
				// A value key that does not occur in the template changes nothing. A placeholder
				// with no input value stays in the query text as-is.
				query = query.Replace("{" + values.Key + "}" + originalModifier, term);
			}

			return query;
		}
		#endregion
	}
}

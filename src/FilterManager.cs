using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// This class will manage all the filters on a given index.
    /// </summary>
    public class FilterManager : IFilterManager
    {
        /// <summary>
        /// The limit runs after all other filters, so the cap counts only documents that passed
        /// them.
        /// </summary>
        private IIndexFilter _limit;

        private List<IIndexFilter> _filters = new List<IIndexFilter>();

        /// <summary>
        /// This method will create a filter manager that can filter out things
        /// in the given index search.
        /// </summary>
        /// <param name="configManager">The configuration manager used to reach other indexes.</param>
        /// <param name="filters">The configuration representing the filters that have been 
        /// set on the index.</param>
        /// <param name="limit">A filter to limit the size of the resultset</param>
        public FilterManager( IConfigManager configManager, IFiltersConfigElement filters, IIndexFilter limit )
        {
            if( filters != null )
            {
                if( filters.ExpiredFilter != null )
                {
                    _filters.Add( new ExpiredFilter( filters.ExpiredFilter ) );
                }

                if( ( filters.AccessFilters != null ) )
                {
                    _filters.Add( new AccessFilter( filters.AccessFilters, configManager ) );
                }
            }

            _limit = limit;
        }

        /// <summary>
        /// This method applies all filters to a set of search documents.
        /// </summary>
        /// <param name="criteria">The criteria used in the creation of the documents.</param>
        /// <param name="document">The search documents to filter.</param>
        /// <returns>The filtered documents.</returns>
        public SearchDocuments Apply( SearchCriteria criteria, SearchDocuments document )
        {
            SearchDocuments docs = document;

            foreach( IIndexFilter filter in _filters )
            {
                docs = filter.Apply( criteria, docs );
            }

            // The count before the limit is kept as TotalMatches. When the limit removed nothing
            // the list is flagged complete.
            int totals = docs.Documents.Count();
            docs = _limit.Apply( criteria, docs );
            if( totals == docs.Documents.Count() )
            {
                docs.IsCompleteList = true;
            }
            docs.TotalMatches = totals;

            return docs;
        }
    }
}

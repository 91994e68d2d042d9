using System;
using System.Linq;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// This class will restrict the size of the document collection based on 
    /// the max results configuration value.
    /// </summary>
    public class LimitResultSetFilter : IIndexFilter
    {
        /// <summary>
        /// A limit of 0 or less keeps no documents once there are any.
        /// </summary>
        private readonly int _maxResults = 5;
        public LimitResultSetFilter( int maxResults )
        {
            _maxResults = maxResults;
        }

        public SearchDocuments Apply( SearchCriteria criteria, SearchDocuments documents )
        {
            var count = documents.Documents.Count();
            if( count <= _maxResults )
            {
                return documents;
            }

            SearchDocuments result = new SearchDocuments();
            for( int i = 0; i < _maxResults; i++ )
            {
                // ElementAt re-enumerates from the start each time, so this costs quadratic time
                // on sequences that are not lists.
                result.Add( documents.Documents.ElementAt( i ) );
            }

            return result;
        }
    }
}

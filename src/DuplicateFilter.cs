/*
 * Removes repeated documents by SearchDocument equality; counts are compared first, so a
 * collection without duplicates is returned unchanged rather than cleared and refilled.
 */
using System;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using System.Linq;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// The duplicate filter will remove any duplicate documents from the search.
    /// </summary>
    public class DuplicateFilter : IIndexFilter
    {



        public SearchDocuments Apply( SearchCriteria criteria, SearchDocuments documents )
        {
            var distinct = documents.Documents.Distinct();
            if( documents.Documents.Count() != distinct.Count() )
            {
                documents.Clear();
                foreach( var doc in distinct )
                {
                    documents.Add( doc );
                }
            }

            return documents;
        }
    }
}

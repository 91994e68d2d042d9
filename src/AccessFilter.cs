/*
 * Drops search results whose access path, once filled in from the result's own fields, has no
 * match in the Welririx.Core.AccessItem index. Apply runs one pass per configured path, so a
 * document survives only if every path matches. The index manager for that lookup is created once
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using System.Linq;

namespace Welririx.Core.IndexSearch
{
    public class AccessFilter : IIndexFilter
    {
        private IEnumerable<string> _accessPaths;
        private IIndexManager _manager;
        
        public AccessFilter( IAccessFiltersConfigElement config, IConfigManager configManager )
        {
            _accessPaths = config.GetPaths();
            var node = configManager.GetIndexNode( "Welririx.Core.AccessItem" );
            if( node != null )
            {
                _manager = configManager.CreateIndexManager( node, node.Id );
            }
        }

        public SearchDocuments Apply( SearchCriteria criteria, SearchDocuments documents )
        {
            foreach( var path in _accessPaths )
            {
                Apply( path, criteria, documents );
            }

            return documents;
        }

        private void Apply( string accessPath, SearchCriteria criteria, SearchDocuments documents )
        {
            // The caller's input values are copied into the inner query, along with AccessPath,
            // which is overwritten for each document.
            SearchCriteria innerCriteria = new SearchCriteria();
            
            foreach( var input in criteria.InputValues )
            {
                innerCriteria.InputValues.Add( input );
            }

            innerCriteria.InputValues.Add( "AccessPath", accessPath );
            var removeDocuments = new List<SearchDocument>();
            foreach( var document in documents.Documents )
            {
                var path = accessPath;
                foreach( var value in document.Entries )
                {
                    // Each {Key} placeholder takes the document's entry value: "Docs/{Dept}" with
                    // Dept = "Sales Team" becomes "Docs/Sales+Team" after the space replacement
                    // below, matching how AccessControlIndexBuilder stores paths.
                    path = path.Replace( "{" + value.Key + "}", value.Value );
                }

                innerCriteria.InputValues["AccessPath"] = path.Replace( " ", "+" );
                var missing = ( _manager.Search( innerCriteria ).Documents.Count() == 0 );
                if( missing )
                {
                    removeDocuments.Add( document );
                }
            }

            // Removal waits until the loop above ends, since it enumerates documents.Documents.
            foreach( var document in removeDocuments )
            {
                documents.Remove( document );
            }
        }
    }
}

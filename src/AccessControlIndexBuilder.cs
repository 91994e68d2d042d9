/*
 * Builds search documents for access items reachable from the access filter paths of enabled
 * indexes, pairing each item's group path with the keys of users whose roles grant it. Initialize
 * stores the provider name, user name and config manager. CreateNextBatch then loads that user,
 * opens a connection, caches all access groups and expands each filter path through GetAccessDoc.
 * GetAccessDoc walks the group tree segment by segment and fans out over {placeholder} segments.
 * The group cache and provider exist only while CreateNextBatch runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using System.Data;
using Welririx.Core.Business.Base;

namespace Welririx.Core.IndexSearch
{
    public class AccessControlIndexBuilder : IIndexBuilder
    {
        private string _providerName = string.Empty;
        private string _username = string.Empty;

        /// <summary>
        /// Always 0; CreateNextBatch returns every document in one call.
        /// </summary>
        public int BatchSize
        {
            get { return 0; }
        }

        private IConfigManager _configManager;

        /// <summary>
        /// Set in CreateNextBatch from the loaded user and cleared in its finally block; the SQL
        /// helpers rely on it, so they work only inside that call.
        /// </summary>
        private CDBProvider _provider;

        /// <summary>
        /// All access groups keyed by AccessGroupKey; filled at the start of CreateNextBatch and
        /// set to null when it ends.
        /// </summary>
        private IDictionary<int, IAccessGroup> _cachedGroups;

        /// <summary>
        /// On SQL Server, FOR XML PATH('') joins the distinct user keys of each role granting
        /// accessId into one value, with each key followed by a space, giving one row per such
        /// role. Null concatenations, including rows for other access ids, are filtered out. Other
        /// providers get a single string_agg row.
        /// </summary>
        private string GetUsersSQL( int accessId )
        {
            if( _provider.DBProviderType == ProviderType.SqlServer )
            {
                return "SELECT keys\r\n" +
                        "FROM Core_AccessControl.RoleRights rr1\r\n" +
                        "	CROSS APPLY ( SELECT CAST(ru2.usrkey AS varchar(10)) + ' '\r\n" +
                        "        from Core_AccessControl.RoleRights rr2\r\n" +
                        "			inner join Core_AccessControl.RoleUsers ru2 on rr2.RoleKey = ru2.RoleKey\r\n\r\n" +
                        "        WHERE rr1.rolekey = rr2.rolekey and rr1.Accessid = " + accessId + " \r\n" +
                        "        group by ru2.usrkey\r\n" +
                        "        ORDER BY ru2.usrkey\r\n" +
                        "    FOR XML PATH('') )  D ( keys )\r\n" +
                        "where keys is not null";
            }

            return "SELECT string_agg(DISTINCT ROLEusers.usrKEY) KEYS\r\n" +
                    "    FROM CORE_ACCESSCONTROL.ROLERIGHTS\r\n" +
                    "    INNER JOIN CORE_ACCESSCONTROL.ROLEusers ON ROLEusers.ROLEKEY = ROLERIGHTS.ROLEKEY\r\n" +
                    "    WHERE ROLERIGHTS.Accessid = " + accessId;
        }

        private IAccessUser GetUser()
        {
            CDBProvider dataProvider;
            ServerApplication.GetProvider( _providerName, out dataProvider );
            IAccessUser user;
            ServerApplication.NewUserComponent( dataProvider, out user );
            user.UserName = _username;
            user.Load().Assert();
            return user;
        }

        /// <summary>
        /// index is the path segment being resolved and parentGroupKey the group it lies under,
        /// starting from 999. A plain segment resolves to a child group through GetGroupKey. An
        /// unbound {name} segment is bound in turn to each child group name of the parent, or to
        /// each access item name in the parent when it has no child groups, and the same segment is
        /// retried with that binding. The last segment yields at most one document.
        /// </summary>
        private List<SearchDocument> GetAccessDoc( string accessPath, IDictionary<string, string> variables, int index = 0, int parentGroupKey = 999 )
        {
            var documents = new List<SearchDocument>();

            // GetGroupKey returns 0 when no group matched, so a path through a missing group
            // yields nothing.
            if( parentGroupKey == 0 )
            {
                return documents;
            }

            var levels = accessPath.Split( '/' );
            var level = levels[index];
            if( level.StartsWith( "{" ) && level.EndsWith( "}" ) )
            {
                var name = level.Substring( 1, level.Length - 2 );
                if( variables.ContainsKey( name ) )
                {
                    level = variables[name];
                }
                else
                {
                    var groups = _cachedGroups.Where( x => ( ( x.Value.AccessGroupParent != null ) && ( x.Value.AccessGroupParent.AccessGroupKey == parentGroupKey ) ) );
                    if( groups.Count() == 0 )
                    {
                        var list = ServerApplication.NewComponent<IAccessItemCollection>();
                        list.MaxRecords = 0;
                        list.BatchFlags = ComponentBatchFlags.CallerIsBatchLoadNoChildCollections;
                        list.Load( x => x.AccessGroup.AccessGroupKey == parentGroupKey ).Assert();

                        foreach( IAccessItem item in list )
                        {
                            // The shared dictionary is overwritten on every pass, so the recursive
                            // call sees the current candidate. The value is removed after the loop
                            // ends.
                            variables[name] = item.AccessName;
                            documents.AddRange( GetAccessDoc( accessPath, variables, index, parentGroupKey ) );
                        }
                    }
                    else
                    {
                        foreach( var group in groups )
                        {
                            variables[name] = group.Value.AccessGroupName;
                            documents.AddRange( GetAccessDoc( accessPath, variables, index, parentGroupKey ) );
                        }
                    }

                    // A later candidate of an earlier level must enumerate this level again.
                    variables.Remove( name );
                    return documents;
                }
            }

            var child = GetGroupKey( parentGroupKey, level );
            if( index < levels.Length - 1 )
            {
                return GetAccessDoc( accessPath, variables, ( index + 1 ), child );
            }

            // If the last segment names a child group, the item is looked up inside that group;
            // otherwise it is looked up in the parent, so the final segment may name either.
            var document = GetAccessDoc( level, ( child > 0 ? child : parentGroupKey ) );
            if( document != null )
            {
                documents.Add( document );
            }

            return documents;
        }

        /// <summary>
        /// Builds a document only for an item whose AccessId is above 1; otherwise returns null,
        /// which the caller skips.
        /// </summary>
        private SearchDocument GetAccessDoc( string name, int key )
        {
            SearchDocument document = null;

            var item = ServerApplication.NewComponent<IAccessItem>();
            item.BatchFlags = ComponentBatchFlags.CallerIsBatchLoadNoChildCollections;
            item.Load( x => ( x.AccessName == name ) && ( x.AccessGroup.AccessGroupKey == key ) ).Assert();

            if( item.AccessId > 1 )
            {
                // The path comes from the group tree, so a placeholder shows as the name it was
                // bound to.
                var path = GetAccessPath( key ) + "/" + name;
                document = new SearchDocument();
                // Spaces become '+', the same substitution AccessFilter applies to the path it
                // searches for.
                document.Entries.Add( "AccessPath", path.Replace( " ", "+" ) );
                document.Entries.Add( "UserKey", GetUserList( item.AccessId ) );
            }

            return document;
        }

        /// <summary>
        /// The user supplies the provider, the connection must be open before GetUserList runs, and
        /// the group cache must be filled before any path is expanded; each path starts with fresh
        /// variables. The finally block clears the cache and closes the connection even on failure.
        /// Returning false ends the batch loop in CreateIndex after this single batch.
        /// </summary>
        public bool CreateNextBatch( out SearchDocuments results )
        {
            var user = GetUser();
            _provider = user.GetProvider();
            _provider.OpenConnection();

            results = new SearchDocuments();

            try
            {
                _cachedGroups = new Dictionary<int, IAccessGroup>();
                var groups = ServerApplication.NewComponent<IAccessGroupCollection>( user );
                groups.MaxRecords = 0;
                groups.Load().Assert();
                foreach( IAccessGroup group in groups )
                {
                    _cachedGroups.Add( group.AccessGroupKey, group );
                }

                foreach( var index in _configManager.GetEnabledIndexNodes() )
                {
                    if( ( index.Filters != null ) && ( index.Filters.AccessFilters != null ) && ( index.Filters.AccessFilters.HasItems ) )
                    {
                        foreach( var filter in index.Filters.AccessFilters.GetPaths() )
                        {
                            var variables = new Dictionary<string, string>();
                            var documents = GetAccessDoc( filter, variables );
                            foreach( var doc in documents )
                            {
                                results.Add( doc );
                            }
                        }
                    }
                }
            }
            finally
            {
                _cachedGroups = null;
                _provider.CloseConnection();
                _provider = null;
            }

            return false;
        }

        /// <summary>
        /// Concatenates every row with a trailing space, e.g. rows "3 7 " and "9 " give "3 7  9  ".
        /// A NULL row, as an aggregate gives over no users, adds nothing, so an empty string means no
        /// user holds the right.
        /// </summary>
        private string GetUserList( int accessId )
        {
            IDataReader reader = null;
            var result = "";
            try
            {
                DataServices.ExecSQL( _provider, GetUsersSQL( accessId ), ref reader ).Assert();

                if( reader.Read() )
                {
                    do
                    {
                        result = result + ( reader.IsDBNull( 0 ) ? "" : ( string )reader[0] + " " );
                    } while( reader.Read() );
                }
            }
            finally
            {
                if( reader != null )
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            // Commas become spaces, so UserKey holds space-separated keys.
            return result.Replace( ",", " " );
        }

        /// <summary>
        /// With no match FirstOrDefault yields a default pair whose Key is 0, the value
        /// GetAccessDoc treats as not found.
        /// </summary>
        private int GetGroupKey( int parent, string name )
        {
            var item = _cachedGroups.Where( x => ( ( x.Value.AccessGroupParent != null ) && ( x.Value.AccessGroupParent.AccessGroupKey == parent ) && ( x.Value.AccessGroupName == name ) ) ).FirstOrDefault();

            return item.Key;
        }

        /// <summary>
        /// Walks PARENTKEY upward and stops at a parent key of 999 or less, leaving that parent's
        /// name out. For example, C under B (key 1001), where B sits under a key-999 parent, gives
        /// "B/C".
        /// </summary>
        private string GetAccessPath( int groupkey )
        {
            var group = _cachedGroups[groupkey];
            var path = group.AccessGroupName;
            if( group.AccessGroupParent != null )
            {
                int parentKey = ( int )group.GetDataValue( "PARENTKEY" );

                if( parentKey > 999 )
                {
                    path = GetAccessPath( parentKey ) + "/" + group.AccessGroupName;
                }
            }

            return path;
        }

        /// <summary>
        /// Captures only the provider name, user name and configManager; must run before
        /// CreateNextBatch.
        /// </summary>
        public void Initialize( Welririx.Core.ConfigurationNew.Derived.IndexSearch.IIndexConfigNode config, IConfigManager configManager, string id )
        {
            if( configManager == null )
            {
                throw new ArgumentNullException( "configManager", "A valid configuration manager is required." );
            }

            _providerName = configManager.User.GetProvider().Name;
            _username = configManager.User.UserName;
            _configManager = configManager;
        }
    }
}

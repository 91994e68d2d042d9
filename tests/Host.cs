using System;
using System.IO;
using System.Linq;
using Npgsql;
using Welririx.Core.AccessControl;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Xunit;

// The tests share the stand-in host's static state and one database.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Welririx.Core.IndexSearch.Tests
{
    /// <summary>
    /// Does the host's part for the tests: a database of their own, which each test fills with
    /// its rows, and a configuration file and index folder of each test's own.
    /// </summary>
    internal static class Host
    {
        public const string Provider = "Tests";

        public const string CaseInsensitive = "Welririx.Core.IndexSearch.CaseInsensitiveWhitespaceAnalyzer, Welririx.Core.IndexSearch";

        public const string Whitespace = "Lucene.Net.Analysis.Core.WhitespaceAnalyzer, Lucene.Net.Analysis.Common";

        public const string AccessBuilder = "Welririx.Core.IndexSearch.AccessControlIndexBuilder, Welririx.Core.IndexSearch";

        public const string AccessItemNode = "<Component Id='Welririx.Core.AccessItem' Query='AccessPath:{AccessPath} AND UserKey:{UserKey}' MaxResults='1'"
            + " BuilderType='" + AccessBuilder + "' SearchAnalyzer='" + Whitespace + "' IndexAnalyzer='" + Whitespace + "' />";

        /// <summary>A component index whose access filter path reaches the access item index.</summary>
        public const string Contact = "<Component Id='Contact' Query='Name:{Name}*' MaxResults='1'"
            + " BuilderType='Welririx.Core.IndexSearch.LuceneIndexBuilder, Welririx.Core.IndexSearch' SearchAnalyzer='" + CaseInsensitive + "' IndexAnalyzer='" + CaseInsensitive + "'>"
            + "<Index>Name</Index><Filters><ExpiredFilter ExpiredDate='ExpiryDate' EffectiveDate='EffectiveDate' />"
            + "<AccessFilters><Path>Sites/{Site}/{Dept}</Path></AccessFilters></Filters></Component>";

        private static readonly string _connectionString = CreateDatabase();

        /// <summary>The folder of the last configuration written.</summary>
        public static string Folder { get; private set; }

        private static string CreateDatabase()
        {
            var builder = new NpgsqlConnectionStringBuilder( Environment.GetEnvironmentVariable( ServerApplication.ConnectionSetting ) ?? ServerApplication.DefaultConnection );
            builder.Database = "postgres";
            Execute( builder.ConnectionString, "DROP DATABASE IF EXISTS welririx_test WITH (FORCE)" );
            Execute( builder.ConnectionString, "CREATE DATABASE welririx_test" );
            builder.Database = "welririx_test";
            Execute( builder.ConnectionString, File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "schema.sql" ) ) );
            return builder.ConnectionString;
        }

        private static void Execute( string connectionString, string sql, params object[] values )
        {
            using( var connection = new NpgsqlConnection( connectionString ) )
            {
                connection.Open();
                using( var command = new NpgsqlCommand( sql, connection ) )
                {
                    foreach( var value in values )
                    {
                        command.Parameters.Add( new NpgsqlParameter { Value = value } );
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Starts the host on the tests' database with no rows but alice's and the root group's.</summary>
        public static void Start()
        {
            ServerApplication.Initialize( Provider, _connectionString );
            Execute( _connectionString, "TRUNCATE core_accesscontrol.users, core_accesscontrol.accessgroups, core_accesscontrol.accessitems, core_accesscontrol.rolerights, core_accesscontrol.roleusers" );
            Insert( "users", 1, "alice" );
            Insert( "accessgroups", 999, "Root", 0 );
        }

        /// <summary>Writes one row into a core_accesscontrol table.</summary>
        public static void Insert( string table, params object[] values )
        {
            var parameters = string.Join( ", ", values.Select( ( value, index ) => "$" + ( index + 1 ) ) );
            Execute( _connectionString, "INSERT INTO core_accesscontrol." + table + " VALUES (" + parameters + ")", values );
        }

        /// <summary>
        /// Writes bob and the groups Sites, Sites/North and Sites/South with their items: North
        /// holds Sales (alice and bob), Support and Customer Care (alice); South holds Sales and
        /// Stock (bob), and Archive, which no user holds.
        /// </summary>
        public static void Sites()
        {
            Insert( "users", 2, "bob" );
            Insert( "accessgroups", 1000, "Sites", 999 );
            Insert( "accessgroups", 1001, "North", 1000 );
            Insert( "accessgroups", 1002, "South", 1000 );
            Item( 2, "Sales", 1001, 1, 2 );
            Item( 3, "Support", 1001, 1 );
            Item( 4, "Sales", 1002, 2 );
            Item( 5, "Stock", 1002, 2 );
            Item( 6, "Customer Care", 1001, 1 );
            Item( 8, "Archive", 1002 );
        }

        /// <summary>Writes an access item in the group, and a role of its own that grants it to the users.</summary>
        public static void Item( int accessId, string name, int groupKey, params int[] userKeys )
        {
            Insert( "accessitems", accessId, name, groupKey );
            Insert( "rolerights", accessId, accessId );
            foreach( var userKey in userKeys )
            {
                Insert( "roleusers", accessId, userKey );
            }
        }

        /// <summary>
        /// Writes the configuration with the given Component elements into a new Folder, which is
        /// the base path of a relative IndexFolder, and creates the config manager for alice.
        /// </summary>
        public static Welririx8ConfigManager ConfigManager( string components, string behavior = "Create", string indexFolder = "indexes" )
        {
            Folder = NewFolder();
            var file = Path.Combine( Folder, "autocomplete.xml" );
            File.WriteAllText( file, "<AutoComplete Behavior='" + behavior + "' IndexFolder='" + indexFolder + "'><Components>" + components + "</Components></AutoComplete>" );
            CDBProvider provider;
            ServerApplication.GetProvider( Provider, out provider ).Assert();
            IAccessUser user;
            ServerApplication.NewUserComponent( provider, out user ).Assert();
            user.UserName = "alice";
            return new Welririx8ConfigManager( Folder, new AutoCompleteConfig( file ), user );
        }

        public static string NewFolder()
        {
            var folder = Path.Combine( Path.GetTempPath(), "welririx-tests", Guid.NewGuid().ToString( "N" ) );
            Directory.CreateDirectory( folder );
            return folder;
        }

        public static SearchService Service( Welririx8ConfigManager manager )
        {
            return new SearchService( manager, manager.GetEnabledIndexNodes(), manager.GetBehavior() );
        }

        public static SearchCriteria Criteria( string moniker, params string[] values )
        {
            var criteria = new SearchCriteria { Moniker = moniker };
            foreach( var value in values )
            {
                var pair = value.Split( new[] { '=' }, 2 );
                criteria.InputValues.Add( pair[0], pair[1] );
            }
            return criteria;
        }
    }
}

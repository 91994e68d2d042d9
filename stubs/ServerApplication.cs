// Stand-in for the Welririx 8 framework (the host), which is not part of this project: the
// application object that the AutoComplete back end calls for its providers, components and log.
using System;
using System.Collections.Generic;
using Welririx.Core.AccessControl;
using Welririx.Core.BaseLoggingProvider;
using Welririx.Core.Business.Base;
using Welririx.Core.Data;

namespace Welririx.Core
{
    public static class ServerApplication
    {
        /// <summary>The setting (an environment variable) that holds the host database's connection string.</summary>
        public const string ConnectionSetting = "WELRIRIX_DB";

        /// <summary>The cluster that stubs/db.sh starts.</summary>
        public const string DefaultConnection = "Host=127.0.0.1;Port=54329;Username=postgres;Database=welririx";

        private static readonly Dictionary<string, CDBProvider> _providers = new Dictionary<string, CDBProvider>();

        private static CDBProvider _defaultProvider;

        private static readonly SystemConfig _sysConfig = new SystemConfig();

        public static bool IsInitialized { get; private set; }

        public static SystemConfig SysConfig { get { return _sysConfig; } }

        /// <summary>
        /// The host's start: registers its database provider under the given name. Without a
        /// connection string the setting is read, and without that the default.
        /// </summary>
        public static void Initialize( string providerName, string connectionString = null )
        {
            _defaultProvider = new CDBProvider( providerName, connectionString ?? Environment.GetEnvironmentVariable( ConnectionSetting ) ?? DefaultConnection );
            _providers[providerName] = _defaultProvider;
            IsInitialized = true;
        }

        public static Result GetProvider( string name, out CDBProvider provider )
        {
            if( !_providers.TryGetValue( name, out provider ) )
            {
                return new Result( -1, ResultSeverity.Error, "No data provider is named " + name + "." );
            }
            return Result.Success;
        }

        public static Result NewUserComponent( CDBProvider provider, out IAccessUser user )
        {
            user = new AccessUser( provider );
            return Result.Success;
        }

        public static T NewComponent<T>()
        {
            return Create<T>( _defaultProvider );
        }

        public static T NewComponent<T>( IAccessUser user )
        {
            return Create<T>( user.GetProvider() );
        }

        /// <summary>
        /// Creates a business component by name. The stand-in knows no business components, so
        /// it only makes their collections, and those are unlicensed.
        /// </summary>
        public static object NewComponent( string name, IAccessUser user )
        {
            if( !name.EndsWith( "Collection" ) )
            {
                throw new ArgumentException( "The stand-in host has no component " + name + "." );
            }
            return new ComponentCollection( name, user );
        }

        private static T Create<T>( CDBProvider provider )
        {
            object component = null;
            if( typeof( T ) == typeof( IAccessItem ) )
            {
                component = new AccessItem( provider );
            }
            else if( typeof( T ) == typeof( IAccessItemCollection ) )
            {
                component = new AccessItemCollection( provider );
            }
            else if( typeof( T ) == typeof( IAccessGroupCollection ) )
            {
                component = new AccessGroupCollection( provider );
            }
            else
            {
                throw new ArgumentException( "The stand-in host has no component " + typeof( T ).Name + "." );
            }
            return ( T )component;
        }

        /// <summary>Creates an instance of the type named, as configuration names it.</summary>
        public static T Resolve<T>( string typeName )
        {
            return ( T )Activator.CreateInstance( Type.GetType( typeName, true ) );
        }

        public static void LogEntry( string source, Result result )
        {
            ErrorLog.Write( source, result );
        }
    }

    /// <summary>The host's system settings; the network account is not set on this host.</summary>
    public class SystemConfig
    {
        public string NetworkAccessUser { get; set; }

        public string NetworkAccessPassword { get; set; }

        public string NetworkAccessDomain { get; set; }
    }
}

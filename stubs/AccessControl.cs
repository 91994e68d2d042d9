// Stand-in for the Welririx 8 framework (the host), which is not part of this project: its users,
// access groups and access items, loaded from the core_accesscontrol tables of schema.sql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        string UserName { get; set; }

        /// <summary>Loads the user named by UserName; fails when there is none.</summary>
        Result Load();

        CDBProvider GetProvider();
    }

    public interface IAccessGroup
    {
        int AccessGroupKey { get; }

        string AccessGroupName { get; }

        IAccessGroup AccessGroupParent { get; }

        object GetDataValue( string column );
    }

    public interface IAccessGroupCollection : IEnumerable<IAccessGroup>
    {
        /// <summary>The most groups to load; 0 loads all.</summary>
        int MaxRecords { get; set; }

        Result Load();
    }

    public interface IAccessItem
    {
        ComponentBatchFlags BatchFlags { get; set; }

        int AccessId { get; }

        string AccessName { get; }

        IAccessGroup AccessGroup { get; }

        /// <summary>Loads the first item that the predicate takes; with none, AccessId stays 0.</summary>
        Result Load( Func<IAccessItem, bool> predicate );
    }

    public interface IAccessItemCollection : IEnumerable<IAccessItem>
    {
        /// <summary>The most items to load; 0 loads all.</summary>
        int MaxRecords { get; set; }

        ComponentBatchFlags BatchFlags { get; set; }

        Result Load( Func<IAccessItem, bool> predicate );
    }

    internal class AccessUser : IAccessUser
    {
        private readonly CDBProvider _provider;

        public AccessUser( CDBProvider provider )
        {
            _provider = provider;
        }

        public string UserName { get; set; }

        public CDBProvider GetProvider()
        {
            return _provider;
        }

        public Result Load()
        {
            if( _provider.Select( "SELECT usrkey FROM core_accesscontrol.users WHERE username = $1", UserName ).Count == 0 )
            {
                return new Result( -1, ResultSeverity.Error, "No user is named " + UserName + "." );
            }
            return Result.Success;
        }
    }

    internal class AccessGroup : IAccessGroup
    {
        private readonly int _parentKey;

        public AccessGroup( int key, string name, int parentKey )
        {
            AccessGroupKey = key;
            AccessGroupName = name;
            _parentKey = parentKey;
        }

        public int AccessGroupKey { get; private set; }

        public string AccessGroupName { get; private set; }

        /// <summary>Null for a top group, whose parent is not loaded.</summary>
        public IAccessGroup AccessGroupParent { get; private set; }

        public object GetDataValue( string column )
        {
            // The callers read only the parent's key.
            if( column.ToUpperInvariant() != "PARENTKEY" )
            {
                throw new ArgumentException( "The stand-in's access groups have no column " + column + "." );
            }
            return _parentKey;
        }

        internal static List<IAccessGroup> ReadAll( CDBProvider provider )
        {
            var groups = provider.Select( "SELECT groupkey, groupname, parentkey FROM core_accesscontrol.accessgroups ORDER BY groupkey" )
                .ToDictionary( row => ( int )row[0], row => new AccessGroup( ( int )row[0], ( string )row[1], ( int )row[2] ) );
            foreach( var group in groups.Values )
            {
                AccessGroup parent;
                group.AccessGroupParent = groups.TryGetValue( group._parentKey, out parent ) ? parent : null;
            }
            return groups.Values.ToList<IAccessGroup>();
        }
    }

    /// <summary>What the access collections share: their provider, their limit and their list.</summary>
    internal abstract class AccessCollection<T> : IEnumerable<T>
    {
        protected readonly CDBProvider _provider;

        private List<T> _list = new List<T>();

        protected AccessCollection( CDBProvider provider )
        {
            _provider = provider;
        }

        public int MaxRecords { get; set; }

        protected Result Fill( IEnumerable<T> loaded )
        {
            _list = loaded.Take( MaxRecords > 0 ? MaxRecords : int.MaxValue ).ToList();
            return Result.Success;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class AccessGroupCollection : AccessCollection<IAccessGroup>, IAccessGroupCollection
    {
        public AccessGroupCollection( CDBProvider provider ) : base( provider )
        {
        }

        public Result Load()
        {
            return Fill( AccessGroup.ReadAll( _provider ) );
        }
    }

    internal class AccessItem : IAccessItem
    {
        private readonly CDBProvider _provider;

        public AccessItem( CDBProvider provider )
        {
            _provider = provider;
        }

        public ComponentBatchFlags BatchFlags { get; set; }

        public int AccessId { get; private set; }

        public string AccessName { get; private set; }

        public IAccessGroup AccessGroup { get; private set; }

        public Result Load( Func<IAccessItem, bool> predicate )
        {
            var found = ReadAll( _provider ).FirstOrDefault( predicate );
            if( found != null )
            {
                AccessId = found.AccessId;
                AccessName = found.AccessName;
                AccessGroup = found.AccessGroup;
            }
            return Result.Success;
        }

        /// <summary>Each item's group holds only its key; the callers ask for no more.</summary>
        internal static List<IAccessItem> ReadAll( CDBProvider provider )
        {
            return provider.Select( "SELECT accessid, accessname, groupkey FROM core_accesscontrol.accessitems ORDER BY accessid" )
                .Select( row => ( IAccessItem )new AccessItem( provider ) { AccessId = ( int )row[0], AccessName = ( string )row[1], AccessGroup = new AccessGroup( ( int )row[2], null, 0 ) } )
                .ToList();
        }
    }

    internal class AccessItemCollection : AccessCollection<IAccessItem>, IAccessItemCollection
    {
        public AccessItemCollection( CDBProvider provider ) : base( provider )
        {
        }

        public ComponentBatchFlags BatchFlags { get; set; }

        public Result Load( Func<IAccessItem, bool> predicate )
        {
            return Fill( AccessItem.ReadAll( _provider ).Where( predicate ) );
        }
    }
}

// Stand-in for the Welririx 8 framework (the host), which is not part of this project: its
// business components. No component is licensed on this host, so no collection ever loads.
using System;
using System.Collections;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Business
{
    public enum ComponentBatchFlags
    {
        None,
        CallerIsBatchLoadNoChildCollections
    }

    public interface IComponent : IDisposable
    {
        /// <summary>True for an empty record, such as the last one on a paging stack.</summary>
        bool IsNullRec { get; }

        object GetProperty( string name );

        IList Children { get; }
    }

    public interface IComponentCollection : IDisposable
    {
        int MaxRecords { get; set; }

        ComponentBatchFlags BatchFlags { get; set; }

        bool IsLicensed { get; }

        Result Load( bool loadChildren );

        Result PageNext();

        IList List { get; }

        IComponent this[int index] { get; }

        /// <summary>Null while it is not known.</summary>
        bool? HasMoreRecords { get; }

        IAccessUser UserInfo { get; }
    }
}

namespace Welririx.Core.Business.Base
{
    /// <summary>A collection of a business component that this host does not hold a licence for.</summary>
    public class ComponentCollection : IComponentCollection
    {
        private readonly string _name;

        private readonly ArrayList _list = new ArrayList();

        public ComponentCollection( string name, IAccessUser user )
        {
            _name = name;
            UserInfo = user;
        }

        public int MaxRecords { get; set; }

        public ComponentBatchFlags BatchFlags { get; set; }

        public bool IsLicensed { get { return false; } }

        public Result Load( bool loadChildren )
        {
            return NotLicensed();
        }

        public Result PageNext()
        {
            return NotLicensed();
        }

        public IList List { get { return _list; } }

        public IComponent this[int index] { get { return ( IComponent )_list[index]; } }

        public bool? HasMoreRecords { get { return false; } }

        public IAccessUser UserInfo { get; private set; }

        public void Dispose()
        {
            _list.Clear();
        }

        private Result NotLicensed()
        {
            return new Result( -1, ResultSeverity.Error, _name + " is not licensed on this host." );
        }
    }
}

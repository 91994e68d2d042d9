using System;
using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.Configuration;
using System.IO;
using Lucene.Net.Store;
using Lucene.Net.Analysis;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// This class is used with the Welririx 8 framework.  This class provides an 
    /// implementation to interact with the work needed to build and maintain the 
    /// different indexs used in AutoComplete.
    /// </summary>
    public class Welririx8ConfigManager : IConfigManager
    {
        private readonly string _baseIndexPath = string.Empty;

        protected AutoCompleteConfig _config;
        private readonly Welririx.Core.AccessControl.IAccessUser _user;

        public Welririx.Core.AccessControl.IAccessUser User { get { return _user; } }

        /// <summary>
        /// This method will create the configuration manager with the specified
        /// base index path.  All the index paths that will be configured for 
        /// different indexes will be based off the base index.
        /// </summary>
        /// <param name="indexPath">The base index  path.</param>
        /// <param name="config">The configuration from which to create indexes.</param>
        public Welririx8ConfigManager( string indexPath, AutoCompleteConfig config, Welririx.Core.AccessControl.IAccessUser user )
        {
            _baseIndexPath = indexPath;
            _config = config;
            _user = user;

            if( user == null )
            {
                throw new ArgumentNullException( "user", "A valid user must be provided" );
            }
        }

        /// <summary>
        /// This method will return an index configuration for the given identifier.
        /// </summary>
        /// <param name="id">The unique Identifier to the index configuration node.</param>
        /// <returns>The configuration node.</returns>
        public IIndexConfigNode GetIndexNode( string id )
        {
            return _config.GetComponent( id );
        }

        /// <summary>
        /// This method will return a list of index configurations that are not disabled
        /// in the configuration file.
        /// </summary>
        /// <returns>The list of enabled index configurations.</returns>
        public IEnumerable<IIndexConfigNode> GetEnabledIndexNodes()
        {
            return _config.Config.Components.GetAllEnabedComponents();
        }

        /// <summary>
        /// This method will return the behavior settings for the search environment.
        /// </summary>
        /// <returns>The index behavior used during a search.</returns>
        public IndexBehavior GetBehavior()
        {
            return _config.Config.Behavior;
        }

        /// <summary>
        /// This method will create an index manager based on the unique id.
        /// </summary>
        /// <param name="id">The unique identifier to use</param>
        /// <returns>The index manager.</returns>
        public virtual IIndexManager CreateIndexManager( string id )
        {
            IIndexConfigNode node = GetIndexNode( id );

            return CreateIndexManager( node, id );
        }

        /// <summary>
        /// This method will create an index manager based on the node and unique Identifier.
        /// </summary>
        /// <param name="node">The configuration for the index manager.</param>
        /// <param name="id">The unique Id for the index</param>
        /// <returns>The build and search manager.</returns>
        public virtual IIndexManager CreateIndexManager( IIndexConfigNode node, string id )
        {
            // Assumes every node is also an IBaseComponentConfigElement; the cast throws
            // otherwise.
            IBaseComponentConfigElement config = ( IBaseComponentConfigElement )node;

            IFilterManager filters = new FilterManager( this, config.Filters, new LimitResultSetFilter( node.MaxResults ) );

            // A rooted IndexFolder is used as is; otherwise it sits under the base path. Each
            // index gets its own subfolder named by its id.
            string indexpath = Path.IsPathRooted( _config.Config.IndexFolder ) ? _config.Config.IndexFolder : Path.Combine( _baseIndexPath, _config.Config.IndexFolder );
            var directoryPath = Path.Combine( indexpath, id );
            Lucene.Net.Store.Directory directory = Lucene.Net.Store.FSDirectory.Open( directoryPath );
            IIndexSearcher search = new LuceneIndexSearcher( directory,
                filters, node, GetAnalyzer( config.SearchAnalyzer ) );
            // The builder type comes from configuration and is initialised with this manager, so
            // it can reach the other enabled indexes.
            IIndexBuilder builder = ServerApplication.Resolve<IIndexBuilder>( config.BuilderType );
            builder.Initialize( config, this, id );
            return new LuceneDirectoryIndexManager( config, directory, directoryPath, builder, search, id, GetAnalyzer( config.IndexAnalyzer ) );
        }

        /// <summary>
        /// Every analyzer type named in configuration needs a public constructor taking a Lucene
        /// version, or creation fails. Type.GetType returns null for an unknown name, and
        /// CreateInstance then throws.
        /// </summary>
        public Analyzer GetAnalyzer( string type )
        {
            var t = Type.GetType( type );
            return Activator.CreateInstance( t, new object[] { Lucene.Net.Util.LuceneVersion.LUCENE_48 } ) as Analyzer;
        }
    }
}

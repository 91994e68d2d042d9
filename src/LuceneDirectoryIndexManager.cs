/*
 * Builds a Lucene index in one directory from the documents an IIndexBuilder supplies, and hands
 * searches to an IIndexSearcher. Create runs CreateIndex and retries once under configured network
 * credentials when access is denied. CreateIndex pulls batches until the builder reports none
 * left, writes every entry as a stored, analyzed field, merges to one segment, commits, and then
 * refreshes the searcher. Refresh schedules Create on a timer, and a lock object keeps timer runs
 * from overlapping. Delete and Exists act on the files in the directory path.
 */
using System;
using System.Threading;
using System.IO;
using Welririx.Core.BaseLoggingProvider;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Welririx.Core.SystemService;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// This class will create a lucene index based on the configuration
    /// provided.  It will also perform searches out of the index.
    /// </summary>
    public class LuceneDirectoryIndexManager : IIndexManager
    {

        private IIndexBuilder _builder;

        private IIndexSearcher _search;

        private Analyzer _analyzer;

        private Lucene.Net.Store.Directory _directory;

        private readonly string _id;

        /// <summary>
        /// Held in a field so the timer set up by Refresh stays referenced while it runs.
        /// </summary>
        private Timer _refreshTimer;

        private readonly string _directoryPath = string.Empty;

        private int? _mergeFactor = null;

        private int? _maxMergeDocs = null;

        private int? _maxBufferedDocs = null;

        /// <summary>
        /// Taken with TryEnter on each timer tick; a tick that finds it held skips its rebuild.
        /// </summary>
        private object _timerSync = new object();

        /// <summary>
        /// This constructor will create an index manager on the given directory.
        /// </summary>
        public LuceneDirectoryIndexManager( IBaseComponentConfigElement config, Lucene.Net.Store.Directory directory, string directoryPath, IIndexBuilder builder, IIndexSearcher search, string id, Analyzer analyzer )
        {
            this._builder = builder;
            this._search = search;
            this._id = id;
            this._analyzer = analyzer;
            this._directoryPath = directoryPath;
            this._directory = directory;

            // Each setting may be null, in which case CreateIndex leaves the writer's default in
            // place.
            this._mergeFactor = config.MergeFactor;
            this._maxMergeDocs = config.MaxMergeDocs;
            this._maxBufferedDocs = config.MaxBufferedDocs;
        }

        public string Id { get { return _id; } }

        public void Create()
        {
            try
            {
                CreateIndex();
            }
            catch( UnauthorizedAccessException )
            {
                // The retry needs both a network user and a password; if either is missing, the
                // original exception is rethrown.
                if( !string.IsNullOrEmpty( ServerApplication.SysConfig.NetworkAccessUser )
                     && !string.IsNullOrEmpty( ServerApplication.SysConfig.NetworkAccessPassword ) )
                {
                    Impersonation.LogonAsUser( ServerApplication.SysConfig.NetworkAccessDomain
                        , ServerApplication.SysConfig.NetworkAccessUser
                        , ServerApplication.SysConfig.NetworkAccessPassword ).Assert();
                    // Only one retry; a second failure propagates.
                    CreateIndex();
                }
                else
                {
                    throw;
                }
            }
        }

        private void CreateIndex()
        {
            // OpenMode.CREATE recreates the index, so each build replaces all existing documents
            // rather than adding to them. The log merge policy takes MaxMergeDocs and MergeFactor.
            using( var w = new IndexWriter( _directory, new IndexWriterConfig( LuceneVersion.LUCENE_48, _analyzer ) { OpenMode = OpenMode.CREATE, MergePolicy = new LogByteSizeMergePolicy() } ) )
            {
                if( _maxBufferedDocs.HasValue )
                {
                    w.Config.MaxBufferedDocs = _maxBufferedDocs.Value;
                }

                if( _maxMergeDocs.HasValue )
                {
                    ( ( LogMergePolicy )w.Config.MergePolicy ).MaxMergeDocs = _maxMergeDocs.Value;
                }

                if( _mergeFactor.HasValue )
                {
                    ( ( LogMergePolicy )w.Config.MergePolicy ).MergeFactor = _mergeFactor.Value;
                }
                SearchDocuments documents = null;
                var next = true;
                while( next )
                {
                    // Each batch is written before the loop tests its flag, so the final batch,
                    // for which CreateNextBatch returns false, is still indexed.
                    next = _builder.CreateNextBatch( out documents );
                    foreach( var doc in documents.Documents )
                    {
                        var document = new Document();
                        foreach( var field in doc.Entries )
                        {
                            // Every entry becomes a stored field analyzed by the index analyzer
                            // without norms, so values can be read back from search hits.
                            document.Add( new Field( field.Key, field.Value, Field.Store.YES, Field.Index.ANALYZED_NO_NORMS ) );
                        }
                        w.AddDocument( document );
                    }
                }

                w.ForceMerge( 1 );
                w.Commit();
            }
            // Runs after the writer is disposed, so the refreshed searcher sees the committed
            // index.
            this._search.Refresh();
        }

        /// <summary>
        /// Deletes each file Lucene lists in the directory but leaves the folder itself; nothing
        /// happens if the folder is missing.
        /// </summary>
        public void Delete()
        {
            if( System.IO.Directory.Exists( _directoryPath ) )
            {
                var files = _directory.ListAll();
                foreach( var file in files )
                {
                    File.Delete( Path.Combine( _directoryPath, file ) );
                }
            }
        }

        public bool Exists()
        {
            if( !System.IO.Directory.Exists( _directoryPath ) )
            {
                return false;
            }

            try
            {
                // An existing but empty folder counts as no index.
                return _directory.ListAll() != null && _directory.ListAll().Length > 0;
            }
            catch( DirectoryNotFoundException )
            {
                return false;
            }
        }

        public SearchDocuments Search( SearchCriteria criteria )
        {
            return _search.Search( criteria );
        }

        /// <summary>
        /// refreshRate is in hours: 0.5 gives 3600000 × 0.5 = 1800000 ms. A due time of 0 runs a
        /// rebuild at once, then every rate milliseconds. Exceptions on the timer thread are logged
        /// under "AutoComplete" instead of being thrown.
        /// </summary>
        public void Refresh( double refreshRate )
        {
            int rate = ( int )( 3600000 * refreshRate );
            _refreshTimer = new Timer( s => {
                try
                {
                    if( Monitor.TryEnter( _timerSync ) )
                    {
                        try
                        {
                            Create();
                        }
                        finally
                        {
                            Monitor.Exit( _timerSync );
                        }
                    }
                }
                catch( Exception ex )
                {
                    ServerApplication.LogEntry( "AutoComplete", new Result( -1, ResultSeverity.Error, ex ) );
                }
            }, null, 0, rate );
        }
    }
}

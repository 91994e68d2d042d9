/*
 * Drives the index lifecycle through the Behavior setting and the index managers: Verify builds
 * only missing indexes, Refresh rebuilds on a timer, calling Create again replaces an index, and a
 * deleted or missing index searches as empty. Searches go through AccessItemIndexTests.Find, and
 * timed checks poll with Within.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class LifecycleTests
    {
        private static bool Finds( SearchService service, string path )
        {
            return AccessItemIndexTests.Find( service, path, 1 ).Documents.Any();
        }

        /// <summary>
        /// Polls every 100 ms and checks the condition before the clock, so it runs at least once,
        /// and a check that starts after the deadline still counts if it holds.
        /// </summary>
        private static bool Within( int milliseconds, Func<bool> condition )
        {
            var watch = Stopwatch.StartNew();
            while( !Holds( condition ) )
            {
                if( watch.ElapsedMilliseconds > milliseconds )
                {
                    return false;
                }
                Thread.Sleep( 100 );
            }
            return true;
        }

        /// <summary>
        /// A search that meets the first build half written fails, as Lucene 4.8 writes no pending
        /// commit file; it counts as not yet.
        /// </summary>
        private static bool Holds( Func<bool> condition )
        {
            try
            {
                return condition();
            }
            catch( IOException )
            {
                return false;
            }
        }

        [Fact]
        public void Verify_builds_only_the_indexes_that_do_not_exist()
        {
            Host.Start();
            Host.Sites();
            var manager = Host.ConfigManager( Host.Contact + Host.AccessItemNode, "Verify" );
            Assert.True( Finds( Host.Service( manager ), "Sites/North/Sales" ) );
            // Stock in North, for alice, is added after the first build, so only a rebuild can
            // find it.
            Host.Item( 7, "Stock", 1001, 1 );

            // A second service under Verify finds the index already there and leaves it as built,
            // without the new item.
            var again = Host.Service( manager );
            Assert.False( Finds( again, "Sites/North/Stock" ) );
            again.GetManager( "Welririx.Core.AccessItem" ).Delete();
            Assert.False( again.GetManager( "Welririx.Core.AccessItem" ).Exists() );

            // With the index gone, the next service under Verify builds it again from the current
            // rows.
            Assert.True( Finds( Host.Service( manager ), "Sites/North/Stock" ) );
        }

        [Fact]
        public void Refresh_builds_at_once_and_again_after_each_period()
        {
            Host.Start();
            Host.Sites();
            // The Replace inserts a RefreshRate attribute ahead of MaxResults in the access item
            // node. Because builds happen on the service's own schedule, both checks below poll
            // instead of searching once.
            var service = Host.Service( Host.ConfigManager( Host.Contact + Host.AccessItemNode.Replace( "MaxResults", "RefreshRate='0.001' MaxResults" ), "Refresh" ) );

            Assert.True( Within( 3000, () => Finds( service, "Sites/North/Sales" ) ) );
            Host.Item( 7, "Stock", 1001, 1 );
            Assert.True( Within( 10000, () => Finds( service, "Sites/North/Stock" ) ) );
        }

        [Fact]
        public void A_rebuild_lets_go_of_the_files_of_the_index_it_replaces()
        {
            Host.Start();
            Host.Sites();
            var service = Host.Service( Host.ConfigManager( Host.Contact + Host.AccessItemNode ) );
            Assert.True( Finds( service, "Sites/North/Sales" ) );

            // Create on a live index rebuilds it while the same service goes on searching it.
            service.GetManager( "Welririx.Core.AccessItem" ).Create();

            Assert.True( Finds( service, "Sites/North/Sales" ) );
            // On Linux, /proc/self/maps lists the files mapped into the process and marks those
            // removed since with "(deleted)". Such a line under the test's folder would mean the
            // replaced index's files are still held.
            var mapped = File.ReadAllLines( "/proc/self/maps" );
            Assert.DoesNotContain( mapped, x => x.Contains( Host.Folder ) && x.EndsWith( "(deleted)" ) );
        }

        [Theory]
        [InlineData( false )]
        [InlineData( true )]
        public void A_search_on_an_index_not_built_yet_is_empty_and_complete( bool folderMissing )
        {
            Host.Start();
            Host.Sites();
            var service = Host.Service( Host.ConfigManager( Host.Contact + Host.AccessItemNode ) );
            service.GetManager( "Welririx.Core.AccessItem" ).Delete();
            if( folderMissing )
            {
                // Directory.Delete without recursion throws if the folder is not empty, so this
                // case also requires the manager's Delete to leave the index folder empty;
                // "indexes" is the default relative IndexFolder under Host.Folder.
                Directory.Delete( Path.Combine( Host.Folder, "indexes", "Welririx.Core.AccessItem" ) );
            }

            var results = AccessItemIndexTests.Find( service, "Sites/North/Sales", 1 );

            // An index with nothing to read yields no documents and still reports the list as
            // complete.
            Assert.Empty( results.Documents );
            Assert.True( results.IsCompleteList );
        }
    }
}

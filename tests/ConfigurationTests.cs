/*
 * Checks how the config manager picks and places indexes: a Component marked Disabled is left out
 * of the enabled nodes and gets no folder, the enabled one is built by the service in a folder
 * named by its Id under an absolute index folder, and an unknown Id yields no node.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void Each_enabled_index_is_built_in_its_own_folder_under_a_rooted_index_folder()
        {
            Host.Start();
            var indexFolder = Host.NewFolder();
            // Replace runs before AccessItemNode is appended, so only Contact, the one Component
            // in Host.Contact, gets Disabled='true'; the absolute indexFolder is not combined with
            // Host.Folder the way a relative IndexFolder is.
            var manager = Host.ConfigManager( Host.Contact.Replace( "<Component ", "<Component Disabled='true' " ) + Host.AccessItemNode, "Create", indexFolder );

            Host.Service( manager );

            Assert.Equal( new[] { "Welririx.Core.AccessItem" }, manager.GetEnabledIndexNodes().Select( x => x.Id ) );
            Assert.NotEmpty( Directory.GetFiles( Path.Combine( indexFolder, "Welririx.Core.AccessItem" ) ) );
            Assert.False( Directory.Exists( Path.Combine( indexFolder, "Contact" ) ) );
            Assert.Null( manager.GetIndexNode( "Nothing" ) );
        }
    }
}

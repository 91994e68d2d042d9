using System.Data;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class ComponentIndexTests
    {
        [Fact]
        public void An_unlicensed_component_index_is_built_empty_and_its_connection_closed()
        {
            Host.Start();
            var manager = Host.ConfigManager( Host.Contact );
            var service = Host.Service( manager );

            var results = service.Search( Host.Criteria( "Contact", "Name=jo", "UserKey=1" ) );

            // The index exists even though its component is unlicensed and loads nothing. The
            // search still reports a complete, empty list.
            Assert.True( service.GetManager( "Contact" ).Exists() );
            Assert.Empty( results.Documents );
            Assert.True( results.IsCompleteList );
            // The build must leave the provider's connection closed.
            Assert.Equal( ConnectionState.Closed, manager.User.GetProvider().Connection.State );
        }
    }
}

/*
 * Tests the AccessItem index, searched by access path and user key. Build starts the host, calls
 * Host.Sites and builds a SearchService over the Contact and access-item nodes. Find then searches
 * the Welririx.Core.AccessItem index with those two values.
 */
using System.Linq;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class AccessItemIndexTests
    {
        private static SearchService Build()
        {
            Host.Start();
            Host.Sites();
            return Host.Service( Host.ConfigManager( Host.Contact + Host.AccessItemNode ) );
        }

        public static SearchDocuments Find( SearchService service, string path, int userKey )
        {
            return service.Search( Host.Criteria( "Welririx.Core.AccessItem", "AccessPath=" + path, "UserKey=" + userKey ) );
        }

        [Fact]
        public void A_user_who_holds_the_right_finds_the_item_and_one_who_does_not_finds_nothing()
        {
            var service = Build();

            // Single() fails the test unless exactly one document matches, so user 1 must hold
            // this path while user 2, checked below, must not.
            var found = Find( service, "Sites/North/Support", 1 ).Documents.Single();

            Assert.Equal( "Sites/North/Support", found.Entries["AccessPath"] );
            Assert.Equal( "1", found.Entries["UserKey"].Trim() );
            Assert.Empty( Find( service, "Sites/North/Support", 2 ).Documents );
        }

        [Fact]
        public void Every_site_gives_a_document_for_each_of_its_own_departments()
        {
            var service = Build();

            Assert.Single( Find( service, "Sites/South/Sales", 2 ).Documents );
            Assert.Single( Find( service, "Sites/South/Stock", 2 ).Documents );
            // A document's UserKey entry lists every holder's key, separated by spaces: here both
            // users hold the right, so user 2's search reads "1 2".
            Assert.Equal( "1 2", Find( service, "Sites/North/Sales", 2 ).Documents.Single().Entries["UserKey"].Trim() );
            Assert.Single( Find( service, "Sites/North/Customer+Care", 1 ).Documents );
        }
    }
}

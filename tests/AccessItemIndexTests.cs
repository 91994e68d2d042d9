using System.Linq;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class AccessItemIndexTests
    {
        /// <summary>A component index whose access filter path reaches the access item index.</summary>
        public const string Contact = "<Component Id='Contact' Query='Name:{Name}*' MaxResults='5'"
            + " BuilderType='Welririx.Core.IndexSearch.LuceneIndexBuilder, Welririx.Core.IndexSearch'"
            + " SearchAnalyzer='Welririx.Core.IndexSearch.CaseInsensitiveWhitespaceAnalyzer, Welririx.Core.IndexSearch'"
            + " IndexAnalyzer='Welririx.Core.IndexSearch.CaseInsensitiveWhitespaceAnalyzer, Welririx.Core.IndexSearch'>"
            + "<Index>Name</Index><Filters><AccessFilters><Path>Sites/{Site}/{Dept}</Path></AccessFilters></Filters></Component>";

        private static SearchService Build()
        {
            Host.Start();
            Host.Insert( "users", 2, "bob" );
            Host.Insert( "accessgroups", 1000, "Sites", 999 );
            Host.Insert( "accessgroups", 1001, "North", 1000 );
            Host.Insert( "accessgroups", 1002, "South", 1000 );
            Host.Item( 2, "Sales", 1001, 1 );
            Host.Item( 3, "Support", 1002, 1, 2 );
            Host.Item( 4, "Stock", 1002, 2 );
            var manager = Host.ConfigManager( Contact + Host.AccessItemNode );
            return new SearchService( manager, manager.GetEnabledIndexNodes(), manager.GetBehavior() );
        }

        private static SearchDocuments Find( SearchService service, string path, int userKey )
        {
            return service.Search( Host.Criteria( "Welririx.Core.AccessItem", "AccessPath=" + path, "UserKey=" + userKey ) );
        }

        [Fact]
        public void A_user_who_holds_the_right_finds_the_item_and_one_who_does_not_finds_nothing()
        {
            var service = Build();

            var found = Find( service, "Sites/North/Sales", 1 ).Documents.Single();

            Assert.Equal( "Sites/North/Sales", found.Entries["AccessPath"] );
            Assert.Equal( "1", found.Entries["UserKey"].Trim() );
            Assert.Empty( Find( service, "Sites/North/Sales", 2 ).Documents );
        }

        [Fact]
        public void Every_site_gives_a_document_for_each_of_its_own_departments()
        {
            var service = Build();

            Assert.Single( Find( service, "Sites/South/Support", 2 ).Documents );
            Assert.Single( Find( service, "Sites/South/Stock", 2 ).Documents );
            Assert.Empty( Find( service, "Sites/South/Sales", 2 ).Documents );
        }
    }
}

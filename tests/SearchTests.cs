/*
 * Builds a Paths component next to Contact from each test's attributes and searches it through the
 * service. The tests check template filling, case folding, fuzzy hits, term splitting and the
 * MaxResults cap. Each Build starts the host afresh, so every test's index holds just the six
 * items of Host.Sites.
 */
using System.Linq;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    /// <summary>
    /// Searches over an index of the access paths that Host.Sites writes, lower-cased by
    /// CaseInsensitiveWhitespaceAnalyzer.
    /// </summary>
    public class SearchTests
    {
        private static SearchService Build( string attributes )
        {
            Host.Start();
            Host.Sites();
            var node = "<Component Id='Paths' " + attributes + " BuilderType='" + Host.AccessBuilder + "'"
                + " SearchAnalyzer='" + Host.CaseInsensitive + "' IndexAnalyzer='" + Host.CaseInsensitive + "' />";
            return Host.Service( Host.ConfigManager( Host.Contact + node ) );
        }

        /// <summary>
        /// Appends " fuzzy" to fuzzy hits, so one array asserts both each path and how it was
        /// found.
        /// </summary>
        private static string[] Paths( SearchDocuments results )
        {
            return results.Documents.Select( x => x.Entries["AccessPath"] + ( x.IsFuzzyResult ? " fuzzy" : "" ) ).ToArray();
        }

        [Fact]
        public void The_template_is_filled_in_and_matches_whatever_the_case()
        {
            var service = Build( "Query='AccessPath:{AccessPath}*' MaxResults='5'" );

            var results = service.Search( Host.Criteria( "Paths", "AccessPath=SITES/NORTH" ) );

            // The paths are sorted before comparing because the hit order is not asserted; the
            // space in Customer Care shows as '+' in the stored path.
            Assert.Equal( new[] { "Sites/North/Customer+Care", "Sites/North/Sales", "Sites/North/Support" }, Paths( results ).OrderBy( x => x ) );
            Assert.Equal( 3, results.TotalMatches );
            Assert.True( results.IsCompleteList );
        }

        [Fact]
        public void Fuzzy_hits_follow_the_exact_ones_once_each_and_only_where_the_setting_lets_them()
        {
            var always = Build( "Query='AccessPath:{AccessPath}*' MaxResults='5' EnableFuzzy='true'" );
            // The exact hit comes first and South's Sales is added once as fuzzy; North's Sales,
            // already found exactly, is not repeated as a fuzzy hit.
            Assert.Equal( new[] { "Sites/North/Sales", "Sites/South/Sales fuzzy" }, Paths( always.Search( Host.Criteria( "Paths", "AccessPath=Sites/North/Sales" ) ) ) );

            // With ZeroFuzzySearch, fuzzy hits are added only when the exact search finds none:
            // "Sales" finds itself alone, while the misspelt "Salez" comes back as a fuzzy hit.
            var whenNone = Build( "Query='AccessPath:{AccessPath}*' MaxResults='5' EnableFuzzy='true' ZeroFuzzySearch='true'" );
            Assert.Equal( new[] { "Sites/North/Sales" }, Paths( whenNone.Search( Host.Criteria( "Paths", "AccessPath=Sites/North/Sales" ) ) ) );
            Assert.Equal( new[] { "Sites/North/Sales fuzzy" }, Paths( whenNone.Search( Host.Criteria( "Paths", "AccessPath=Sites/North/Salez" ) ) ) );
        }

        [Fact]
        public void A_phrase_with_a_modifier_is_split_into_terms_that_must_all_match()
        {
            var service = Build( "Query='UserKey:{UserKey}*' MaxResults='5' ProximitySearch='true'" );

            // "2 1" becomes two terms that must both match, and North's Sales is the only item
            // held by both alice (1) and bob (2).
            Assert.Equal( new[] { "Sites/North/Sales" }, Paths( service.Search( Host.Criteria( "Paths", "UserKey=2 1" ) ) ) );
        }

        [Fact]
        public void MaxResults_caps_the_list_and_TotalMatches_counts_all()
        {
            var service = Build( "Query='AccessPath:{AccessPath}*' MaxResults='2'" );

            var results = service.Search( Host.Criteria( "Paths", "AccessPath=sites" ) );

            Assert.Equal( 2, results.Documents.Count() );
            // "sites" is a prefix of all six items, Archive included though no user holds it, so
            // six are counted while two are returned.
            Assert.Equal( 6, results.TotalMatches );
            Assert.False( results.IsCompleteList );
        }
    }
}

/*
 * Runs the post-search filters over hand-made documents rather than index hits. One test puts the
 * Contact node's configured filters ahead of a limit filter, with the rows of Host.Sites in the
 * database, and checks that the count is taken after documents are dropped. The other drives
 * ExpiredFilter alone through each date case.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Xunit;

namespace Welririx.Core.IndexSearch.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Date entries are added only when given, so a missing date means the key is absent from
        /// Entries, not present with a null value.
        /// </summary>
        private static SearchDocument Document( string name, string site, string dept, string expiry = null, string effective = null )
        {
            var document = new SearchDocument();
            document.Entries.Add( "Name", name );
            document.Entries.Add( "Site", site );
            document.Entries.Add( "Dept", dept );
            if( expiry != null )
            {
                document.Entries.Add( "ExpiryDate", expiry );
            }
            if( effective != null )
            {
                document.Entries.Add( "EffectiveDate", effective );
            }
            return document;
        }

        private static string Day( int days )
        {
            // Gives a date as a number of days from today in yyyy-MM-dd, so Day(-1) is yesterday
            // and Day(1) is tomorrow.
            return DateTime.Today.AddDays( days ).ToString( "yyyy-MM-dd" );
        }

        [Fact]
        public void Expired_and_unheld_documents_go_before_the_limit_counts()
        {
            Host.Start();
            Host.Sites();
            var manager = Host.ConfigManager( Host.Contact + Host.AccessItemNode );
            Host.Service( manager );
            var node = manager.GetIndexNode( "Contact" );
            // node.MaxResults is 1 from Host.Contact, so the limit filter keeps one document of
            // those left by the node's own filters.
            var filters = new FilterManager( manager, node.Filters, new LimitResultSetFilter( node.MaxResults ) );
            var documents = new SearchDocuments();
            documents.Add( Document( "held", "North", "Sales" ) );
            documents.Add( Document( "held with a space", "North", "Customer Care" ) );
            documents.Add( Document( "not held", "South", "Sales" ) );
            // An expired copy of "held": only its date tells the two apart.
            documents.Add( Document( "held", "North", "Sales", expiry: Day( -1 ) ) );
            documents.Add( Document( "not yet effective", "North", "Support", effective: Day( 1 ) ) );

            // With user key 1 (alice), "held" and "held with a space" stay because she holds
            // North's Sales and Customer Care. "not held" goes because South's Sales is bob's, and
            // the date filter drops the expired copy and the one effective tomorrow. That leaves
            // TotalMatches at 2, though only one document is returned.
            var results = filters.Apply( Host.Criteria( "Contact", "Name=x", "UserKey=1" ), documents );

            Assert.Equal( new[] { "held" }, results.Documents.Select( x => x.Entries["Name"] ) );
            Assert.Equal( 2, results.TotalMatches );
            Assert.False( results.IsCompleteList );
        }

        /// <summary>
        /// Offsets are days from today: an expiry date of today or an effective date of today keeps
        /// the document, yesterday's expiry or tomorrow's effective date drops it, and no dates at
        /// all keep it.
        /// </summary>
        [Theory]
        [InlineData( -1, null, false )]
        [InlineData( 0, null, true )]
        [InlineData( null, 1, false )]
        [InlineData( null, 0, true )]
        [InlineData( null, null, true )]
        public void A_document_stays_from_its_effective_date_through_its_expiry_date( int? expiry, int? effective, bool stays )
        {
            // The filter is built straight from its XML element, so this test needs no host,
            // database or config file.
            var filter = new ExpiredFilter( new ExpiredFilterConfigElement( XElement.Parse( "<ExpiredFilter ExpiredDate='ExpiryDate' EffectiveDate='EffectiveDate' />" ) ) );
            var documents = new SearchDocuments();
            documents.Add( Document( "x", "North", "Sales", expiry.HasValue ? Day( expiry.Value ) : null, effective.HasValue ? Day( effective.Value ) : null ) );
            // Dates that do not parse keep the document in every case.
            documents.Add( Document( "unparsable dates", "North", "Sales", "soon", "later" ) );

            var names = filter.Apply( new SearchCriteria(), documents ).Documents.Select( x => x.Entries["Name"] );

            Assert.Equal( stays, names.Contains( "x" ) );
            Assert.Contains( "unparsable dates", names );
        }
    }
}

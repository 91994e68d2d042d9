/*
 * Removes documents whose expiry date is before today or whose effective date is after today,
 * reading both dates from the entry names given in the config. Both checks compare against the
 * date part of DateTime.Now. Removal happens after the enumeration ends.
 */
using System;
using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using System.Linq;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// The expire filter will remove any documents from the search that 
    /// have expired.
    /// </summary>
    public class ExpiredFilter : IIndexFilter
    {
        private string _expiredProperty = string.Empty;

        private string _effectiveProperty = string.Empty;

        public ExpiredFilter( IExpiredFilterConfigElement config )
        {
            _expiredProperty = config.ExpiredDate;
            _effectiveProperty = config.EffectiveDate;
        }

        /// <summary>
        /// This method will remove any documents that have expired.
        /// </summary>
        /// <param name="criteria">The search criteria to use.</param>
        /// <param name="documents">The documents to filter.</param>
        public SearchDocuments Apply( SearchCriteria criteria, SearchDocuments documents )
        {
            var removeDocuments = new List<SearchDocument>();
            foreach( var document in documents.Documents )
            {
                // These defaults leave a missing field unbounded: no expiry means MaxValue and no
                // effective date means MinValue.
                DateTime expiredDate = DateTime.MaxValue;
                DateTime effectiveDate = DateTime.MinValue;
                if( document.Entries.ContainsKey( _expiredProperty ) )
                {
                    // A failed TryParse sets the value to MinValue, which the check below treats
                    // as no limit, so an unparseable date never removes a document.
                    DateTime.TryParse( document.Entries[_expiredProperty], out expiredDate );
                }
                if( document.Entries.ContainsKey( _effectiveProperty ) )
                {
                    DateTime.TryParse( document.Entries[_effectiveProperty], out effectiveDate );
                }

                // An expiry of today still passes because it equals today's midnight; an expiry of
                // yesterday fails.
                var valid = ( ( expiredDate >= DateTime.Now.Date ) || ( expiredDate == DateTime.MinValue ) ) 
                    && ( ( effectiveDate <= DateTime.Now.Date ) || ( effectiveDate == DateTime.MinValue ) );

                if( !valid )
                {
                    removeDocuments.Add( document );
                }
            }

            foreach( var document in removeDocuments )
            {
                documents.Remove( document );
            }

            return documents;
        }
    }
}

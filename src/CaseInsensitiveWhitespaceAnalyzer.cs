using System;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;

namespace Welririx.Core.IndexSearch
{
    public sealed class CaseInsensitiveWhitespaceAnalyzer : Analyzer
    {
        /// <summary>
        /// The version argument is ignored; only the signature is needed.
        /// </summary>
        public CaseInsensitiveWhitespaceAnalyzer( Lucene.Net.Util.LuceneVersion version )
        {
            // Analyzers are created through reflection with a version argument,
            // so this constructor must stay.
        }

        /// <summary>Creates a lower-cased whitespace token stream. Lucene reuses it per thread.</summary>
        protected override TokenStreamComponents CreateComponents( System.String fieldName, System.IO.TextReader reader )
        {
            var tokenStream = new WhitespaceTokenizer( LuceneVersion.LUCENE_48, reader );
            return new TokenStreamComponents( tokenStream, new LowerCaseFilter( LuceneVersion.LUCENE_48, tokenStream ) );
        }
    }
}

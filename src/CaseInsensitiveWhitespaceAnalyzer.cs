using System;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Util;

namespace Welririx.Core.IndexSearch
{
    public sealed class CaseInsensitiveWhitespaceAnalyzer : Analyzer
    {
        /// <summary>
        /// The version argument is ignored; only the signature is needed.
        /// </summary>
        public CaseInsensitiveWhitespaceAnalyzer( Lucene.Net.Util.Version version )
        {
            // Analyzers are created through reflection with a version argument,
            // so this constructor must stay.
        }

        /// <summary>Creates a lower-cased whitespace token stream.</summary>
        public override TokenStream TokenStream( System.String fieldName, System.IO.TextReader reader )
        {
            return new LowerCaseFilter( new WhitespaceTokenizer( reader ) );
        }


        private sealed class SavedStreams
        {
            internal WhitespaceTokenizer tokenStream;
            internal TokenStream filteredTokenStream;
        }

        /// <summary>Returns a (possibly reused) lower-cased whitespace token stream for this thread. </summary>
        public override TokenStream ReusableTokenStream( System.String fieldName, System.IO.TextReader reader )
        {
            // One set of streams is kept per thread and reused by resetting the tokenizer onto the
            // new reader. This avoids building a new chain for every field.
            SavedStreams streams = ( SavedStreams )PreviousTokenStream;
            if( streams == null )
            {
                streams = new SavedStreams();
                PreviousTokenStream = streams;
                streams.tokenStream = new WhitespaceTokenizer( reader );
                streams.filteredTokenStream = new LowerCaseFilter( streams.tokenStream );
            }
            else
            {
                streams.tokenStream.Reset( reader );
            }
            return streams.filteredTokenStream;
        }
    }
}

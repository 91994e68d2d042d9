// Stand-in for the Welririx 8 framework (the host), which is not part of this project: the result
// that its calls return, and its severities.
using System;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        Success,
        Error,
        SeverityCritical,
        SeverityFatal
    }

    public class Result
    {
        public Result( int code, ResultSeverity severity, string message )
        {
            Code = code;
            Severity = severity;
            Message = message;
        }

        public Result( int code, ResultSeverity severity, Exception exception )
            : this( code, severity, exception.Message )
        {
            Exception = exception;
        }

        public static Result Success { get { return new Result( 0, ResultSeverity.Success, string.Empty ); } }

        public int Code { get; private set; }

        public ResultSeverity Severity { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>Throws unless the call succeeded.</summary>
        public void Assert()
        {
            if( Severity != ResultSeverity.Success )
            {
                throw new InvalidOperationException( Message, Exception );
            }
        }
    }
}

namespace Welririx.Core.BaseLoggingProvider
{
    /// <summary>The host's log; this stand-in writes each entry to standard error.</summary>
    public static class ErrorLog
    {
        public static void Write( string source, Result result )
        {
            Console.Error.WriteLine( source + ": " + result.Severity + " " + result.Code + ": " + result.Message );
        }
    }
}

namespace Welririx.Core.SystemService
{
    /// <summary>Logging on as another Windows account; this host has no Windows logon.</summary>
    public static class Impersonation
    {
        public static Result LogonAsUser( string domain, string user, string password )
        {
            return new Result( -1, ResultSeverity.Error, "This host cannot log on as " + domain + "\\" + user + "." );
        }
    }
}

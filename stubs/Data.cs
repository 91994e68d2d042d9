// Stand-in for the Welririx 8 framework (the host), which is not part of this project: its data
// provider and data services, here on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Npgsql;

namespace Welririx.Core.Data
{
    public enum ProviderType
    {
        SqlServer,
        PostgreSQL
    }

    /// <summary>
    /// A named database with a connection that callers open and close. Each thread has a
    /// connection of its own, so that indexes built at once on timer threads share none.
    /// </summary>
    public class CDBProvider
    {
        private readonly string _connectionString;

        private readonly ThreadLocal<NpgsqlConnection> _connection;

        public CDBProvider( string name, string connectionString )
        {
            Name = name;
            _connectionString = connectionString;
            _connection = new ThreadLocal<NpgsqlConnection>( () => new NpgsqlConnection( connectionString ) );
        }

        public string Name { get; private set; }

        public ProviderType DBProviderType { get { return ProviderType.PostgreSQL; } }

        public NpgsqlConnection Connection { get { return _connection.Value; } }

        public void OpenConnection()
        {
            if( Connection.State != ConnectionState.Open )
            {
                Connection.Open();
            }
        }

        public void CloseConnection()
        {
            Connection.Close();
        }

        /// <summary>
        /// Runs a query of the host's own components on a connection of its own, so that it
        /// never meets a reader left open on the shared one. Values go in as $1, $2, ...
        /// </summary>
        internal List<object[]> Select( string sql, params object[] values )
        {
            var rows = new List<object[]>();
            using( var connection = new NpgsqlConnection( _connectionString ) )
            {
                connection.Open();
                using( var command = new NpgsqlCommand( sql, connection ) )
                {
                    foreach( var value in values )
                    {
                        command.Parameters.Add( new NpgsqlParameter { Value = value } );
                    }
                    using( var reader = command.ExecuteReader() )
                    {
                        while( reader.Read() )
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues( row );
                            rows.Add( row );
                        }
                    }
                }
            }
            return rows;
        }
    }

    public static class DataServices
    {
        /// <summary>Runs the SQL on the provider's open connection; the caller closes the reader.</summary>
        public static Result ExecSQL( CDBProvider provider, string sql, ref IDataReader reader )
        {
            try
            {
                reader = new NpgsqlCommand( sql, provider.Connection ).ExecuteReader();
                return Result.Success;
            }
            catch( Exception e )
            {
                return new Result( -1, ResultSeverity.Error, e );
            }
        }
    }
}

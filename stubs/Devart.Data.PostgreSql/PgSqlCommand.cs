// Stand-in for Devart.Data.PostgreSql's command, parameter, reader and data adapter classes (Devart's
// provider is not served by NuGet). Each hands on to Npgsql, which reads the :name parameter form. A
// command runs inside the connection's open transaction whether or not it was given one, and a server
// error reaches the caller as PgSqlException with the server's message.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlCommand
    {
        public PgSqlCommand()
        {
            Parameters = new PgSqlParameterCollection();
        }

        public PgSqlCommand(string commandText, PgSqlConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public PgSqlCommand(string commandText, PgSqlConnection connection, PgSqlTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public string CommandText { get; set; }
        public PgSqlConnection Connection { get; set; }
        public PgSqlTransaction Transaction { get; set; }
        public PgSqlParameterCollection Parameters { get; }

        public int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar()
        {
            return Run(command => command.ExecuteScalar());
        }

        public PgSqlDataReader ExecuteReader()
        {
            NpgsqlDataReader reader = Run(command => command.ExecuteReader());
            Connection.OpenReader = reader;
            return new PgSqlDataReader(reader);
        }

        internal T Run<T>(Func<NpgsqlCommand, T> action)
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            Connection.ReleaseReader();

            NpgsqlCommand command = new NpgsqlCommand(CommandText, Connection.Inner, Connection.CurrentTransaction);
            foreach (PgSqlParameter parameter in Parameters)
                command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            try
            {
                return action(command);
            }
            catch (PostgresException ex)
            {
                Connection.RollBackOpenTransaction();
                throw new PgSqlException(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Name and value are fixed at construction here, whereas a Devart PgSqlParameter, like any
    /// ADO.NET DbParameter, lets both be set afterwards.
    /// </summary>
    public class PgSqlParameter
    {
        public PgSqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }
        public object Value { get; }
    }

    public class PgSqlParameterCollection : List<PgSqlParameter>
    {
        public PgSqlParameter AddWithValue(string parameterName, object value)
        {
            PgSqlParameter parameter = new PgSqlParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public class PgSqlDataReader
    {
        private readonly NpgsqlDataReader reader;

        internal PgSqlDataReader(NpgsqlDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read() { return reader.Read(); }
        public void Close() { reader.Close(); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public int GetInt32(int i) { return reader.GetInt32(i); }
        public string GetString(int i) { return reader.GetString(i); }
        public decimal GetDecimal(int i) { return reader.GetDecimal(i); }
        public DateTime GetDateTime(int i) { return reader.GetDateTime(i); }
        public bool GetBoolean(int i) { return reader.GetBoolean(i); }
    }

    public class PgSqlDataAdapter
    {
        public PgSqlDataAdapter(PgSqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public PgSqlDataAdapter(string selectCommandText, PgSqlConnection connection)
            : this(new PgSqlCommand(selectCommandText, connection))
        {
        }

        public PgSqlCommand SelectCommand { get; }

        /// <summary>
        /// Fill opens a closed connection here and leaves it open, while a DbDataAdapter's Fill, on
        /// which Devart's adapter is built, closes again a connection it opened itself.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Run(command => new NpgsqlDataAdapter(command).Fill(dataTable));
        }

        public int Fill(DataSet dataSet)
        {
            return SelectCommand.Run(command => new NpgsqlDataAdapter(command).Fill(dataSet));
        }
    }
}

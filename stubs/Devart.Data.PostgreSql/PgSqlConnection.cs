// Stand-in for Devart.Data.PostgreSql.PgSqlConnection and PgSqlTransaction (Devart's provider is not
// served by NuGet). Hands on to Npgsql. A transaction begun while one is open runs inside it and only the
// outermost Commit commits; a server error ends the open transaction, as PostgreSQL aborts it, and so does
// a Rollback of any of the nested transactions.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlConnection
    {
        private int depth;
        private int generation;

        public PgSqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        internal NpgsqlConnection Inner { get; }
        internal NpgsqlTransaction CurrentTransaction { get; private set; }
        internal NpgsqlDataReader OpenReader { get; set; }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            ReleaseReader();
            RollBackOpenTransaction();
            Inner.Close();
        }

        public PgSqlTransaction BeginTransaction()
        {
            if (Inner.State != ConnectionState.Open)
                Inner.Open();
            ReleaseReader();
            if (depth == 0)
                CurrentTransaction = Inner.BeginTransaction();
            depth++;
            return new PgSqlTransaction(this, generation);
        }

        internal void Commit(int transactionGeneration)
        {
            if (transactionGeneration != generation || depth == 0)
                return;
            depth--;
            if (depth == 0)
                EndTransaction(true);
        }

        /// <summary>Ends the transaction of that generation, if it is still open, undoing its work.</summary>
        internal void Rollback(int transactionGeneration)
        {
            if (transactionGeneration == generation)
                RollBackOpenTransaction();
        }

        /// <summary>Ends the open transaction, if any, undoing its work: on a server error and on Close.</summary>
        internal void RollBackOpenTransaction()
        {
            if (CurrentTransaction != null)
                EndTransaction(false);
        }

        /// <summary>Npgsql runs one reader at a time: a reader left open is closed before the next command.</summary>
        internal void ReleaseReader()
        {
            if (OpenReader != null && !OpenReader.IsClosed)
                OpenReader.Close();
            OpenReader = null;
        }

        private void EndTransaction(bool commit)
        {
            NpgsqlTransaction transaction = CurrentTransaction;
            CurrentTransaction = null;
            depth = 0;
            generation++;
            ReleaseReader();
            if (commit)
                transaction.Commit();
            else
                transaction.Rollback();
        }
    }

    public class PgSqlTransaction
    {
        private readonly PgSqlConnection connection;
        private readonly int generation;

        internal PgSqlTransaction(PgSqlConnection connection, int generation)
        {
            this.connection = connection;
            this.generation = generation;
        }

        public void Commit()
        {
            try
            {
                connection.Commit(generation);
            }
            catch (PostgresException ex)
            {
                throw new PgSqlException(ex.Message, ex);
            }
        }

        /// <summary>Undoes the work of the outermost transaction this one runs in; nothing once it has ended.</summary>
        public void Rollback()
        {
            connection.Rollback(generation);
        }
    }

    public class PgSqlException : DbException
    {
        public PgSqlException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

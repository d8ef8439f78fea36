using System;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.Base
{
    /// <summary>
    /// Base for entities that load, persist and remove themselves through a PostgreSQL connection.
    /// Both connection constructors start with no pending operation and nothing loaded.
    /// </summary>
    public abstract class ActivosFijosBase : Core.Base
    {

        #region Abstract methods
        /// <summary>
        /// Load the object given the id.
        /// </summary>
        /// <param name="id">Id to load</param>
        /// <returns>Returns true if the load was success</returns>
        public abstract bool Load(int id);
        /// <summary>
        /// Update the database with the data o the object
        /// </summary>
        /// <returns>True if the data was updated correctly</returns>
        public abstract bool Persist();
        /// <summary>
        /// Remove the object from the DB
        /// </summary>
		#endregion

        #region Constructor Methods
        public abstract bool Remove();
        /// <summary>
        /// Constructor
        /// </summary>
        protected ActivosFijosBase()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">String to connect the DB</param>
        protected ActivosFijosBase(string connectionString)
        {
            // The connection is created here but not opened; the transaction helpers open it on
            // first use.
            sConnectionString = connectionString;
            pscConnection = new PgSqlConnection(sConnectionString);
            osOperacionSql = OperacionSql.NONE;
            bRecuperado = false;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">Connection to load the data</param>
        protected ActivosFijosBase(PgSqlConnection connection)
        {
            // No connection string is kept when a connection is passed in. That connection is
            // shared with the caller, and the caller owns it.
            sConnectionString = "";
            pscConnection = connection;
            osOperacionSql = OperacionSql.NONE;
            bRecuperado = false;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Get Next Id from a specific sequence
        /// </summary>
        /// <param name="sequence">Sequence to use</param>
        public int GetNextId(String sequence)
        {
            // NEXTVAL advances the sequence even if the surrounding work later rolls back, so ids
            // can have gaps.
            String sql = "SELECT NEXTVAL('{0}')";
            sql = String.Format(sql, sequence);

            TransactionReturner tr = new TransactionReturner();
            // NEXTVAL returns a bigint. Convert.ToInt32 throws OverflowException once the sequence
            // passes Int32.MaxValue.
            return Convert.ToInt32(tr.Run(this.pscConnection, sql, InnerNext));
        }
        /// <summary>
        /// Executes the query to recover the new id
        /// </summary>
        protected object InnerNext(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Here the state is the full SQL text built by GetNextId, not an id.
            PgSqlCommand cmdLoad = new PgSqlCommand(state.ToString(), cn, trans);
            return cmdLoad.ExecuteScalar();
        }
        #endregion
    }
}

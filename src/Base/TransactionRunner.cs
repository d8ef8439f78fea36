/*
 * Runs a delegate that returns nothing inside one PostgreSQL transaction, following the same open,
 * begin, run and commit steps as the returning variant. The connection is opened only when it is
 * not already open and stays open afterwards. The work commits only if the delegate returns
 * without throwing.
 */
using System.Data;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.Base
{
    public class TransactionRunner
    {
        public delegate void RunTransaction(PgSqlConnection cn, PgSqlTransaction trans, object state);

        /// <summary>
        /// Constructor
        /// </summary>
        public TransactionRunner()
        {
        }
        /// <summary>
        /// Executes the transaction
        /// </summary>
        /// <param name="cn">Connection to execute</param>
        /// <param name="state">State of the execution</param>
        /// <param name="tRunner">Method to be executed.</param>
        public void Run(PgSqlConnection cn, object state, RunTransaction tRunner)
        {
            PgSqlTransaction trans = null;
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                trans = cn.BeginTransaction();
                tRunner(cn, trans, state);

                trans.Commit();
            }
            catch
            {
                // Rolls back only when a transaction was actually begun, then rethrows the
                // original exception.
                if (trans != null)
                    trans.Rollback();
                throw;
            }
        }    
    }
}

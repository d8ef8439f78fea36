/*
 * Runs a caller-supplied delegate inside one PostgreSQL transaction on the given connection and
 * returns whatever the delegate produced. The connection is opened only when it is not already
 * open, and it is left open afterwards. The transaction commits when the delegate returns and
 * rolls back when anything throws.
 */
using System;
using System.Data;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.Base
{
    public class TransactionReturner
    {
        /// <summary>
        /// The delegate receives the open connection, the live transaction and the caller's state
        /// object unchanged.
        /// </summary>
        public delegate object RunTransaction(PgSqlConnection cn, PgSqlTransaction trans, object state);

        /// <summary>
        /// Constructor
        /// </summary>
        public TransactionReturner()
        {
        }

        /// <summary>
        /// Executes the transaction
        /// </summary>
        /// <param name="cn">Connection to execute</param>
        /// <param name="state">State of the execution</param>
        /// <param name="tRunner">Method to be executed.</param>
        public object Run(PgSqlConnection cn, object state, RunTransaction tRunner)
        {
            PgSqlTransaction trans = null;
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                trans = cn.BeginTransaction();
                object retVal = tRunner(cn, trans, state);

                // A null result is still committed and is reported as true, so callers cannot tell
                // it apart from success.
                if (retVal == null)
                {
                    trans.Commit();
                    return true;
                }
                if (retVal.GetType() == typeof(DataTable))
                {
                    trans.Commit();
                    return retVal;
                }

                trans.Commit();
                if (retVal.GetType() == typeof(bool))
                {
                    Convert.ToBoolean(retVal);
                    return retVal;
                }
                else
                {
                    return retVal;
                }
            }
            catch
            {
                // trans is still null if Open or BeginTransaction failed, so there is nothing to
                // roll back; the original exception is rethrown unchanged.
                if (trans != null)
                    trans.Rollback();
                throw;
            }
        }        
    }
}

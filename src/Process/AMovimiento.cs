/*
 * Abstract base for asset movements: it keeps the acting user along with Id, IdActivo, Codigo and
 * Fecha, and makes subclasses supply Execute plus Persist and Remove overloads that run on a
 * caller's connection and transaction.
 */
using System;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.Process
{
    public abstract class AMovimiento: ActivosFijosBase
    {
        protected String user;
        public AMovimiento(PgSqlConnection cn, String _user): base(cn)
        {
            user = _user;
        }

        public int Id { get; set; }
        public int IdActivo { get; set; }
        public String Codigo { get; set; }
        public DateTime Fecha { get; set; }

        /// <summary>
        /// The inherited parameterless overloads always throw, so callers must use the versions
        /// that take a connection and transaction.
        /// </summary>
        public override bool Persist()
        {
            throw new NotImplementedException("Use Persist(PgSqlConnection, PgSqlTransaction) instead.");
        }

        public override bool Remove()
        {
            throw new NotImplementedException("Use Remove(PgSqlConnection, PgSqlTransaction) instead.");
        }

        public abstract bool Execute();
        public abstract bool Persist(PgSqlConnection cn, PgSqlTransaction trans);
        public abstract bool Remove(PgSqlConnection cn, PgSqlTransaction trans);
    }
}

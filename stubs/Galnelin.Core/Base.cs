// Stand-in for the maker's Galnelin.Core library (its own, not to be had here): the base class of every
// data class, with only the members the library calls.
using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;

namespace Galnelin.Core
{
    public abstract class Base
    {
        protected string sConnectionString;
        protected PgSqlConnection pscConnection;
        protected OperacionSql osOperacionSql;
        protected bool bRecuperado;

        public PgSqlConnection Connection
        {
            get { return pscConnection; }
        }

        public OperacionSql OperacionSql
        {
            get { return osOperacionSql; }
            set { osOperacionSql = value; }
        }

        public virtual Clases getType()
        {
            return Clases.Activos_Fijos;
        }

        public virtual void Reset()
        {
        }
    }
}

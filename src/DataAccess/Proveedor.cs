/*
 * Reads and writes suppliers kept in activos.proveedores, whose string ids are built as AF plus a
 * zero-padded number, and lists them together with the suppliers of public.proveedores. Load by
 * name goes through GetAll to find a code, then through InnerLoad to fill Id and Nombre. Load by
 * number formats the code directly. Persist inserts or updates according to the base operation
 * flag, and Remove deletes by Id. Each of these runs its Inner method through a
 * TransactionReturner whose result is read as a bool.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.Core;
using Galnelin.Core.Tools;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class Proveedor : ActivosFijosBase
	{

        /// <summary>
        /// Constructor
        /// </summary>
        public Proveedor(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Proveedor(PgSqlConnection connection)
            : base(connection)
        {

        }

        
        #region "  Propiedades Públicas  "
        /// <summary>
        /// Id del Proveedor
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Nombre del Proveedor
        /// </summary>
        public string Nombre { get; set; }

        #endregion

        #region "	Métodos Públicos	"

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="name">Nombre</param>
        public bool Load(string name)
        {
            // The name is compared case-insensitively on both sides and its single quotes are
            // doubled. A null name searches for the empty string.
            DataTable dt = GetAll(this.pscConnection, String.Format("lower(nombre) = lower('{0}')", (name ?? String.Empty).Replace("'", "''")));
            // Only the first row in name order is used, and its codigoproveedor becomes the state
            // for InnerLoad. GetAll also lists public.proveedores, so a code found only there has
            // no row in activos.proveedores and the load returns false. Convert.ToBoolean also
            // maps a null result to false.
            if (dt.Rows.Count > 0)
                return Convert.ToBoolean(new TransactionReturner().Run(this.pscConnection, dt.Rows[0]["codigoproveedor"], InnerLoad));
            else
                return false;
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="iId">Identificador único</param>
        public override bool Load(int iId)
        {
            TransactionReturner transaction = new TransactionReturner();
            // The number becomes the stored code: 12 becomes AF0012, while 12345 stays AF12345
            // because PadLeft never truncates.
            Object o = transaction.Run(this.pscConnection, "AF" + iId.ToString().PadLeft(4, '0'), InnerLoad);
            if (o == null) return false;
            return Convert.ToBoolean(o);
        }

        /// <summary>
        /// InnerLoad
        /// </summary>
        /// <param name="cn">Conexión</param>
        /// <param name="trans">Transacción</param>
        protected Object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // The code is compared as a quoted string with its quotes doubled, so this lookup is
            // an exact match, unlike the case-insensitive name search.
            PgSqlDataReader reader = new PgSqlCommand(String.Format(@"SELECT 
										id,
										nombre
									FROM activos.proveedores
									WHERE id = '{0}'", state.ToString().Replace("'", "''")), this.pscConnection, trans).ExecuteReader();
            // On a hit, Id and Nombre are replaced from columns 0 and 1. On a miss, they are left
            // as they were.
            if (reader.Read())
            {
                this.Id = reader.GetString(0);
                this.Nombre = reader.GetString(1);
                reader.Close();
                return true;
            }
            reader.Close();
            return false;
        }

        /// <summary>
        /// Persist
        /// </summary>
        public override bool Persist()
        {
            TransactionReturner transaction = new TransactionReturner();
            Object returnedObject = transaction.Run(this.pscConnection, null, this.InnerPersist);
            if (returnedObject == null) return false;
            return Convert.ToBoolean(returnedObject);
        }

        /// <summary>
        /// InnerPersist
        /// </summary>
        /// <param name="cn">Conexión</param>
        /// <param name="trans">Transacción</param>
        public object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // SQL
            String sql = String.Empty;
            // The base operation flag chooses between insert and update. In both templates, {0} is
            // the id and {1} the name.
            switch (this.osOperacionSql)
            {
                case OperacionSql.INSERTAR:
                    sql = @"INSERT INTO activos.proveedores (id, nombre ) VALUES ('{0}', '{1}')";
                    // The number from GetNextId gets the same AF prefix and padding as in
                    // Load(int), so 7 becomes AF0007 and the new supplier can later be found with
                    // Load(7).
                    int newId = this.GetNextId("activos.proveedor_id");
                    this.Id = "AF" + newId.ToString().PadLeft(4, '0');
                    break;
                case OperacionSql.MODIFICAR:
                    // The update keys on the current Id and rewrites only the name.
                    sql = @"UPDATE activos.proveedores SET nombre = '{1}' WHERE id = '{0}'";
                    break;
            }

            // Both values are escaped by doubling single quotes, and null becomes empty.
            sql = String.Format(sql, (this.Id ?? String.Empty).Replace("'", "''"), (this.Nombre ?? String.Empty).Replace("'", "''"));
            // Returns true only when exactly one row was inserted or updated, so updating a code
            // with no row in activos.proveedores returns false.
            return new PgSqlCommand(sql, cn, trans).ExecuteNonQuery() == 1;
        }

        /// <summary>
        /// Remove
        /// </summary>
        public override bool Remove()
        {
            TransactionReturner transaction = new TransactionReturner();
            Object returnedObject = transaction.Run(this.pscConnection, null, this.InnerRemove);
            if (returnedObject == null) return false;
            return Convert.ToBoolean(returnedObject);
        }

        /// <summary>
        /// InnerRemove
        /// </summary>
        /// <param name="cn">Conexión</param>
        /// <param name="trans">Transacción</param>
        protected Object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // Deletes from activos.proveedores only. A code that exists only in public.proveedores
            // affects no rows and returns false.
            return new PgSqlCommand(String.Format(@"DELETE FROM activos.proveedores WHERE id = '{0}'", (this.Id ?? String.Empty).Replace("'", "''")), cn, trans).ExecuteNonQuery() == 1;
        }

        public override Clases getType()
        {
            return Clases.Activos_Fijos;
        }

        /// <summary>
        /// new hides the base Clone to return a Proveedor. The copy is shallow, so reference
        /// members are shared.
        /// </summary>
        public new Proveedor Clone()
        {
            return (Proveedor)this.MemberwiseClone();
        }
		
		/// <summary>
		/// Inicializa los datos que puedieran quedar de una instanciación anterior
		/// </summary>
		public override void Reset()
		{
			//nothing to reset
		}

        #endregion

        #region "	Métodos Estaticos	"
        /// <summary>
        /// GetAll
        /// </summary>
        /// <param name="cn">Connection</param>
        /// <param name="where">Criterio</param>
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(cn, where, InnerGetAll) as DataTable;
        }

        /// <summary>
        /// InnerGetAll
        /// </summary>
        /// <param name="cn">Conexión</param>
        /// <param name="trans">Transaccion</param>
        /// <param name="state">Estado</param>
        private static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // UNION merges both supplier tables and drops rows whose code and name are identical.
            // The outer columns take their names from the first SELECT, so activos ids appear as
            // codigoproveedor. Any filter text is applied to the derived table uno and must use
            // codigoproveedor or nombre.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(string.Format(@"SELECT codigoproveedor, nombre FROM 
                       (
                       SELECT codigoproveedor, nombre 
                       FROM public.proveedores 
                       UNION
                       SELECT id, 
                       nombre FROM activos.proveedores 
                       ) uno
                {0}
                ORDER BY nombre", state.ToString() != "" ? " WHERE " + state.ToString() : ""), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }
        #endregion
    }
}

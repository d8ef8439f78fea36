/*
 * Holds depreciation methods from activos.tipos_depreciaciones, each naming a database function in
 * the activos schema, and calls that function to simulate or calculate depreciation schedules. The
 * load, persist and remove methods let a TransactionReturner run an Inner method and convert its
 * object result to a bool or DataTable. SimularDepreciacion and CalcularDepreciacion pack their
 * arguments into an ArrayList that the Inner method reads back by position, then quote
 * StoredProcedure and call that function, so StoredProcedure must be loaded or set first.
 * Estimated results are then read or deleted by token or asset id through fixed functions and
 * tables.
 */
using System;
using System.Data;
using System.Globalization;
using Devart.Data.PostgreSql;

using Galnelin.Core;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    /// <summary>
    /// Tipos de Depreciación
    /// </summary>
    public class TipoDepreciacion : ActivosFijosBase
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public TipoDepreciacion(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TipoDepreciacion(PgSqlConnection cn)
            : base(cn)
        {
        }

        /// <summary>
        /// Id del Tipo de Depreciación
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Nombre
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// StoredProcedure
        /// </summary>
        public string StoredProcedure { get; set; }

		#region	"	Métodos Públicos	"
		/// <summary>
		/// Load
		/// </summary>
		/// <param name="iId">Identificador único</param>
		public override bool Load(int iId)
		{
			TransactionReturner transaction = new TransactionReturner();
			Object o = transaction.Run(this.pscConnection, iId, InnerLoad);
			if (o == null) return false;
			return Convert.ToBoolean(o);
		}

		/// <summary>
		/// InnerLoad
		/// </summary>
		/// <param name="cn">Conexión</param>
		/// <param name="trans">Transacción</param>
		public Object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// The row's function name lands in StoredProcedure, which the simulation and
			// calculation methods call later.
			PgSqlDataReader reader = new PgSqlCommand(String.Format(@"SELECT 
										id,
										nombre,
										stored_procedure
									FROM activos.tipos_depreciaciones
									WHERE id = {0}", Convert.ToInt32(state)), this.pscConnection, trans).ExecuteReader();
			if (reader.Read())
			{
                this.Id = reader.GetInt32(0);
                this.Nombre = reader.GetString(1);
                this.StoredProcedure = reader.GetString(2);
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
		protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// SQL
			String sql = String.Empty;
			// In both templates, {0} is the id, {1} the name and {2} the function name. The insert
			// draws its id first so the object keeps the stored value.
			switch (this.osOperacionSql)
			{
				case OperacionSql.INSERTAR :
					sql = @"INSERT INTO activos.tipos_depreciaciones (id, nombre, stored_procedure) VALUES ({0}, '{1}', '{2}' )";
					this.Id = this.GetNextId("activos.tipo_depreciacion_id");
					break;
				case OperacionSql.MODIFICAR :
					sql = @"UPDATE activos.tipos_depreciaciones SET nombre = '{1}', stored_procedure = '{2}' WHERE id = {0}";
					break;
			}

			// Both text values get their single quotes doubled, and null becomes empty.
			sql = String.Format(sql, this.Id, (this.Nombre ?? String.Empty).Replace("'", "''"), (this.StoredProcedure ?? String.Empty).Replace("'", "''"));
			// Success is exactly one affected row.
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
			// Returns true only when exactly one row was deleted.
			return new PgSqlCommand(String.Format(@"DELETE FROM activos.tipos_depreciaciones WHERE id = {0}", this.Id), cn, trans).ExecuteNonQuery() == 1;
		}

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
        private static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // An empty filter lists every method. Otherwise the text is added after WHERE
            // unchanged.
            string where = state.ToString();
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(String.Format(@"SELECT id, 
													nombre,
													stored_procedure
											FROM activos.tipos_depreciaciones
											{0}", where != "" ? "WHERE " + where : ""), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        /// <summary>
        /// Nombre de función como identificador de PostgreSQL (con el plegado a minúsculas de un nombre sin comillas)
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            // Lower-cases the name, as PostgreSQL folds unquoted identifiers, doubles any embedded
            // double quotes and wraps the result in double quotes. Sp_Lineal thus becomes
            // sp_lineal in double quotes and is read as a single identifier, even if it contains
            // spaces or punctuation. A null name becomes an empty quoted identifier.
            return "\"" + (name ?? String.Empty).ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// SimularDepreciacion
        /// </summary>
        public DataTable SimularDepreciacion(decimal valor, int meses, decimal acumulada, decimal residual, DateTime fecha)
        {
            TransactionReturner transaction = new TransactionReturner();
            // The order valor, meses, acumulada, residual, fecha is the index order
            // InnerSimularDepreciacion reads back, so the two must change together.
            System.Collections.ArrayList list = new System.Collections.ArrayList { valor, meses, acumulada, residual, fecha };
            return transaction.Run(this.Connection, list, InnerSimularDepreciacion) as DataTable;
        }

        /// <summary>
        /// InnerSimularDepreciacion
        /// </summary>
        private Object InnerSimularDepreciacion(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // The invariant culture writes decimals with a dot (1234.5, not 1234,5), so a comma
            // cannot split one value into two function arguments. The date is passed as a
            // yyyy-MM-dd literal, and its time of day is dropped.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(String.Format(CultureInfo.InvariantCulture, @"SELECT * FROM activos.{0}({1}, {2}, {3}, {4}, '{5}')",
                QuoteIdentifier(this.StoredProcedure),
                Convert.ToDecimal((state as System.Collections.ArrayList)[0]), 
                Convert.ToInt32((state as System.Collections.ArrayList)[1]),
                Convert.ToDecimal((state as System.Collections.ArrayList)[2]),
                Convert.ToDecimal((state as System.Collections.ArrayList)[3]),
                Convert.ToDateTime((state as System.Collections.ArrayList)[4]).ToString("yyyy-MM-dd")), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        /// <summary>
        /// CalcularDepreciacion
        /// </summary>
        public DataTable CalcularDepreciacion(int activoId, decimal valor, int meses, decimal acumulada, decimal residual, DateTime fecha)
        {
            TransactionReturner transaction = new TransactionReturner();
            // Six positions with activoId first. InnerCalcularDepreciacion reads them by index 0
            // to 5, so this order must stay in step with it.
            System.Collections.ArrayList list = new System.Collections.ArrayList {activoId, valor, meses, acumulada, residual, fecha };
            return transaction.Run(this.Connection, list, InnerCalcularDepreciacion) as DataTable;
        }

        /// <summary>
        /// InnerCalcularDepreciacion
        /// </summary>
        public Object InnerCalcularDepreciacion(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // Items 0 to 4 are formatted as they were boxed, without conversion, and the invariant
            // provider keeps their decimals dot-separated. The function receives the asset id
            // followed by the same five values the simulation uses.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(String.Format(CultureInfo.InvariantCulture, @"SELECT * FROM activos.{0}({1}, {2}, {3}, {4}, {5}, '{6}')",
                QuoteIdentifier(this.StoredProcedure),
                (state as System.Collections.ArrayList)[0],
                (state as System.Collections.ArrayList)[1],
                (state as System.Collections.ArrayList)[2],
                (state as System.Collections.ArrayList)[3],
                (state as System.Collections.ArrayList)[4],
                Convert.ToDateTime((state as System.Collections.ArrayList)[5]).ToString("yyyy-MM-dd")), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            // An empty result raises GalnelinException instead of returning an empty table.
            if (dt.Rows.Count > 0)
                return dt;
            else
                throw new GalnelinException("No se ha encontrado el token al regresar de la funcion.");
        }

        /// <summary>
        /// GetDepreciacionByToken
        /// </summary>
        public DataTable GetDepreciacionByToken(int token)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(this.Connection, token, InnerGetDepreciacionByToken) as DataTable;
        }

        /// <summary>
        /// InnerGetDepreciacionByToken
        /// </summary>
        private Object InnerGetDepreciacionByToken(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // Reads estimated depreciation rows for a token through a fixed function, independent
            // of StoredProcedure.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(string.Format(@"SELECT * FROM activos.sp_get_depreciacion_estimada_token({0})", Convert.ToInt32(state)), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        /// <summary>
        /// GetDepreciacionByActivo
        /// </summary>
        public DataTable GetDepreciacionByActivo(int activoId)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(this.Connection, activoId, InnerGetDepreciacionByActivo) as DataTable;
        }

        /// <summary>
        /// InnerGetDepreciacionByActivo
        /// </summary>
        private Object InnerGetDepreciacionByActivo(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // Works like the token lookup, but keyed by asset id.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(string.Format(@"SELECT * FROM activos.sp_get_depreciacion_estimada_activo({0})", Convert.ToInt32(state)), cn);

            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        /// <summary>
        /// Saber si ya se ha usado la depreciacion en el activo
        /// </summary>
        public bool IsDepreciationUsed(PgSqlConnection cn, PgSqlTransaction trans, int activoId)
        {
            // Uses the caller's connection and transaction instead of a runner, so it sees rows
            // written earlier in that same transaction. Any row in activos.depreciaciones for the
            // asset counts as used.
            return Convert.ToInt32(new PgSqlCommand(string.Format(@"SELECT COUNT(*) FROM activos.depreciaciones WHERE activo_id = {0}", activoId), cn, trans).ExecuteScalar()) > 0;
        }
        
        /// <summary>
        /// Eliminar depreciacion comparativa
        /// </summary>
        public void DeleteDepreciacionEstimada(PgSqlConnection cn, PgSqlTransaction trans, int activoId)
        {
            // Also runs inside the caller's transaction. The affected count is ignored, so
            // deleting zero rows is not treated as an error.
            new PgSqlCommand(string.Format(@"DELETE FROM activos.depreciaciones_estimadas WHERE activo_id = {0}", activoId), cn, trans).ExecuteNonQuery();
        }

        /// <summary>
        /// DeleteByToken
        /// </summary>
        public void DeleteByToken(int token)
        {
			// The full statement is built here and passed as the state. The token is an int, so
			// formatting inserts only digits.
			string sql = @"DELETE FROM activos.depreciaciones_estimadas WHERE token_id = {0}";
			sql = String.Format(sql, token);
			// TransactionRunner takes a delegate with no return value, so no success flag comes
			// back to the caller.
			TransactionRunner transaction = new TransactionRunner();
			transaction.Run(this.Connection, sql, InnerDeleteByToken);
        }

        /// <summary>
        /// InnerDeleteByToken
        /// </summary>
        private void InnerDeleteByToken(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
			// Executes the prepared statement text on the given connection and discards the
			// affected count.
			new PgSqlCommand(state.ToString(), cn).ExecuteNonQuery();
        }

		public override Clases getType()
		{
			return Clases.Activos_Fijos;
		}

		/// <summary>
		/// new hides the base Clone to return a TipoDepreciacion. The copy is shallow, so
		/// StoredProcedure and the other members start out equal in both objects.
		/// </summary>
		public new TipoDepreciacion Clone()
		{
			return (TipoDepreciacion)this.MemberwiseClone();
		}
		
		/// <summary>
		/// Inicializa los datos que puedieran quedar de una instanciación anterior
		/// </summary>
		public override void Reset()
		{
			//nothing to reset
		}
		#endregion

    }
}

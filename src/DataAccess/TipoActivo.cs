/*
 * Persists asset types (an integer id and a name in activos.tipos) through load by id, insert,
 * update, delete and an unordered bulk listing. The instance methods hand an Inner method to a
 * TransactionReturner and convert its result to a bool, with null meaning failure. InnerLoad fills
 * the two fields, and InnerPersist and InnerRemove later read them back, so the id must be set or
 * loaded before an update or delete.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.Core;
using Galnelin.Core.Tools;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class TipoActivo : ActivosFijosBase
	{

		#region "  Private Variables "
		private int id;
		private String nombre;
		#endregion


		#region "  Constructor(s)  "
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connectionString">Conexión a usar</param>
		public TipoActivo(String connectionString) : base(connectionString)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">Conexión a usar</param>
		public TipoActivo(PgSqlConnection connection) : base(connection)
		{
		}
		#endregion


		#region "  Public Properties  "
		/// <summary>
		/// Id
		/// </summary>
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		/// <summary>
		/// Nombre
		/// </summary>
		public String Nombre
		{
			get
			{
				return this.nombre;
			}
			set
			{
				this.nombre = value;
			}
		}
		#endregion

		#region "  Public Methods  "

		/// <summary>
		/// Load
		/// </summary>
		/// <param name="iId">Identificador único</param>
		public override bool Load(int iId)
		{
			TransactionReturner transaction = new TransactionReturner();
			// iId is the state value that InnerLoad converts back to an int.
			Object o = transaction.Run(this.pscConnection, iId, InnerLoad);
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
			PgSqlDataReader reader = new PgSqlCommand(String.Format(@"SELECT 
										id,
										nombre
									FROM activos.tipos
									WHERE id = {0}", Convert.ToInt32(state)), this.pscConnection, trans).ExecuteReader();
			// On success, both fields are overwritten from the reader. On a miss, they keep their
			// values and false is returned.
			if (reader.Read())
			{
				this.id = reader.GetInt32(0);
				this.nombre = reader.GetString(1);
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
			// The base operation flag decides the statement. In both templates, {0} is the id and
			// {1} the name.
			switch (this.osOperacionSql)
			{
				case OperacionSql.INSERTAR :
					sql = @"INSERT INTO activos.tipos (id, nombre ) VALUES ({0}, '{1}')";
					// A fresh id is assigned before formatting so that the inserted row and the
					// object use the same value.
					this.id = this.GetNextId("activos.tipo_activo_id");;
					break;
				case OperacionSql.MODIFICAR :
					sql = @"UPDATE activos.tipos SET nombre = '{1}' WHERE id = {0}";
					break;
			}

			// Single quotes in the name are doubled, and a null name is written as empty.
			sql = String.Format(sql, this.id, (this.nombre ?? String.Empty).Replace("'", "''"));
			// Reports success only for exactly one affected row, so updating an id that has no row
			// returns false.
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
			// Deletes by the current id. Returns true only if exactly one row was removed.
			return new PgSqlCommand(String.Format(@"DELETE FROM activos.tipos WHERE id = {0}", this.id), cn, trans).ExecuteNonQuery() == 1;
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
		/// <param name="cn">Conexión</param>
		/// <param name="trans">Transacción</param>
		protected static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// Empty filter text lists every type. Otherwise the text is appended after WHERE as
			// raw SQL. There is no ORDER BY, so the database decides the row order.
			PgSqlDataAdapter adapter = new PgSqlDataAdapter(String.Format(@"SELECT id, 
												nombre
										FROM activos.tipos
										{0}", state.ToString() == String.Empty ? String.Empty : "WHERE " + state.ToString()
														 ), cn);

			DataTable dt = new DataTable();
			adapter.Fill(dt);
			return dt;
		}

		public override Clases getType()
		{
			return Clases.Activos_Fijos;
		}

		/// <summary>
		/// new hides the base Clone to return a TipoActivo. The copy is shallow.
		/// </summary>
		public new TipoActivo Clone()
		{
			return (TipoActivo)this.MemberwiseClone();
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

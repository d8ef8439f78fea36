/*
 * Maps one row of activos.notas (a dated text note tied to an asset id) onto an object that can be
 * loaded by id, inserted, deleted or listed in bulk. Each public operation creates a
 * TransactionReturner and hands it a connection, a state value and one of the Inner methods. It
 * then turns the object the runner returns into a bool, reading null as false. InnerLoad fills the
 * four private fields, and InnerPersist and InnerRemove read them back, so an instance must be
 * loaded or populated before it is removed or inserted.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.Core;
using Galnelin.Core.Tools;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class NotaActivo : ActivosFijosBase
	{

		#region "  Private Variables "
		/// <summary>
		/// Primary key. InnerPersist assigns it from GetNextId during an insert, and InnerRemove
		/// deletes by it.
		/// </summary>
		private int id;
		/// <summary>
		/// Id of the asset the note belongs to. GetAll sorts on this column first.
		/// </summary>
		private int idActivo;
		private String nota;
		private DateTime fecha;
		#endregion


		#region "  Constructor(s)  "
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connectionString">Conexión a usar</param>
		public NotaActivo(String connectionString) : base(connectionString)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pgSqlConnection">Conexión a usar</param>
		public NotaActivo(PgSqlConnection pgSqlConnection) : base(pgSqlConnection)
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
		/// IdActivo
		/// </summary>
		public int IdActivo
		{
			get
			{
				return this.idActivo;
			}
			set
			{
				this.idActivo = value;
			}
		}

		/// <summary>
		/// Nota
		/// </summary>
		public String Nota
		{
			get
			{
				return this.nota;
			}
			set
			{
				this.nota = value;
			}
		}

		/// <summary>
		/// Fecha
		/// </summary>
		public DateTime Fecha
		{
			get
			{
				return this.fecha;
			}
			set
			{
				this.fecha = value;
			}
		}

        #endregion
		
		/// <summary>
		/// Load
		/// </summary>
		/// <param name="iId">Identificador único</param>
		public override bool Load(int iId)
		{
			TransactionReturner transaction = new TransactionReturner();
			// iId is passed as the state value, and InnerLoad reads it back with Convert.ToInt32.
			Object o = transaction.Run(this.pscConnection, iId, InnerLoad);
			// A null from the runner counts as not loaded.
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
			// The id is formatted as an Int32, so only digits reach the statement. Only the first
			// row read is used.
			PgSqlDataReader reader = new PgSqlCommand(String.Format(@"SELECT 
										id,
										activo_id,
										nota,
										fecha
									FROM activos.notas
									WHERE id = {0}", Convert.ToInt32(state)), this.pscConnection, trans).ExecuteReader();
			// On a hit, all four fields are overwritten from columns 0 to 3 in SELECT order, so
			// the query's column order and these indexes must change together. On a miss, the
			// fields keep their previous values.
			if (reader.Read())
			{
				this.id = reader.GetInt32(0);
				this.idActivo = reader.GetInt32(1);
				this.nota = reader.GetString(2);
				this.fecha = reader.GetDateTime(3);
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
			// Only the insert operation assigns a statement here. The new id is drawn before
			// formatting so that the stored row and this instance hold the same value.
			if (this.osOperacionSql == OperacionSql.INSERTAR)
			{
				sql = @"INSERT INTO activos.notas (id, 
						activo_id, 
						nota, 
						fecha) 
						VALUES (
						{0}, 
						{1}, 
						'{2}',
						to_timestamp('{3}', 'YYYY/MM/DD HH24:MI'))";
				this.id = this.GetNextId("activos.nota_id");
			}

			// Single quotes in the note are doubled so the text stays inside its literal (it's
			// becomes it''s), and a null note is stored as empty. The date is rendered to the
			// minute to match the to_timestamp pattern, so seconds are dropped.
			sql = String.Format(sql, this.id, this.idActivo, (this.nota ?? String.Empty).Replace("'", "''"), this.fecha.ToString("yyyy/MM/dd HH:mm"));
			// Success means exactly one affected row.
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
			// Deletes by the current id. Returns true only when exactly one row went away, so an
			// id with no row yields false.
			return new PgSqlCommand(String.Format(@"DELETE FROM activos.notas WHERE id = {0}", this.id), cn, trans).ExecuteNonQuery() == 1;
		}

		/// <summary>
		/// GetAll
		/// </summary>
		/// <param name="cn">Connection</param>
		/// <param name="where">Criterio</param>
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			// The filter text travels as the state. The as cast yields null if the runner returns
			// anything other than a DataTable.
			return transaction.Run(cn, where, InnerGetAll) as DataTable;
		}

		/// <summary>
		/// InnerGetAll
		/// </summary>
		/// <param name="cn">Conexión</param>
		/// <param name="trans">Transacción</param>
		protected static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// The filter is raw SQL placed after WHERE. An empty string lists every note, ordered
			// by asset id and then by date.
			PgSqlDataAdapter adapter = new PgSqlDataAdapter(String.Format(@"SELECT id, 
												activo_id, 
												nota,
												fecha 
										FROM activos.notas
										{0}
					ORDER BY activo_id, fecha", state.ToString() == String.Empty ? String.Empty : "WHERE " + state.ToString()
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
		/// new hides the base Clone so the concrete type is returned. MemberwiseClone copies fields
		/// shallowly, so reference members are shared between the copies.
		/// </summary>
		public new NotaActivo Clone()
		{
			return (NotaActivo)this.MemberwiseClone();
		}

		/// <summary>
		/// Inicializa los datos que puedieran quedar de una instanciación anterior
		/// </summary>
		public override void Reset()
		{
			//nothing to reset
		}

	}
}

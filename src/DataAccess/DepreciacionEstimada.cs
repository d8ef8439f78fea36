/*
 * Maps one row of activos.depreciaciones_estimadas to an object. The object can be loaded by id,
 * inserted or updated according to the inherited osOperacionSql setting, or deleted by id. Each
 * public call hands a connection and transaction to the matching Inner method through a
 * TransactionReturner and turns the object it returns into a bool. ProcessTable inserts every row
 * of a DataTable as a new estimate for one asset inside a single transaction, reusing InnerPersist
 * on a fresh instance per row. GetAll returns matching rows ordered by numero, with month and year
 * split out of fecha.
 */
using System;
using System.Data;
using System.Globalization;
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class DepreciacionEstimada : ActivosFijosBase
	{
		private int id;
		private DateTime fecha;
		private int idActivo;
		private decimal valor;
		private int numero;

		public DepreciacionEstimada(string connectionString) : base(connectionString)
		{
		}
		public DepreciacionEstimada(PgSqlConnection connection) : base(connection)
		{
		}
		public int Id
		{
			get { return id; } 
			set { id = value; } 
		}
		public DateTime Fecha
		{
			get { return fecha; } 
			set { fecha = value; } 
		}
		public int IdActivo 
		{
			get { return idActivo; } 
			set { idActivo = value; } 
		}
		public decimal Valor 
		{
			get { return valor; } 
			set { valor = value; } 
		}
		public int Numero 
		{
			get { return numero; } 
			set { numero = value; } 
		}
		public override bool Load(int iId)
		{
			TransactionReturner transaction = new TransactionReturner();

			// The id travels to InnerLoad as the state object. A null result from Run counts as
			// failure; any other result is converted to bool.
			object result = transaction.Run(pscConnection, iId, new TransactionReturner.RunTransaction(InnerLoad));

			if (result == null)	return false;

			return Convert.ToBoolean(result);
		}
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// state is converted to Int32 before it goes into the SQL text. The command runs on
			// the inherited pscConnection with the transaction that Run supplies.
			PgSqlDataReader dr = new PgSqlCommand(

										string.Format(@"SELECT 
																id,
																fecha,
																activo_id,
																valor,
																numero
														FROM activos.depreciaciones_estimadas
														WHERE id = {0}",
														Convert.ToInt32(state)), pscConnection, trans).ExecuteReader();

			// Only the first row is read. When no row matches, the method returns false and the
			// fields keep their previous values.
			if (dr.Read())
			{
				id = dr.GetInt32(0);
				fecha = dr.GetDateTime(1);
				idActivo = dr.GetInt32(2);
				valor = dr.GetDecimal(3);
				numero = dr.GetInt32(4);
				
				dr.Close();
				
				return true;
			}

			dr.Close();
			return false;
		}

		public override bool Persist()
		{
			TransactionReturner transaction = new TransactionReturner();

			object result = transaction.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerPersist));

			if (result == null)	return false;

			return Convert.ToBoolean(result);
		}
		protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			string sCommand = "";

			switch (osOperacionSql)			{
				case Galnelin.Core.Tools.OperacionSql.Insertar:
					sCommand = "INSERT INTO activos.depreciaciones_estimadas (id, fecha, activo_id, valor, numero) VALUES ({0}, to_timestamp('{1}', 'YYYY/MM/DD HH24:MI'), {2}, {3}, {4})";
					// On insert, the id field is overwritten with the value from GetNextId before
					// the command is formatted, so {0} receives the new id.
					id = GetNextId("activos.depreciacion_estimada_id");
					break;
				case Galnelin.Core.Tools.OperacionSql.Actualizar:
					sCommand = "UPDATE activos.depreciaciones_estimadas SET fecha =  to_timestamp('{1}', 'YYYY/MM/DD HH24:MI'), activo_id = {2}, valor = {3}, numero = {4} WHERE id = {0}";
					break;
			}


			// The invariant culture makes valor print with a period as decimal separator, for
			// example 1234.5 rather than 1234,5. fecha is cut to minutes to match the 'YYYY/MM/DD
			// HH24:MI' mask, so a time of 10:15:42 is stored as 10:15.
			sCommand = string.Format(CultureInfo.InvariantCulture, sCommand, 
											id,
											fecha.ToString("yyyy/MM/dd HH:mm"),
											idActivo,
											valor,
											numero);

			int actualizados = new PgSqlCommand(sCommand, cn, trans).ExecuteNonQuery();

			// Success means exactly one row was affected.
			return (actualizados == 1);
		}
		public override bool Remove()
		{
			TransactionReturner transaction = new TransactionReturner();

			object result = transaction.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerRemove));

			if (result == null)	return false;

			return Convert.ToBoolean(result);
		}
		protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// Deletes by the current id field and not by the state object, so the instance must be
			// loaded or have Id set first.
			int actualizados = new PgSqlCommand(string.Format
													("DELETE FROM activos.depreciaciones_estimadas WHERE id = {0}",
																									id), cn, trans).ExecuteNonQuery();

			return (actualizados == 1);
		}

		/// <summary>
		/// Carries id_activo from ProcessTable into InnerProcessTable, whose delegate signature has
		/// no slot for it because the table takes the state argument. Being per thread, it depends
		/// on Run invoking the delegate on the calling thread.
		/// </summary>
		[ThreadStatic]
		private static int Id_Activo;
		public bool ProcessTable(DataTable table, int id_activo)
		{
			Id_Activo = id_activo;

			TransactionReturner transaction = new TransactionReturner();

			object result = transaction.Run(pscConnection, table, new TransactionReturner.RunTransaction(InnerProcessTable));

			if (result == null) return false;

			return Convert.ToBoolean(result);
		}
		private object InnerProcessTable(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			DataTable tabla = state as DataTable;

			// Each row must supply Numero, Mes and Valor columns. Mes becomes fecha.
			foreach (DataRow row in tabla.Rows)
			{
				// A new instance per row, bound to the same connection. Its private fields are set
				// directly, which is allowed inside the same class.
				DepreciacionEstimada itemUpsert = new DepreciacionEstimada(cn);

				itemUpsert.numero = Convert.ToInt32(row["Numero"]);
				itemUpsert.fecha = Convert.ToDateTime(row["Mes"]);
				itemUpsert.valor = Convert.ToDecimal(row["Valor"]);
				itemUpsert.idActivo = Id_Activo;

				itemUpsert.OperacionSql =  Galnelin.Core.Tools.OperacionSql.Insertar;

				// The bool from InnerPersist is discarded, so the method returns true once every
				// row has been handled unless a statement throws.
				itemUpsert.InnerPersist(cn, trans, null);
			}

			return true;
		}

		#region Estaticos
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
		}
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// An empty where string adds no filter. Otherwise the string is placed verbatim after
			// WHERE, for example "activo_id = 5".
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT id, 
										fecha,
										DATE_PART('month', fecha) as mes,
										DATE_PART('year', fecha) as anio,
										activo_id,
										valor,
										numero
								FROM activos.depreciaciones_estimadas
										{0}
								ORDER BY numero",state.ToString() == "" ? "" : "WHERE " + state.ToString()), cn);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}
		#endregion Estaticos


		public override Galnelin.Core.Tools.Clases getType()	{			return Core.Tools.Clases.Activo;		}
		/// <summary>
		/// Returns a shallow MemberwiseClone copy, hiding the base Clone.
		/// </summary>
		public new DepreciacionEstimada Clone()	{			return (DepreciacionEstimada)MemberwiseClone();		}
		/// <summary>
		/// Has nothing to clear.
		/// </summary>
		public override void Reset() {}
	}
}

/*
 * Maps model rows in activos.modelos, each tied to a brand through marca_id. It supports load by
 * id or by case-insensitive name, insert or update per the inherited operation setting, delete by
 * Id, and listing. InnerPersist is public so that Marca can write its models inside the brand's
 * own connection and transaction. GetAll joins each model to its brand name.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class Modelo : ActivosFijosBase
	{
		public Modelo(string connectionString) : base(connectionString){}
		public Modelo(PgSqlConnection connection) : base(connection) {}

		public int Id { get; set; }
		public int IdMarca { get; set; }
		public string Nombre { get; set; }
		private Marca marca;

		public bool Load(string name)
		{
			// The filter names mo.nombre because GetAll joins modelos and marcas, and both have a
			// nombre column. Quotes are doubled and null becomes an empty string. The first
			// matching row's id is then loaded in a separate transaction.
			DataTable dt = GetAll(pscConnection, string.Format("lower(mo.nombre) = lower('{0}')", name == null ? "" : name.Replace("'", "''")));

			if (dt.Rows.Count > 0)
				return Load(Convert.ToInt32(dt.Rows[0]["id"]));
			else
				return false;
		}
		public override bool Load(int iId)
		{
			TransactionReturner transaction = new TransactionReturner();

			object result = transaction.Run(pscConnection, iId, new TransactionReturner.RunTransaction(InnerLoad));

			if (result == null)	return false;

			return Convert.ToBoolean(result);
		}
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			PgSqlDataReader dr = new PgSqlCommand(

										string.Format(@"SELECT 
																id,
																marca_id,
																nombre
														FROM activos.modelos
														WHERE id = {0}",
														Convert.ToInt32(state)), pscConnection, trans).ExecuteReader();

			// Only the first row is read. With no match, the method returns false and leaves the
			// properties unchanged.
			if (dr.Read())
			{
				Id = dr.GetInt32(0);
				IdMarca = dr.GetInt32(1);
				Nombre = dr.GetString(2);
				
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
		/// <summary>
		/// Public so a caller such as Marca.InnerPersist can run it with its own connection and
		/// transaction instead of going through Persist.
		/// </summary>
		public object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			string sCommand = "";

			switch (osOperacionSql)			{
				case Galnelin.Core.Tools.OperacionSql.Insertar:
					sCommand = "INSERT INTO activos.modelos (id, marca_id, nombre ) VALUES ({0}, {1}, :nombre)";
					// The new id from GetNextId is stored in Id before formatting, so {0} receives
					// it.
					Id = GetNextId("activos.modelo_id");
					break;
				case Galnelin.Core.Tools.OperacionSql.Actualizar:
					sCommand = "UPDATE activos.modelos SET marca_id = {1}, nombre = :nombre WHERE id = {0}";
					break;
			}

			// Id fills {0} and IdMarca fills {1}. IdMarca is taken as set, and Marca assigns it
			// just before calling this method.
			sCommand = string.Format(sCommand,
				Id, 
				IdMarca);

			PgSqlCommand command = new PgSqlCommand(sCommand, cn, trans);
			// A null Nombre is stored as an empty string.
			command.Parameters.AddWithValue("nombre", Nombre ?? "");

			int actualizados = command.ExecuteNonQuery();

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
			// Deletes by the current Id property, so the model must be loaded or have Id set
			// first.
			int actualizados = new PgSqlCommand(string.Format
													("DELETE FROM activos.modelos WHERE id = {0}",
																						Id), cn, trans).ExecuteNonQuery();

			return (actualizados == 1);
		}
		#region Estaticos
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
		}
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// The join is written in WHERE, so models whose marca_id matches no brand are omitted.
			// The caller's condition is appended after AND, so it must not start with WHERE, for
			// example "mo.marca_id = 3".
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT		mo.id, 
										mo.marca_id,
										m.nombre as marca_nombre,
										mo.nombre
										FROM activos.modelos mo,
													activos.marcas m
										WHERE 
													mo.marca_id = m.id
													{0}",state.ToString() == "" ? "" : " AND " + state.ToString()), cn);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}
		#endregion Estaticos

		public override Galnelin.Core.Tools.Clases getType()	{			return Core.Tools.Clases.Activo;		}
		/// <summary>
		/// The copy is shallow, made with MemberwiseClone.
		/// </summary>
		public new Modelo Clone()	{			return (Modelo)MemberwiseClone();		}

		public override void Reset() {}		
	}
}

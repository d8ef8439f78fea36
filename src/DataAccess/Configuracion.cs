using System;
using System.Data;
using System.Text;

using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    /// <summary>
    /// Clase que permite manejar las llaves de configuración de ACTIVOS FIJOS.
    /// </summary>
    public class Configuracion : ActivosFijosBase
    {
		/// <summary>
		/// Se guarda el valor anterior de la clase
		/// </summary>
		Configuracion cBackup;
		
        /// <summary>
        /// Llave de la configuración
        /// </summary>
		public String Key { get; set; }
		
        
        /// <summary>
        /// Valor de la configuración
        /// </summary>
		public String Value { get; set; }

		/// <summary>
		/// Constructor que recibe la cadena de conexión
		/// </summary>
        public Configuracion(string connectionString) : base(connectionString)
        {
            
        }
		
		/// <summary>
		/// Constructor que recibe el objeto de conexión
		/// </summary>
        public Configuracion(PgSqlConnection connection) : base(connection)
        {
            
        }

		/// <summary>
		/// La carga por id no está soportada; se debe usar Load(string)
		/// </summary>
		public override bool Load(int iId)
		{
			// Rows are identified by a string key, so loading by an integer always throws.
			throw new NotImplementedException("Use Load(string)");
		}
		
		/// <summary>
		/// Carga una configuración por llave
		/// </summary>
		public bool Load(String key)
		{
            TransactionReturner lTrans = new TransactionReturner();
            
            // The key travels as the state object, and a null result from Run counts as not found.
            object lReturn = lTrans.Run(pscConnection, key, InnerLoad);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);
		}
		
		
		/// <summary>
		/// Transacción para cargar una clase
		/// </summary>
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			PgSqlCommand cmdLoad = new PgSqlCommand(@"SELECT 
																				key,
																				value
																		FROM activos.configuraciones
																		WHERE key = :key", 
                                                  this.pscConnection,
                                                  trans);
			// The key is bound as a parameter rather than formatted into the text. A null key
			// throws here at state.ToString().
			cmdLoad.Parameters.AddWithValue("key", state.ToString());
			PgSqlDataReader dr = cmdLoad.ExecuteReader();
			
			//Leemos
			if(dr.Read())
			{	
				// Columns are read by position and must follow the SELECT list.
				this.Key = dr.GetString(0);
				this.Value = dr.GetString(1);
				
				dr.Close();
				
				// The snapshot is taken only after Key and Value are assigned.
				cBackup = this.Clone();
				return true;
			}
			else
			{
				dr.Close();
				return false;
			}
		}

		/// <summary>
		/// Persiste los datos en la bd
		/// </summary>
		public override bool Persist()
		{
            TransactionReturner lTrans = new TransactionReturner();
            
            object lReturn = lTrans.Run(pscConnection, null, InnerPersist);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);	
		}
		
		/// <summary>
		/// Persiste los datos en la bd, recibiendo una conexión y transaccipn externa
		/// </summary>
		public bool Persist(PgSqlConnection cn, PgSqlTransaction trans)
		{
			// This overload runs on the caller's connection and transaction, so committing or
			// rolling back is left to the caller.
			object lReturn = InnerPersist(cn, trans, null);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);	
		}

		/// <summary>
		/// Transacción para persistir la clase
		/// </summary>
		protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			String lsSql = "";
			switch(this.osOperacionSql)
			{
				case OperacionSql.Insert:
					// No sequence is used here. The caller-supplied Key is the row's identity.
					lsSql = "INSERT INTO activos.configuraciones (key, value) VALUES (:key, :value)";
					break;
				case OperacionSql.Update:
					// Only value changes. Changing Key and then persisting as an Update targets
					// the row with the new key.
					lsSql = "UPDATE activos.configuraciones SET value = :value WHERE key = :key";
					break;
			}
			
			PgSqlCommand cmd = new PgSqlCommand(lsSql, cn, trans);
			// A null key or value is stored as an empty string.
			cmd.Parameters.AddWithValue("key", this.Key ?? "");
			cmd.Parameters.AddWithValue("value", this.Value ?? "");
			// The call returns true only when exactly one row is affected.
			return cmd.ExecuteNonQuery() == 1;
		}

		/// <summary>
		/// Borra el registro de la clase
		/// </summary>
		public override bool Remove()
		{
            TransactionReturner lTrans = new TransactionReturner();
            
            object lReturn = lTrans.Run(pscConnection, null, InnerRemove);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);	
		}
		
		/// <summary>
		/// Transaccipn para borrar la clase
		/// </summary>
		protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// The delete uses the current Key. If Key was changed after Load, the row removed is
			// the one for the new key.
			PgSqlCommand cmd = new PgSqlCommand("DELETE FROM activos.configuraciones WHERE key = :key", cn, trans);
			cmd.Parameters.AddWithValue("key", this.Key ?? "");
			return cmd.ExecuteNonQuery() == 1;
		}

		/// <summary>
		/// Regresa un set de datos de clases segun el where
		/// </summary>
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner lTrans = new TransactionReturner();
			
			return lTrans.Run(cn, where, InnerGetAll) as DataTable;
		}

		/// <summary>
		/// Transaccion para regresar las clases
		/// </summary>
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// An empty string returns every key. Any other text is appended after WHERE as given.
			String lsWhere = (state.ToString() == "" ? "" : "WHERE " + state.ToString());
			
			PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format(@"SELECT key, 
																				value
																		FROM activos.configuraciones
																		{0}
                                        ORDER BY key", lsWhere), cn);
			
			DataTable dt = new DataTable();
			da.Fill(dt);
			
			return dt;
		}

        /// <summary>
        /// Regresa el Tipo del Objeto
        /// </summary>
        public override Clases getType()
        {
            return Clases.MejorasActivos;
        }

        #region Clonable

        /// <summary>
        /// Clona al objeto
        /// </summary>
        public Configuracion Clone()
        {
            return (Configuracion)this.MemberwiseClone();
        }

        /// <summary>
        /// Resetea los valores al backup
        /// </summary>
        public override void Reset()
        {

        }
        #endregion
    }
}

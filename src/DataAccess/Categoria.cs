using System;
using System.Data;
using System.Text;

using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    /// <summary>
    /// Accounting category that holds three ledger account numbers: asset, depreciation and
    /// accumulated depreciation.
    /// </summary>
    public class Categoria : ActivosFijosBase
    {
		/// <summary>
		/// Se guarda el valor anterior de la clase
		/// </summary>
		Categoria cBackup;
		
		/// <summary>
		/// Constructor que recibe la cadena de conexión
		/// </summary>
        public Categoria(string connectionString) : base(connectionString)
        {
            
        }
		
		/// <summary>
		/// Constructor que recibe el objeto de conexión
		/// </summary>
        public Categoria(PgSqlConnection connection) : base(connection)
        {
            
        }
		
		/// <summary>
		/// Identificador Primario
		/// </summary>
		public int Id { get; set; }
		public string Nombre { get; set; }
        /// <summary>
        /// Numero de la cuenta contable Activo
        /// </summary>
        public string CuentaActivo { get; set; }
        /// <summary>
        /// Numero de la cuenta contable Depreciacion
        /// </summary>
        public string CuentaDepreciacion { get; set; }
        /// <summary>
        /// Numero de la cuenta contable Depreciacion Acumulada
        /// </summary>
        public string CuentaDepreciacionAcumulada { get; set; }

		/// <summary>
		/// Carga una clase por id
		/// </summary>
		public override bool Load(int iId)
		{
            TransactionReturner lTrans = new TransactionReturner();
            
            // The id travels as the state object, and a null result from Run counts as not loaded.
            object lReturn = lTrans.Run(pscConnection, iId, InnerLoad);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);
		}
		
		
		/// <summary>
		/// Transacción para cargar una clase
		/// </summary>
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// The column cuenta_activos maps to the CuentaActivo property. The id is converted
			// with Convert.ToInt32, so only an integer reaches the query text.
			PgSqlDataReader dr = new PgSqlCommand(String.Format(@"SELECT 
																				id,
																				nombre,
																				cuenta_activos,
																				cuenta_depreciacion,
                                                                                cuenta_depreciacion_acum
																		FROM activos.categorias
																		WHERE id = {0}", Convert.ToInt32(state)), 
                                                  this.pscConnection,
                                                  trans).ExecuteReader();
			
			//Leemos
			if(dr.Read())
			{	
				// Columns are read by position and must follow the SELECT list.
				this.Id = dr.GetInt32(0);
				this.Nombre = dr.GetString(1);
				this.CuentaActivo = dr.GetString(2);
				this.CuentaDepreciacion = dr.GetString(3);
				this.CuentaDepreciacionAcumulada = dr.GetString(4);
				
				// The reader is closed before the clone is made and the method returns.
				dr.Close();
				
				// The snapshot is taken only after every field is assigned.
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
		/// Transacción para persistir la clase
		/// </summary>
		protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			String lsSql = "";
			// Only Insert and Update set the statement text. Any other operation leaves lsSql
			// empty.
			switch(this.osOperacionSql)
			{
				case OperacionSql.Insert:
					lsSql = "INSERT INTO activos.categorias (id, nombre, cuenta_activos, cuenta_depreciacion, cuenta_depreciacion_acum) VALUES (:id, :nombre, :cuenta_activos, :cuenta_depreciacion, :cuenta_depreciacion_acum)";
					
					// The new id is assigned before binding, so the INSERT writes it and the
					// object keeps it.
					this.Id = this.GetNextId("activos.categoria_id");
					break;
				case OperacionSql.Update:
					lsSql = "UPDATE activos.categorias SET nombre = :nombre, cuenta_activos = :cuenta_activos, cuenta_depreciacion = :cuenta_depreciacion, cuenta_depreciacion_acum = :cuenta_depreciacion_acum WHERE id = :id";
					break;
			}
			
			PgSqlCommand cmd = new PgSqlCommand(lsSql, cn, trans);
			cmd.Parameters.AddWithValue("id", this.Id);
			// Null names and null account numbers are stored as empty strings.
			cmd.Parameters.AddWithValue("nombre", this.Nombre ?? "");
			cmd.Parameters.AddWithValue("cuenta_activos", this.CuentaActivo ?? "");
			cmd.Parameters.AddWithValue("cuenta_depreciacion", this.CuentaDepreciacion ?? "");
			cmd.Parameters.AddWithValue("cuenta_depreciacion_acum", this.CuentaDepreciacionAcumulada ?? "");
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
			// Id is an int, so only digits are formatted into the statement.
			PgSqlCommand cmd = new PgSqlCommand(String.Format("DELETE FROM activos.categorias WHERE id = {0}", this.Id), cn, trans);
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
			// An empty string returns every category. Any other text is appended after WHERE as
			// given.
			String lsWhere = (state.ToString() == "" ? "" : "WHERE " + state.ToString());
			
			// There is no ORDER BY, so the row order is whatever the database returns.
			PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format(@"SELECT id, 
																				nombre, 
																				cuenta_activos,
																				cuenta_depreciacion ,
                                                                                cuenta_depreciacion_acum
																		FROM activos.categorias
																		{0}", lsWhere), cn);
			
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
        public Categoria Clone()
        {
            return (Categoria)this.MemberwiseClone();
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

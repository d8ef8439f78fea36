using System;
using System.Data;
using System.Text;

using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	//!Clase que permite efectuar los registros de los ACTIVOS a los que se les aplican MEJORAS.
    public class ActivoMejora : ActivosFijosBase
    {
		/// <summary>
		/// Se guarda el valor anterior de la asignación
		/// </summary>
		ActivoMejora cBackup;
		
		/// <summary>
		/// Constructor que recibe la cadena de conexión
		/// </summary>
        public ActivoMejora(string connectionString) : base(connectionString)
        {
            
        }
		
		/// <summary>
		/// Constructor que recibe el objeto de conexión
		/// </summary>
        public ActivoMejora(PgSqlConnection connection) : base(connection)
        {
            
        }
		
		/// <summary>
		/// Identificador Primario
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Te regresa el identificador del Activo
		/// </summary>
		public int ActivoId { get; set; }
		/// <summary>
		/// Identificador de la Mejora
		/// </summary>
		public int MejoraId { get; set; }
		/// <summary>
		/// Establece de que tipo es la Mejora: Vida Util, Valor Residual, Ambos
		/// </summary>
		public string Tipo { get; set; }
        /// <summary>
        /// Valor en libros
        /// </summary>
        public decimal ValorLibros { get; set; }
        /// <summary>
        /// Depreciacion Acumulada
        /// </summary>
        public decimal DepreciacionAcumulada { get; set; }

		/// <summary>
		/// Carga una asignación por id
		/// </summary>
		public override bool Load(int iId)
		{
            // Run's result is treated as a boolean, and a null result counts as not loaded.
            TransactionReturner lTrans = new TransactionReturner();
            
            // The id travels as the state object, and InnerLoad turns it back into an int with
            // Convert.ToInt32.
            object lReturn = lTrans.Run(pscConnection, iId, InnerLoad);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);
		}
		
		
		/// <summary>
		/// Transacción para cargar una asignacion
		/// </summary>
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// The state goes through Convert.ToInt32 before it is formatted into the WHERE clause,
			// so only an integer reaches the query text. A state that is not numeric throws before
			// the query runs.
			PgSqlDataReader dr = new PgSqlCommand(String.Format(@"SELECT 
																				id,
																				activo_id,
                                                                                mejora_id,
                                                                                tipo,
                                                                                valor_libros,
                                                                                depreciacion_acum
																		FROM activos.inventario_mejoras
																		WHERE id = {0}", Convert.ToInt32(state)), 
                                                  this.pscConnection,
                                                  trans).ExecuteReader();
			
			//Leemos
			if(dr.Read())
			{	
				// Columns are read by position, so these ordinals must follow the order of the
				// SELECT list above.
				this.Id = dr.GetInt32(0);
				this.ActivoId = dr.GetInt32(1);
				this.MejoraId = dr.GetInt32(2);
				this.Tipo = dr.GetString(3);
				this.ValorLibros = dr.GetDecimal(4);
				this.DepreciacionAcumulada = dr.GetDecimal(5);
				
				// The reader is closed before returning so that later commands can run on the same
				// connection.
				dr.Close();
				
				// The snapshot is taken only after every field is assigned, so it holds exactly
				// the loaded row. MemberwiseClone makes a shallow copy.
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
            
            // No state is passed because InnerPersist reads everything from the object's own
            // properties.
            object lReturn = lTrans.Run(pscConnection, null, InnerPersist);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);	
		}

		/// <summary>
		/// Transacción para persistir la asignación
		/// </summary>
		protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			String lsSql = "";
			// Only Insert and Update set the statement text. Any other value of osOperacionSql
			// leaves lsSql empty.
			switch(this.osOperacionSql)
			{
				case OperacionSql.Insert:
					lsSql = "INSERT INTO activos.inventario_mejoras (id, activo_id, mejora_id, tipo, valor_libros, depreciacion_acum) VALUES (:id, :activo_id, :mejora_id, :tipo, :valor_libros, :depreciacion_acum)";
					
					// The new id is taken from the sequence before the parameters are bound, so
					// the INSERT writes it and the object keeps it after persisting. This call
					// must stay ahead of the binding below.
					this.Id = this.GetNextId("activos.activo_mejora_id");
					break;
				case OperacionSql.Update:
					lsSql = "UPDATE activos.inventario_mejoras SET activo_id = :activo_id, mejora_id = :mejora_id, tipo = :tipo, valor_libros = :valor_libros, depreciacion_acum = :depreciacion_acum WHERE id = :id";
					break;
			}
			
			PgSqlCommand cmd = new PgSqlCommand(lsSql, cn, trans);
			// All six parameters are bound for both statements. The UPDATE uses :id only in its
			// WHERE clause.
			cmd.Parameters.AddWithValue("id", this.Id);
			cmd.Parameters.AddWithValue("activo_id", this.ActivoId);
			cmd.Parameters.AddWithValue("mejora_id", this.MejoraId);
			cmd.Parameters.AddWithValue("tipo", this.Tipo ?? "");
			cmd.Parameters.AddWithValue("valor_libros", this.ValorLibros);
			cmd.Parameters.AddWithValue("depreciacion_acum", this.DepreciacionAcumulada);
			// Success means exactly one affected row. An UPDATE for an id that no longer exists
			// returns false.
			return cmd.ExecuteNonQuery() == 1;
		}

		/// <summary>
		/// Borra el registro de asignación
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
		/// Transaccipn para borrar la asignación
		/// </summary>
		protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// Id is an int, so formatting it into the text yields only digits. The call returns
			// false when no row has this id.
			PgSqlCommand cmd = new PgSqlCommand(String.Format("DELETE FROM activos.inventario_mejoras WHERE id = {0}", this.Id), cn, trans);
			return cmd.ExecuteNonQuery() == 1;
		}

		/// <summary>
		/// Regresa un set de datos de asignaciones segun el where
		/// </summary>
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner lTrans = new TransactionReturner();
			
			// The as cast yields null if Run returns anything other than a DataTable.
			return lTrans.Run(cn, where, InnerGetAll) as DataTable;
		}

		/// <summary>
		/// Transaccion para regresar las asignaciones
		/// </summary>
        protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // An empty string means no filter. Any other text is appended after WHERE as given,
            // and it may refer to the aliases im and i. A null state throws at ToString.
            String lsWhere = (state.ToString() == "" ? "" : "WHERE " + state.ToString());
			
			// The join is on mejora_id, so codigo, descripcion, fecha_ingreso and
			// valor_adquisicion describe the improvement item, not the asset in activo_id. Rows
			// with no matching inventario row are dropped.
			PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format(@"SELECT im.id, 
																			    im.activo_id,
                                                                                im.mejora_id,
                                                                                im.tipo,
                                                                                i.codigo,
                                                                                i.descripcion,
                                                                                i.fecha_ingreso,
                                                                                i.valor_adquisicion
																		    FROM activos.inventario_mejoras im inner join activos.inventario i on (im.mejora_id = i.id)
																		    {0}
                                                ORDER BY codigo", lsWhere), cn);
			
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
        public ActivoMejora Clone()
        {
            return (ActivoMejora)this.MemberwiseClone();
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

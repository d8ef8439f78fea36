using System;
using System.Data;
using System.Text;

using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	/// <summary>
	/// Clase para el manejo de subclases de activos
	/// </summary>
    public class ActivoSubClase : ActivosFijosBase
    {
		/// <summary>
		/// Campo privado para el id
		/// </summary>
		private Int32 id;
		/// <summary>
		/// Campo privado para la descripción
		/// </summary>
		private String nombre;

		/// <summary>
		/// Se guarda el valor anterior de la subclase
		/// </summary>
		ActivoSubClase cBackup;
		
		/// <summary>
		/// Constructor que recibe la cadena de conexión
		/// </summary>
        public ActivoSubClase(string connectionString) : base(connectionString)
        {
            
        }
		
		/// <summary>
		/// Constructor que recibe el objeto de conexión
		/// </summary>
        public ActivoSubClase(PgSqlConnection connection) : base(connection)
        {
            
        }

		/// <summary>
		/// Propiedad de acceso al campo id.
		/// </summary>
		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		
		/// <summary>
		/// Propiedad de acceso a la descripción
		/// </summary>
		public string Nombre
		{
			get
			{
				return nombre;	
			}
			set
			{
				nombre = value;	
			}
		}

		/// <summary>
		/// Propiedad de acceso a la clase_id
		/// </summary>
		public int ClaseId { get; set; }
		/// <summary>
		/// Código de la subclase.
		/// </summary>
		public string Codigo { get; set; }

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
			// The state is converted with Convert.ToInt32 before formatting, so only an integer
			// reaches the WHERE clause.
			PgSqlDataReader dr = new PgSqlCommand(String.Format(@"SELECT 
																				id,
																				nombre,
                                                                                clase_id,
                                                                                codigo
																		FROM activos.subclases
																		WHERE id = {0}", Convert.ToInt32(state)), 
                                                  this.pscConnection,
                                                  trans).ExecuteReader();
			
			//Leemos
			if(dr.Read())
			{	
				// Columns are read by position and must follow the order of the SELECT list.
				this.id = dr.GetInt32(0);
				this.nombre = dr.GetString(1);
				this.ClaseId = dr.GetInt32(2);
				this.Codigo = dr.GetString(3);
				
				// The reader is closed before returning so that later commands can use the
				// connection.
				dr.Close();
				
				// This snapshot is what Reset restores. It is taken only after all fields are
				// assigned.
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
			// This overload runs directly on the caller's connection and transaction, so
			// committing or rolling back is left to the caller. Exceptions reach the caller
			// unchanged.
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
			// Only Insert and Update set the statement text. Any other operation leaves lsSql
			// empty.
			switch(this.osOperacionSql)
			{
				case OperacionSql.Insert:
					lsSql = "INSERT INTO activos.subclases (id, nombre, clase_id, codigo) VALUES (:id, :nombre, :clase_id, :codigo)";
					
					// The id must come from the sequence before it is bound below, so the INSERT
					// stores it and the object keeps it.
					this.id = this.GetNextId("activos.subclase_id");
					break;
				case OperacionSql.Update:
					lsSql = "UPDATE activos.subclases SET nombre = :nombre, clase_id = :clase_id, codigo = :codigo WHERE id = :id";
					break;
			}
			
			PgSqlCommand cmd = new PgSqlCommand(lsSql, cn, trans);
			cmd.Parameters.AddWithValue("id", this.id);
			// A null nombre or codigo is stored as an empty string.
			cmd.Parameters.AddWithValue("nombre", this.nombre ?? "");
			cmd.Parameters.AddWithValue("clase_id", this.ClaseId);
			cmd.Parameters.AddWithValue("codigo", this.Codigo ?? "");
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
			// The id is an int, so the formatted text contains only digits.
			PgSqlCommand cmd = new PgSqlCommand(String.Format("DELETE FROM activos.subclases WHERE id = {0}", this.id), cn, trans);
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
		/// Transaccion para obtener todas las clases
		/// </summary>
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// An empty string returns every subclass. Any other text is appended after WHERE as
			// given.
			String lsWhere = (state.ToString() == "" ? "" : "WHERE " + state.ToString());
			
			PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format(@"SELECT id, 
																				nombre, 
                                                                                clase_id,
                                                                                codigo
																		FROM activos.subclases
																		{0}
                                                        ORDER BY codigo", lsWhere), cn);
			
			DataTable dt = new DataTable();
			da.Fill(dt);
			
			return dt;
		}

        /// <summary>
        /// Trae una subclase a partir del codigo
        /// </summary>
        public static ActivoSubClase GetByCode(PgSqlConnection cn, ActivoClase clase, string codigo)
        {
            // Quotes are doubled so that a code containing a quote stays inside the string
            // literal. A null code searches for an empty one. clase is dereferenced and must not
            // be null.
            DataTable dt = GetAll(cn, String.Format("clase_id = {0} AND codigo = '{1}'", clase.Id, (codigo ?? "").Replace("'", "''")));
            ActivoSubClase subClase = null;

            // When nothing matches, null is returned. When several rows match, each is loaded and
            // only the last one is returned.
            foreach (DataRow dr in dt.Rows)
            {
                subClase = new ActivoSubClase(cn);
                // The result of Load is ignored. If the row disappears between the two queries,
                // the returned object keeps default field values.
                subClase.Load(Convert.ToInt32(dr["id"]));
            }
            return subClase;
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
        public ActivoSubClase Clone()
        {
            return (ActivoSubClase)this.MemberwiseClone();
        }

        /// <summary>
        /// Resetea los valores al backup
        /// </summary>
        public override void Reset()
        {
			// Before a successful Load there is no backup, so Reset leaves the object unchanged.
			if (cBackup == null)
				return;
			this.id = cBackup.Id;
			this.nombre = cBackup.Nombre;
			this.ClaseId = cBackup.ClaseId;
			this.Codigo = cBackup.Codigo;
        }
        #endregion
    }
}

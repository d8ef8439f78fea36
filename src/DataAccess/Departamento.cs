using System;
using System.Data;
using System.Text;

using Devart.Data.PostgreSql;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	/*!
	 * Clase de ACCESO a DEPARTAMENTOS.
	 * Es una tabla o VISTA de solo lectura que solo muestra un ID y su Descripción.
	*/	 
    public class Departamento : ActivosFijosBase
    {
		/// <summary>
		/// Campo privado para el id
		/// </summary>
		private Int32 id;
		/// <summary>
		/// Campo privado para la descripción
		/// </summary>
		private String descripcion;

        /// <summary>
        /// Constructor por defecto de la clase
        /// </summary>
        public Departamento() { }

		/// <summary>
		/// Constructor que recibe la cadena de conexión
		/// </summary>
        public Departamento(string connectionString) : base(connectionString)
        {
            
        }
		
		/// <summary>
		/// Constructor que recibe el objeto de conexión
		/// </summary>
        public Departamento(PgSqlConnection cn) : base(cn)
        {
            
        }
        
        /// <summary>
        /// Carga una entidad por ID
        /// </summary>
        public override bool Load(int _id)
        {
            TransactionReturner lTrans = new TransactionReturner();
            
            // The id travels as the state object, and a null result from Run counts as not loaded.
            object lReturn = lTrans.Run(pscConnection, _id, InnerLoad);

			if (lReturn == null)
				return false;
			
			return Convert.ToBoolean(lReturn);
        }

        /// <summary>
        /// Transacción para cargar la entidad
        /// </summary>
		/// <return>Si encuentra el registro regresa TRUE, pero si no lo encuentra, regresa FALSE</return>
		/// <param name='cn'>Conexión a la base de datos</param>
		/// <param name='trans'>Transacción en proceso</param>
		/// <param name='state'>Variable con información adicional de la transacción</param>
        /// <exception cref="Exception">Excepción general que puede presentarse al acceder a la base de datos</exception>
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{		
			
			// The state is formatted as text without conversion. Through Load(int) it is always an
			// integer, so only digits reach the WHERE clause.
			PgSqlDataReader dr = new PgSqlCommand(String.Format(@"SELECT 
																				id,
																				descripcion
																		FROM activos.vw_departamentos
																		WHERE id = {0}", state.ToString()), 
																this.pscConnection,
                                                  trans).ExecuteReader();
			
			//Leemos
			if(dr.Read())
			{	
				// Columns are read by position and must follow the SELECT list.
				this.id = Convert.ToInt32(dr.GetInt32(0));
				this.descripcion = dr.GetString(1).ToString();
				
				// The reader is closed on both paths so the connection stays usable.
				dr.Close();
				
				// No backup is taken, and Reset does nothing, since this entity is never written.
				return true;
			}
			else
			{
				dr.Close();
				return false;
			}            
        }

        /// <summary>
        /// En clases de Solo Lectura no se necesita este método
        /// </summary>
        /// <return>Si ejecuta el método regresa Excepción no implementada</return>
        /// <exception cref="System.NotImplementedException">Cuando se utilice este método</exception>
        public override bool Persist()
        {
            // The data comes from a read-only view, so saving always throws.
            throw new NotImplementedException("No necesito hacer updates");
        }

        /// <summary>
        /// Extraer todos los registros de la VISTA DEPARTAMENTOS taando un formato específico
        /// </summary>
		/// <return>Colección de datos con el resultado de la consulta</return>
		/// <param name='cn'>Conexión a la base de datos</param>
		/// <param name='where'>Condición para la consulta</param>
        /// <exception cref="Exception">Excepción general que puede presentarse al acceder a la base de datos</exception>
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner lTrans = new TransactionReturner();
			
			// The where text travels as the state object. The as cast yields null if Run returns
			// anything other than a DataTable.
			return lTrans.Run(cn, where, InnerGetAll) as DataTable;
		}

        /// <summary>
        /// Transacción para extraer un GridView con los datos seleccionados
        /// </summary>
		/// <return>Colección de datos con el resultado de la consulta</return>
		/// <param name='cn'>Conexión a la base de datos</param>
		/// <param name='trans'>Transacción en proceso</param>
		/// <param name='state'>Variable con información adicional de la transacción</param>
        /// <exception cref="Exception">Excepción general que puede presentarse al acceder a la base de datos</exception>
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			
			
			// An empty string returns every department. Any other text is appended after WHERE as
			// given. A null state throws at ToString, and there is no ORDER BY.
			PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format(@"SELECT id,
																				descripcion
																	FROM activos.vw_departamentos
																					{0}", state.ToString() == "" ? "" : " WHERE " + state.ToString()), cn);
			
			DataTable dt = new DataTable();
			da.Fill(dt);
			
			return dt;
		}


        /// <summary>
        /// En clases de Solo Lectura no se necesita este método
        /// </summary>
        /// <return>Si ejecuta el método regresa Excepción no implementada</return>
        /// <exception cref="System.NotImplementedException">Cuando se utilice este método</exception>
        public override bool Remove()
        {
            // The view is read-only, so deleting always throws.
            throw new NotImplementedException("No necesito hacer updates");
        }
        
        // ***************************************  PROPIEDADES get y set      ****************************************
        // *************************************** de atributos de la clase    ****************************************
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
		/// Propiedad de acceso al campo descripcion.
		/// </summary>
		public string Descripcion
		{
			get
			{
				return descripcion;	
			}
			set
			{
				descripcion = value;	
			}
		}
        
        /// <summary>
        /// Regresa el tipo del objeto
        /// </summary>
        public override Clases getType()
        {
            return Clases.MejorasActivos;
        }

        /// <summary>
        /// Resetea el objetos por el respaldo guardado antes de las 
        /// modificaciones de los statements de esta capa
        /// </summary>
        public override void Reset()
        {

        }

    }
}

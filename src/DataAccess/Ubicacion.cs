using System;
using System.Text;
using System.Data;
using Galnelin.Core;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    /// <summary>
    /// One row of activos.ubicaciones: id, nombre and sucursal.
    /// </summary>
    public class Ubicacion : ActivosFijosBase
    {
        #region Constructor
        public Ubicacion(string connectionString)
            : base(connectionString) 
        { 
        }
        public Ubicacion(PgSqlConnection cn)
            : base(cn)
        {
        }
        #endregion

        #region Properties
        public int Id
        {
            get;
            set;
        }
        public string Nombre
        {
            get;
            set;
        }
        public string Sucursal
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Load an element from the database
        /// </summary>
        /// <param name="iId">Id to retrieve</param>
        /// <returns>True if the data was recovered</returns>
        public override bool Load(int iId)
        {
            TransactionReturner tr = new TransactionReturner();
            // The id travels as the state object, and InnerLoad converts it back to int.
            Object retVal = tr.Run(this.pscConnection, iId, InnerLoad);
            if (retVal == null)
                return false;

            // InnerLoad returns a bool: true if a row was found, false if not.
            return Convert.ToBoolean(retVal);
        }

        /// <summary>
        /// state must be a complete SQL statement. Only the first column of the first row is
        /// returned.
        /// </summary>
        protected object InnerLoadByCode(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            PgSqlCommand cmdLoad = new PgSqlCommand(state.ToString(), cn, trans);
            return cmdLoad.ExecuteScalar();
        }

        /// <summary>
        /// Load the data using the Id parameter
        /// </summary>
        /// <param name="cn"> Connection to perfom the operation</param>
        /// <param name="trans"> Transaction to be executed </param>
        /// <param name="state">Id to retrieve</param>
        /// <returns>Returns true if the load is success </returns>
        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            string strSql = "SELECT " +
                                "id," +
                                "nombre," +
                                "sucursal" +
                            " FROM activos.ubicaciones" +
                            " WHERE id = {0}";
            // Converting to int first means only a number is formatted into the statement.
            strSql = String.Format(strSql, Convert.ToInt32(state));

            // Uses the instance connection rather than cn. Load passes that same connection to
            // Run.
            PgSqlCommand cmdLoad = new PgSqlCommand(strSql, this.pscConnection, trans);
            PgSqlDataReader reader = cmdLoad.ExecuteReader();
            if (reader.Read())
            {
                // Ordinals follow the order of the SELECT list: 0 id, 1 nombre, 2 sucursal.
                this.Id = reader.GetInt32(0);
                this.Nombre = reader.GetString(1);
                this.Sucursal = reader.GetString(2);
                // The reader is closed before returning so the connection can run the next command
                // in the transaction.
                reader.Close();
                return true;
            }

            reader.Close();
            return false;
        }

        /// <summary>
        /// Save the location.
        /// </summary>
        /// <returns>Return true if the data was saved.</returns>
        public override bool Persist()
        {
            TransactionReturner tr = new TransactionReturner();
            Object retVal = tr.Run(this.pscConnection, null, InnerPersist);
            if (retVal == null)
                return false;

            return Convert.ToBoolean(retVal);
        }
        /// <summary>
        /// save the location
        /// </summary>
        /// <param name="cn">Connection</param>
        /// <param name="trans">Transaction</param>
        /// <param name="state">null</param>
        /// <returns>return true if exactly one row was affected</returns>
        protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            String sql = String.Empty;
            // osOperacionSql must be INSERT or UPDATE before Persist is called; it decides which
            // statement runs.
            switch (this.osOperacionSql)
            {
                case OperacionSql.INSERT:
                    sql = "INSERT INTO activos.ubicaciones (id, nombre, sucursal) VALUES (:id, :nombre, :sucursal)";
                    // The new id is taken before the parameters are bound, so the INSERT uses it.
                    // It stays on the object afterwards.
                    this.Id = GetNextId("activos.ubicacion_id");
                    break;
                case OperacionSql.UPDATE:
                    sql = "UPDATE activos.ubicaciones SET nombre = :nombre, sucursal = :sucursal WHERE id = :id";
                    break;
                default:
                    break;
            }

            PgSqlCommand cmdPersist = new PgSqlCommand(sql, cn, trans);
            cmdPersist.Parameters.AddWithValue("id", Id);
            // Null strings are stored as empty strings.
            cmdPersist.Parameters.AddWithValue("nombre", Nombre ?? String.Empty);
            cmdPersist.Parameters.AddWithValue("sucursal", Sucursal ?? String.Empty);
            // An UPDATE for an id that does not exist affects no rows. It returns false, but the
            // transaction still commits.
            return cmdPersist.ExecuteNonQuery() == 1;
        }


        /// <summary>
        /// Removes an element from DB
        /// </summary>
        /// <returns>True if the element was removed</returns>
        public override bool Remove()
        {
            TransactionReturner tr = new TransactionReturner();
            Object retVal = tr.Run(this.pscConnection, null, InnerRemove);
            if (retVal == null)
                return false;

            return Convert.ToBoolean(retVal);
        }
        /// <summary>
        /// Remove the location
        /// </summary> 
        /// <param name="cn">Connection</param>
        /// <param name="trans">Transaction</param>
        /// <param name="state">null</param>
        /// <returns>return true if exactly one row was removed</returns>
        protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            String sql = "DELETE FROM activos.ubicaciones WHERE id = {0}";
            // Deletes by the current Id, so the object must be loaded or its Id set first.
            sql = String.Format(sql, Id);

            PgSqlCommand cmdRemove = new PgSqlCommand(sql, cn, trans);
            return cmdRemove.ExecuteNonQuery() == 1;
        }


        /// <summary>
        /// Get all locations
        /// </summary>
        /// <param name="cn">Connection to use</param>
        /// <param name="where">Filter</param>
        /// <returns>DataTable with the locations</returns>
        public static DataTable GetAll(PgSqlConnection cn, String where)
        {
            TransactionReturner tr = new TransactionReturner();
            // The as cast yields null if Run returns anything other than a DataTable.
            return tr.Run(cn, where, InnerGetAll) as DataTable;
        }

        /// <summary>
        /// Get all locations from DB
        /// </summary>
        /// <param name="cn">Connection</param>
        /// <param name="trans">Transaction</param>
        /// <param name="state">Filter</param>
        /// <returns>DataTable with all locations</returns>
        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // An empty filter lists every row. Any other text is inserted after WHERE as written.
            String strWhere = state.ToString();

            // codigo is the constant 'n/c', not a column read from the table.
            PgSqlDataAdapter pgAdapter = new PgSqlDataAdapter(
              String.Format(
                    @"SELECT id, 
                                'n/c' as codigo,
								nombre,
								sucursal
										FROM activos.ubicaciones
										{0}",
                                        (strWhere != "") ? "WHERE " + strWhere : ""
             ), cn);
            DataTable dt = new DataTable();
            pgAdapter.Fill(dt);

            return dt;
        }

        #endregion

        #region Overrided Method
        /// <summary>
        /// Identifies this entity as Clases.Ubicacion.
        /// </summary>
        public override Clases getType()
        {
            return Clases.Ubicacion;
        }
        #endregion

        #region Clone
        public new Ubicacion Clone()
        {
            // This is a shallow copy. The clone shares the same connection object as the original.
            return (Ubicacion)this.MemberwiseClone();
        }
        #endregion
        public override void Reset()
        {
            
        }	
    }
}

/*
 * Maps one row of activos.clases_campos to an object: a field defined for an asset class, with a
 * name, a description and a required flag. The object is loaded, inserted or updated, deleted and
 * reset. The public methods wrap their Inner worker in TransactionReturner and return false on a
 * null result. The Persist(cn, trans) overload instead runs InnerPersist inside a transaction the
 * caller already holds, which is how ActivoClase saves its Campos list. Load keeps a shallow
 * snapshot that Reset copies back, and GetAll lists rows under a caller-supplied filter, sorted by
 * name.
 */
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;
using System;
using System.Data;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class ActivoClaseCampo : ActivosFijosBase
    {

        #region declaraciones

        /// <summary>
        /// Snapshot from the last successful load. It is null until then, and Reset does nothing
        /// while it is null.
        /// </summary>
        private ActivoClaseCampo cBackup = null;

        #endregion

        /// <summary>
        /// This constructor and the next pass the connection or connection string to the base class
        /// and set no properties, so ClaseId stays 0 until assigned.
        /// </summary>
        public ActivoClaseCampo(string connectionString)
            : base(connectionString)
        {

            
        }

        public ActivoClaseCampo(PgSqlConnection connection)
            : base(connection)
        {

            
        }

        #region Propiedades

        public int Id { get; set; }

        public String Nombre { get; set; }

        public String Descripcion { get; set; }

        public int ClaseId { get; set; }

        public bool Requerido { get; set; }

        #endregion

        #region metodos publicos

        /// <summary>
        /// True only when a row with the id exists. A null result from TransactionReturner becomes
        /// false.
        /// </summary>
        public override bool Load(int iId)
        {

            TransactionReturner oTrans =
                    new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                iId,
                new TransactionReturner.RunTransaction(InnerLoad)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        protected Object InnerLoad(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            // state is the id from Load, converted to int before being formatted into the WHERE.
            String sqlSelect = string.Format(@"SELECT 
										id,
										nombre,
                                        descripcion,
                                        clase_id,
                                        requerido
										FROM activos.clases_campos
										WHERE id = {0}",
                                        Convert.ToInt32(state));

            PgSqlCommand cmdSelect =
                new PgSqlCommand(
                sqlSelect,
                this.pscConnection,
                trans
                );

            PgSqlDataReader reader =
                cmdSelect.ExecuteReader();

            if (reader.Read())
            {
                // Indexes follow the SELECT list, and requerido is read as a boolean. A NULL
                // nombre or descripcion makes GetString throw.
                this.Id = reader.GetInt32(0);
                this.Nombre = reader.GetString(1);
                this.Descripcion = reader.GetString(2);
                this.ClaseId = reader.GetInt32(3);
                this.Requerido = reader.GetBoolean(4);
                reader.Close();

                // The shallow snapshot holds only value fields and strings, so later edits leave
                // it unchanged.
                this.cBackup = this.Clone();
                return true;
            }
            reader.Close();
            return false;
        }

        /// <summary>
        /// Saves in a transaction of its own, with no state passed to the worker.
        /// </summary>
        public override bool Persist()
        {

            TransactionReturner oTrans =
                            new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                null,
                new TransactionReturner.RunTransaction(InnerPersist)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        /// <summary>
        /// Used when the row belongs to a larger save. It runs inside the caller's connection and
        /// transaction rather than its own.
        /// </summary>
        public bool Persist(PgSqlConnection cn,
            PgSqlTransaction trans)
        {


            Object oResult = this.InnerPersist(cn, trans, null);


            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        protected Object InnerPersist(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            String sqlPersist = "";

            // ADD inserts under a new id and EDIT updates by Id. Any other operation leaves the
            // command text empty.
            switch (this.osOperacionSql)
            {
                case OperacionSql.ADD:
                    sqlPersist = @"INSERT INTO activos.clases_campos (id, nombre, descripcion, clase_id, requerido) VALUES ({0}, :nombre, :descripcion, {1}, {2})";
                    // The id is taken from GetNextId before formatting, so the INSERT and this.Id
                    // agree afterwards.
                    this.Id = this.GetNextId("activos.clase_campo_id");

                    break;
                case OperacionSql.EDIT:
                    sqlPersist = @"UPDATE activos.clases_campos SET nombre = :nombre, descripcion = :descripcion, clase_id = {1}, requerido = {2} WHERE id = {0}";
                    break;
                default:
                    break;
            }

            // Requerido is formatted with bool.ToString as True or False, which PostgreSQL accepts
            // as a boolean literal. For example, Id 5, ClaseId 2 and Requerido true give VALUES
            // (5, :nombre, :descripcion, 2, True).
            sqlPersist = string.Format(sqlPersist,
                    this.Id,
                    this.ClaseId,
                    this.Requerido
                );

            PgSqlCommand cmdPersist =
                new PgSqlCommand(
                    sqlPersist,
                    cn,
                    trans
                    );

            // Null text becomes an empty string, so InnerLoad can read the row back without a
            // NULL.
            cmdPersist.Parameters.AddWithValue("nombre", this.Nombre ?? "");
            cmdPersist.Parameters.AddWithValue("descripcion", this.Descripcion ?? "");

            Int32 iRowsAffected = cmdPersist.ExecuteNonQuery();
            // Exactly one changed row counts as success. Zero rows, such as an update of a deleted
            // id, returns false.
            return iRowsAffected == 1;
        }

        public override bool Remove()
        {

            TransactionReturner oTrans =
                new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                null,
                new TransactionReturner.RunTransaction(InnerRemove)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        protected Object InnerRemove(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {
            // Deletes by the current Id, which must already be set by Load or an ADD Persist.
            String sqlDelete =
                string.Format(@"DELETE FROM activos.clases_campos WHERE id = {0}", this.Id);

            PgSqlCommand cmdDelete =
                new PgSqlCommand(
                    sqlDelete,
                    cn,
                    trans
                    );

            Int32 iRowsAffected = cmdDelete.ExecuteNonQuery();
            return iRowsAffected == 1;
        }

        /// <summary>
        /// where is appended after WHERE as SQL text, or left out when it is empty.
        /// </summary>
        public static DataTable GetAll(
            PgSqlConnection cn,
            String where
            )
        {

            TransactionReturner tr = new TransactionReturner();

            return tr.Run(
                cn,
                where,
                new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;

        }

        protected static object InnerGetAll(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            object state
            )
        {

            // Results are sorted by nombre.
            String sqlReader =

                String.Format(
                @"SELECT id, 
										nombre, 
                                        descripcion,
                                        clase_id,
                                        requerido
										FROM activos.clases_campos
										{0}
                                        ORDER BY nombre", (state.ToString() == "" ? "" : "WHERE " + state.ToString()));

            PgSqlDataAdapter da = new PgSqlDataAdapter(sqlReader, cn);

            DataTable dt =
                new DataTable();


            da.Fill(dt);

            return dt;

        }
        /// <summary>
        /// Reports INVENTARIO, the same value as the other classes here.
        /// </summary>
        public override Clases getType()
        {
            return Clases.INVENTARIO;
        }

        /// <summary>
        /// Shallow copy used as the Reset snapshot.
        /// </summary>
        public ActivoClaseCampo Clone()
        {
            return (ActivoClaseCampo)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies all five properties back from the snapshot. osOperacionSql is not changed.
        /// </summary>
        public override void Reset()
        {
            if (this.cBackup == null)
                return;
            this.Id = this.cBackup.Id;
            this.Nombre = this.cBackup.Nombre;
            this.Descripcion = this.cBackup.Descripcion;
            this.ClaseId = this.cBackup.ClaseId;
            this.Requerido = this.cBackup.Requerido;
        }

        #endregion
    }
}

/*
 * Maps one row of activos.clases to an object: an asset class with a name, a code and three
 * account strings, plus lists of subclasses and fields. The object is loaded, saved, deleted and
 * reset through TransactionReturner delegates. Load reads the class row and then builds
 * ActivoSubClase objects from ActivoSubClase.GetAll on the same connection, each marked for EDIT.
 * Persist writes the class row first, then writes each subclass and field in the same transaction
 * after stamping it with the class id, so children of a new class receive the id just assigned.
 * GetByCode finds a class by its code and loads it fully, and RemoveDetail deletes the class's
 * subclass rows through TransactionRunner.
 */
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;
using System;
using System.Collections.Generic;
using System.Data;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class ActivoClase : ActivosFijosBase
    {

        #region declaraciones

        /// <summary>
        /// Snapshot set by a successful InnerLoad. While it is null, Reset returns without changes.
        /// </summary>
        private ActivoClase cBackup = null;

        #endregion

        public ActivoClase(string connectionString)
            : base(connectionString)
        {
            
            // Both lists start empty, so InnerPersist can iterate them on a new object without
            // null checks.
            this.SubClases = new List<ActivoSubClase>();
            this.Campos = new List<ActivoClaseCampo>();
        }

        public ActivoClase(PgSqlConnection connection)
            : base(connection)
        {
        
            this.SubClases = new List<ActivoSubClase>();
            this.Campos = new List<ActivoClaseCampo>();
        }

        #region Propiedades

        public int Id { get; set; }

        public String Nombre { get; set; }

        public List<ActivoSubClase> SubClases { get; set; }

        /// <summary>
        /// InnerLoad does not fill this list. Persist writes only the entries the caller has added.
        /// </summary>
        public List<ActivoClaseCampo> Campos { get; set; }

        public string Codigo { get; set; }

        public string CuentaActivo { get; set; }

        public string CuentaDepreciacion { get; set; }

        public string CuentaDepreciacionAcumulada { get; set; }
        #endregion

        #region metodos publicos

        /// <summary>
        /// Returns true only if the class row was found. A null result from TransactionReturner
        /// counts as false.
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

            // The id arrives as state from Load and is converted to int before formatting.
            String sqlSelect = string.Format(@"SELECT 
										id,
										nombre,
                                        codigo,
                                        cuenta_activo,
                                        cuenta_depreciacion,
                                        cuenta_depreciacion_acumulada
										FROM activos.clases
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
                // Indexes follow the SELECT list. A NULL in any of the text columns makes its
                // GetString throw.
                this.Id = reader.GetInt32(0);
                this.Nombre = reader.GetString(1);
                this.Codigo = reader.GetString(2);
                this.CuentaActivo = reader.GetString(3);
                this.CuentaDepreciacion = reader.GetString(4);
                this.CuentaDepreciacionAcumulada = reader.GetString(5);
                // The reader is closed before the subclass query runs on the same connection.
                reader.Close();

                // The list is replaced rather than appended to, so loading twice does not
                // duplicate subclasses.
                this.SubClases = new List<ActivoSubClase>();
                // The filter is built from the loaded id. For example, Id 4 gives clase_id = 4.
                DataTable dtSubclases =
                    ActivoSubClase.GetAll(cn, string.Format("clase_id = {0}", this.Id));

                foreach (DataRow row in dtSubclases.Rows)
                {

                    // Each subclass is marked EDIT, so a later Persist updates its existing row
                    // instead of inserting a copy.
                    ActivoSubClase subClase = new ActivoSubClase(cn)
                    {
                        Id = Convert.ToInt32(row["id"]),
                        ClaseId = Convert.ToInt32(row["clase_id"]),
                        Nombre = row["nombre"].ToString(),
                        Codigo = row["codigo"].ToString(),
                        OperacionSql = OperacionSql.EDIT
                    };

                    this.SubClases.Add(subClase);
                }

                // MemberwiseClone shares the SubClases and Campos list objects with the snapshot.
                // Reset does not copy the lists back in any case.
                this.cBackup = this.Clone();
                return true;
            }
            reader.Close();
            return false;
        }

        /// <summary>
        /// Runs InnerPersist, which writes the class and then its children in one
        /// TransactionReturner run.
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

        protected Object InnerPersist(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            String sqlPersist = "";

            int iRowsAffected;

            // ADD takes a new id and inserts; EDIT updates by Id. Any other operation leaves the
            // command text empty.
            switch (this.osOperacionSql)
            {
                case OperacionSql.ADD:
                    sqlPersist = @"INSERT INTO activos.clases (id, nombre, codigo, cuenta_activo, cuenta_depreciacion, cuenta_depreciacion_acumulada) VALUES ({0}, :nombre, :codigo, :cuenta_activo, :cuenta_depreciacion, :cuenta_depreciacion_acumulada)";
                    // Assigned before the children are written, so the loops below hand them the
                    // new id.
                    this.Id = this.GetNextId("activos.clase_id");

                    break;
                case OperacionSql.EDIT:
                    sqlPersist = @"UPDATE activos.clases SET nombre = :nombre, codigo = :codigo, cuenta_activo = :cuenta_activo, cuenta_depreciacion = :cuenta_depreciacion, cuenta_depreciacion_acumulada = :cuenta_depreciacion_acumulada WHERE id = {0}";
                    break;
                default:
                    break;
            }

            // Only the id is formatted in. Every text column goes through a named parameter, and a
            // null is sent as an empty string.
            sqlPersist = string.Format(sqlPersist,
                    this.Id
                );

            PgSqlCommand cmdPersist =
                new PgSqlCommand(
                    sqlPersist,
                    cn,
                    trans);

            cmdPersist.Parameters.AddWithValue("nombre", this.Nombre ?? "");
            cmdPersist.Parameters.AddWithValue("codigo", Codigo ?? "");
            cmdPersist.Parameters.AddWithValue("cuenta_activo", CuentaActivo ?? "");
            cmdPersist.Parameters.AddWithValue("cuenta_depreciacion", CuentaDepreciacion ?? "");
            cmdPersist.Parameters.AddWithValue("cuenta_depreciacion_acumulada", CuentaDepreciacionAcumulada ?? "");

            // The class row's count is captured before the children are written, so the return
            // value reflects only this statement.
            iRowsAffected = cmdPersist.ExecuteNonQuery();

            // Each subclass gets the current Id before saving and uses the same cn and trans, so
            // it takes part in this transaction. The bool from its Persist is not used.
            foreach (ActivoSubClase sub in SubClases)
            {
                sub.ClaseId = this.Id;
                sub.Persist(cn, trans);
            }

            // Fields follow the same rule as subclasses: they are stamped with this Id and written
            // in the same transaction.
            foreach (ActivoClaseCampo campo in Campos)
            {
                campo.ClaseId = this.Id;
                campo.Persist(cn, trans);
            }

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
            // Removes only the class row. RemoveDetail is the method that deletes subclass rows.
            String sqlDelete =
                string.Format(@"DELETE FROM activos.clases WHERE id = {0}", this.Id);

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
        /// where is raw SQL placed after WHERE, or nothing when it is empty. Rows come back ordered
        /// by codigo.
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

            // Columns are selected by name, and GetByCode reads codigo and id from the resulting
            // rows.
            String sqlReader =

                String.Format(
                @"SELECT id, 
										nombre,
                                        codigo,
                                        cuenta_activo,
                                        cuenta_depreciacion,
                                        cuenta_depreciacion_acumulada
										FROM activos.clases
										{0}
                ORDER BY codigo", (state.ToString() == "" ? "" : "WHERE " + state.ToString()));

            PgSqlDataAdapter da = new PgSqlDataAdapter(sqlReader, cn);

            DataTable dt =
                new DataTable();


            da.Fill(dt);

            return dt;

        }

        /// <summary>
        /// Returns null when no row matches. If several rows share the code, each is loaded in turn
        /// and the last one read is returned.
        /// </summary>
        public static ActivoClase GetByCode(
            PgSqlConnection cn,
            String code
            )
        {

            ActivoClase clase = null;
            
            // Single quotes in code are doubled inside the quoted literal, so O'Neil becomes
            // 'O''Neil'. A null code is formatted as an empty string, giving codigo = ''.
            foreach (DataRow row in ActivoClase.GetAll(cn, string.Format("codigo = '{0}'", code == null ? null : code.Replace("'", "''"))).Rows)
            {

                // The row value is compared again by exact string equality. A null code never
                // matches here, so GetByCode(null) returns null.
                if (row["codigo"].Equals(code))
                {
                    clase = new ActivoClase(cn);
                    // Load fills the class and its subclasses from the matching row's id, on the
                    // same connection.
                    clase.Load(Convert.ToInt32(row["id"]));
                }

            }

            return clase;


        }

        public override Clases getType()
        {
            return Clases.INVENTARIO;
        }

        public ActivoClase Clone()
        {
            return (ActivoClase)this.MemberwiseClone();
        }

        /// <summary>
        /// Restores the scalar properties only. Id is restored too, so the next Persist targets the
        /// loaded row again.
        /// </summary>
        public override void Reset()
        {
            if (this.cBackup == null)
                return;
            this.Id = this.cBackup.Id;
            this.Nombre = this.cBackup.Nombre;
            this.Codigo = this.cBackup.Codigo;
            this.CuentaActivo = this.cBackup.CuentaActivo;
            this.CuentaDepreciacion = this.cBackup.CuentaDepreciacion;
            this.CuentaDepreciacionAcumulada = this.cBackup.CuentaDepreciacionAcumulada;
        }

        /// <summary>
        /// Deletes every activos.subclases row whose clase_id is this Id. The finished SQL is
        /// passed as state to TransactionRunner on the Connection property.
        /// </summary>
        public void RemoveDetail()
        {
            String sqlRemove = @"DELETE FROM activos.subclases WHERE clase_id = {0}";

            sqlRemove = String.Format(sqlRemove, Id);

            TransactionRunner tr =
                new TransactionRunner();

            tr.Run(
                this.Connection,
                sqlRemove,
                new TransactionRunner.RunTransaction(this.InnerRemoveDetail)
                );
        }

        /// <summary>
        /// Executes whatever SQL arrives as state and returns nothing, so RemoveDetail cannot
        /// report how many rows were deleted.
        /// </summary>
        private void InnerRemoveDetail(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {
            PgSqlCommand cmdDelete =
                new PgSqlCommand(
                    state.ToString(),
                    cn,
                    trans);

            cmdDelete.ExecuteNonQuery();
        }
        #endregion
    }
}

/*
 * Maps one row of activos.inventario_campos, the value stored for one field of one asset, to an
 * object that can be loaded by id, inserted or updated, deleted, and restored to its last loaded
 * values. Each public operation hands a matching Inner worker to TransactionReturner as a delegate
 * and turns the object result into a bool, with null counting as false. Load fills the properties
 * and keeps a MemberwiseClone snapshot that Reset copies back. GetAll passes the asset id to its
 * static worker through a thread-static field, because the delegate's single state argument
 * already carries the filter text.
 */
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;
using System;
using System.Data;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class ActivoCampo : ActivosFijosBase
    {

        #region declaraciones

        /// <summary>
        /// Snapshot taken after a successful load. It stays null until then, so Reset does nothing
        /// on an object that was never loaded.
        /// </summary>
        private ActivoCampo cBackup = null;

        #endregion

        public ActivoCampo(string connectionString)
            : base(connectionString)
        {

            
        }

        public ActivoCampo(PgSqlConnection connection)
            : base(connection)
        {

            
        }

        #region Propiedades

        public int Id { get; set; }

        public int ActivoId { get; set; }

        public int CampoId { get; set; }

        public string Valor { get; set; }

        #endregion

        #region metodos publicos

        /// <summary>
        /// Returns true only when a row with that id was read. A null result from
        /// TransactionReturner also gives false.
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

            // state is the id passed in by Load. It is converted to an int before being formatted
            // into the text, so a non-numeric state throws here instead of reaching the database.
            String sqlSelect = string.Format(@"SELECT 
										id,
										activo_id,
                                        campo_id,
                                        valor
										FROM activos.inventario_campos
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
                // Indexes follow the SELECT list: 0 id, 1 activo_id, 2 campo_id, 3 valor. A NULL
                // valor makes GetString throw.
                this.Id = reader.GetInt32(0);
                this.ActivoId = reader.GetInt32(1);
                this.CampoId = reader.GetInt32(2);
                this.Valor = reader.GetString(3);
                reader.Close();

                // Shallow copy. Its fields here are ints and a string, so later edits to this
                // object do not change the snapshot.
                this.cBackup = this.Clone();
                return true;
            }
            // No row matched the id, so the properties keep their previous values.
            reader.Close();
            return false;
        }

        /// <summary>
        /// Inserts or updates according to osOperacionSql, with no state passed to the worker.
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
        /// Lets a caller that already holds a connection and transaction write this row as part of
        /// its own work, without starting a separate TransactionReturner run.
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

        public Object InnerPersist(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            String sqlPersist = "";

            // ADD and EDIT each choose a statement. Any other operation leaves the command text
            // empty.
            switch (this.osOperacionSql)
            {
                case OperacionSql.ADD:
                    sqlPersist = @"INSERT INTO activos.inventario_campos (id, activo_id, campo_id, valor) VALUES ({0}, {1}, {2}, :valor)";
                    // The new id comes from GetNextId before formatting. The INSERT therefore
                    // carries it, and this.Id still holds it after the call.
                    this.Id = this.GetNextId("activos.inventario_campo_id");

                    break;
                case OperacionSql.EDIT:
                    sqlPersist = @"UPDATE activos.inventario_campos SET activo_id = {1}, campo_id = {2}, valor = :valor WHERE id = {0}";
                    break;
                default:
                    break;
            }

            // The integer columns are formatted straight into the text, and only valor goes
            // through a named parameter. For example, Id 7, ActivoId 3 and CampoId 12 give VALUES
            // (7, 3, 12, :valor).
            sqlPersist = string.Format(sqlPersist,
                    this.Id,
                    this.ActivoId,
                    this.CampoId
                );

            PgSqlCommand cmdPersist =
                new PgSqlCommand(
                    sqlPersist,
                    cn,
                    trans
                    );

            // A null Valor is stored as an empty string rather than NULL, so a later InnerLoad can
            // read it back with GetString.
            cmdPersist.Parameters.AddWithValue("valor", this.Valor ?? "");

            Int32 iRowsAffected = cmdPersist.ExecuteNonQuery();
            // Success means exactly one row changed. An UPDATE of an id that no longer exists
            // affects 0 rows and returns false.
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
            // Deletes by the current Id, so Load or an ADD Persist must have set it first.
            String sqlDelete =
                string.Format(@"DELETE FROM activos.inventario_campos WHERE id = {0}", this.Id);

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
        /// Carries GetAll's activoId into InnerGetAll. Because it is thread-static, calls on
        /// different threads each see their own value.
        /// </summary>
        [ThreadStatic]
        private static int _activoId;

        public static DataTable GetAll(
            PgSqlConnection cn,
            int activoId,
            String where
            )
        {

            // Must be set before Run, because InnerGetAll reads it while building the query.
            _activoId = activoId;

            TransactionReturner tr = new TransactionReturner();

            return tr.Run(
                cn,
                where,
                new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;

        }

        protected static Object InnerGetAll(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {


            // The right outer join returns every clases_campos row of the matching classes. Each
            // row is paired with this asset's stored value when one exists. Otherwise ic.id and
            // ic.valor are NULL and campo_id falls back to cc.id through coalesce. The asset
            // condition sits in the ON clause, so fields without a value are kept. An empty state
            // adds no WHERE; any other state is appended after WHERE as SQL text. nombre gets a
            // trailing colon, so Serie becomes Serie: in the result.
            String sqlReader = String.Format(
                 @"SELECT 
                            ic.id, 
							ic.activo_id, 
                            coalesce(ic.campo_id, cc.id) as campo_id,
                            ic.valor,
                            cc.nombre || ':' as nombre,
                            cc.descripcion,
                            cc.requerido
					FROM activos.inventario_campos ic right outer join  
                                activos.clases_campos cc on (ic.campo_id = cc.id and ic.activo_id = {1}) inner join
                                activos.clases c on (cc.clase_id = c.id)
					{0}
                    ORDER BY nombre", (state.ToString() == "" ? "" : "WHERE " + state.ToString()), _activoId);

            PgSqlDataAdapter da = new PgSqlDataAdapter(sqlReader, cn);

            DataTable dt =
                new DataTable();


            da.Fill(dt);

            return dt;

        }
        /// <summary>
        /// Every class in this document reports INVENTARIO.
        /// </summary>
        public override Clases getType()
        {
            return Clases.INVENTARIO;
        }

        /// <summary>
        /// Shallow copy used as the snapshot for Reset.
        /// </summary>
        public ActivoCampo Clone()
        {
            return (ActivoCampo)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies the four properties back from the snapshot. osOperacionSql is left as it is.
        /// </summary>
        public override void Reset()
        {
            if (this.cBackup == null)
                return;
            this.Id = this.cBackup.Id;
            this.ActivoId = this.cBackup.ActivoId;
            this.CampoId = this.cBackup.CampoId;
            this.Valor = this.cBackup.Valor;
        }

        #endregion
    }
}

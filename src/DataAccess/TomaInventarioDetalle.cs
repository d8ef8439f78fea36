/*
 * Stores one line of an inventory count in activos.toma_inventario_detalles: the count it belongs
 * to, the asset, an optional state, remarks, and whether the asset was found. Besides its own
 * Load, Persist and Remove, it exposes InnerPersist publicly so that TomaInventario can write
 * lines inside the header's transaction. An EstadoId of 0 on the object stands for a database null
 * in both directions. GetAll lists lines with asset, model, brand and state descriptions.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;

using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class TomaInventarioDetalle : ActivosFijosBase
    {
        public TomaInventarioDetalle(string connectionString) :
        base(connectionString)
        { }

        public TomaInventarioDetalle(PgSqlConnection cn) : base(cn)
        { }

        public int Id { get; set; }
        public int TomaInventarioId { get; set; }
        public int ActivoId { get; set; }
        public int EstadoId { get; set; }
        public string Observaciones { get; set; }
        public bool Encontrado { get; set; }

        public override bool Load(int iId)
        {
            TransactionReturner myTrans = new TransactionReturner();

            object rVal = myTrans.Run(pscConnection, iId, new TransactionReturner.RunTransaction(InnerLoad));
            if (rVal == null)
                return false;
            else
                return Convert.ToBoolean(rVal);
        }

        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Reads by the id passed as state, on pscConnection with the given transaction.
            PgSqlDataReader dr = (PgSqlDataReader)new PgSqlCommand
            (
                string.Format(
                @"SELECT 
												id,
												toma_id,
												activo_id,
                                                estado_id,
                                                observaciones,
                                                encontrado
										FROM activos.toma_inventario_detalles
										WHERE id = {0}", Convert.ToInt32(state)
                             ), pscConnection, trans).ExecuteReader();

            if (dr.Read())
            {
                Id = dr.GetInt32(0);
                TomaInventarioId = dr.GetInt32(1);
                ActivoId = dr.GetInt32(2);
                // estado_id may be null and is then mapped to 0, matching the "null" that
                // InnerPersist writes when EstadoId is 0.
                EstadoId = dr.IsDBNull(3) ? 0 : dr.GetInt32(3);
                Observaciones = dr.GetString(4);
                Encontrado = dr.GetBoolean(5);

                dr.Close();
                return true;
            }
            dr.Close();
            return false;
        }

        public override bool Persist()
        {
            TransactionReturner myTrans = new TransactionReturner();
            object rVal = myTrans.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerPersist));
            if (rVal == null)
                return false;
            else
                return Convert.ToBoolean(rVal);
        }

        /// <summary>
        /// Public so that a parent count can call it directly with its own connection and
        /// transaction.
        /// </summary>
        public object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            string sql = "";
            switch (osOperacionSql)
            {
                case OperacionSql.Insert:
                    // The insert text first deletes any line with the same count and asset, so a
                    // repeated insert replaces that pair instead of adding a second row.
                    sql = @"DELETE FROM activos.toma_inventario_detalles where toma_id = {1} and activo_id = {2};
                            
                            INSERT INTO activos.toma_inventario_detalles(id, toma_id, activo_id, estado_id, observaciones, encontrado) 
                                    VALUES ({0}, {1}, {2}, {3}, :observaciones, {5} ); ";
                    // A new Id is drawn from the sequence on every insert, including replacements.
                    Id = GetNextId("activos.toma_inventario_detalle_id");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.toma_inventario_detalles SET toma_id = {1}, activo_id = {2}, estado_id = {3}, observaciones = :observaciones, encontrado = {5} WHERE id = {0}";
                    break;
            }

            // Index {4}, Observaciones, is unused because remarks go as a parameter. Example: Id
            // 10, count 2, asset 7, EstadoId 0 and Encontrado true give "VALUES (10, 2, 7, null,
            // :observaciones, True )"; True is read by PostgreSQL as its boolean keyword.
            sql = string.Format(sql,
                        Id, 
                        TomaInventarioId,
                        ActivoId,
                        EstadoId == 0? "null" :EstadoId.ToString(),
                        Observaciones,                        
                        Encontrado);

            PgSqlCommand command = new PgSqlCommand(sql, cn, trans);
            command.Parameters.AddWithValue("observaciones", Observaciones ?? "");

            int afectados = 0;

            try
            {
                // A duplicate-key error from the database counts as one row written; any other
                // PgSqlException is caught and reported as false, not rethrown.
                afectados = command.ExecuteNonQuery();
            }catch(PgSqlException ex)
            {
                if (ex.Message.Contains("duplicate key value violates unique constraint"))
                     afectados = 1;
                else
                    afectados = 0;
            }
            return afectados == 1;
        }

        public override bool Remove()
        {
            TransactionReturner myTrans = new TransactionReturner();
            object rVal = myTrans.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerRemove));
            if (rVal == null)
                return false;
            else
                return Convert.ToBoolean(rVal);
        }

        protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Deletes by the object's Id and returns true only when one row went away.
            return new PgSqlCommand(
                string.Format("DELETE FROM activos.toma_inventario_detalles WHERE id = {0}", Id), cn, trans).ExecuteNonQuery() == 1;
        }

        //Recupera todos los registros existentes en la clase
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner myTrans = new TransactionReturner();
            return (DataTable)myTrans.Run(cn, @where, new TransactionReturner.RunTransaction(InnerGetAll));
        }

        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Inner joins list only lines whose asset has a model and whose model has a brand; the
            // left join keeps lines with no state, leaving descripcion_estado null. Rows are
            // ordered by asset code descending, and a non-empty where string goes after WHERE and
            // can use the td, i, m, ma and te aliases.
            PgSqlDataAdapter da = new PgSqlDataAdapter
            (
                string.Format(
                   @"select
                              td.id,
                              td.toma_id,
                              td.activo_id,
                              td.estado_id,
                              td.observaciones,
                              td.encontrado,
                              i.codigo as codigo_activo,
                              i.descripcion as descripcion_activo,
                              i.serie as serie_activo,
                              m.nombre as modelo_activo,
                              ma.nombre as marca_activo,
                              te.descripcion as descripcion_estado
                        from
                              activos.toma_inventario_detalles td inner join
                              activos.inventario i on (td.activo_id = i.id) inner join
                              activos.modelos m on ( i.modelo_id = m.id) inner join
                              activos.marcas ma on (m.marca_id = ma.id) left outer join
                              activos.toma_inventario_estados te on (td.estado_id = te.id)
                            {0}
                            order by i.codigo DESC", @state.ToString() != "" ? " WHERE " + @state.ToString() : ""
                ), cn);

            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public override Clases getType()
        {
            return Clases.Ubicacion;
        }
        public TomaInventarioDetalle Clone()
        {
            return (TomaInventarioDetalle)this.MemberwiseClone();
        }

        public override void Reset()
        {
        }

    }
}

/*
 * Keeps an inventory-count header in activos.toma_inventarios together with its list of
 * TomaInventarioDetalle lines, loading, saving and deleting them inside one transaction per call.
 * Persist writes the header. On a first insert with no lines, it then builds one line for each
 * asset that matches the header's class, branch, department, location and responsible filters;
 * otherwise it saves each line already in Detalle. Remove deletes the lines before the header.
 * Both rely on the inherited osOperacionSql and on Id, which comes from a sequence on insert.
 * GetAll returns headers with their lookup names, newest first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;

using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class TomaInventario : ActivosFijosBase
    {
        public TomaInventario(string connectionString) :
        base(connectionString)
        { 
            // Detalle starts as an empty list so that the insert path in Persist and CreateDetail
            // can add to it.
            Detalle = new List<TomaInventarioDetalle>();
        }

        public TomaInventario(PgSqlConnection cn) : base(cn)
        {
            Detalle = new List<TomaInventarioDetalle>();
        }

        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public int ClaseId { get; set; }
        public string Sucursal { get; set; }
        public int DepartamentoId { get; set; }
        public int UbicacionId { get; set; }
        public string Observaciones { get; set; }
        public string Estado { get; set; }
        public string Responsable { get; set; }

        public List<TomaInventarioDetalle> Detalle { get; set; }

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
            // Reads by the id passed as state, using pscConnection with the given transaction.
            PgSqlDataReader dr = (PgSqlDataReader)new PgSqlCommand
            (
                string.Format(
                @"SELECT 
												id,
												fecha,
												clase_id,
                                                sucursal,
                                                departamento_id,
                                                ubicacion_id,
                                                observaciones,
                                                estado,
                                                responsable
										FROM activos.toma_inventarios
										WHERE id = {0}", Convert.ToInt32(state)
                             ), pscConnection, trans).ExecuteReader();

            // Indexes follow the SELECT column order, and fecha is read as a DateTime.
            if (dr.Read())
            {
                Id = dr.GetInt32(0);
                Fecha = dr.GetDateTime(1);
                ClaseId = dr.GetInt32(2);
                Sucursal = dr.GetString(3);
                DepartamentoId = dr.GetInt32(4);
                UbicacionId = dr.GetInt32(5);
                Observaciones = dr.GetString(6);
                Estado = dr.GetString(7);
                Responsable = dr.GetString(8);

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

        protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            string sql = "";
            switch (osOperacionSql)
            {
                case OperacionSql.Insert:
                    // Numbers and the date go into the text through string.Format; {3} and {6} to
                    // {8} are not used, because sucursal, observaciones, estado and responsable
                    // travel as named parameters.
                    sql = @"INSERT INTO activos.toma_inventarios(id, fecha, clase_id, sucursal, departamento_id, ubicacion_id, observaciones, estado, responsable) 
                                    VALUES ({0}, to_date('{1}', 'YYYY/MM/DD'), {2}, :sucursal, {4}, {5}, :observaciones, :estado, :responsable)";
                    // The new Id is assigned before formatting and before CreateDetail runs, so
                    // every generated line gets this Id as its TomaInventarioId.
                    Id = GetNextId("activos.toma_inventario_id");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.toma_inventarios SET fecha = to_date('{1}', 'YYYY/MM/DD'), clase_id = {2}, sucursal = :sucursal, departamento_id = {4}, ubicacion_id = {5}, observaciones = :observaciones, estado = :estado, responsable = :responsable WHERE id = {0}";
                    break;
            }

            // The date is formatted with the pattern yyyy/MM/dd to match the to_date mask
            // 'YYYY/MM/DD' in both statements.
            sql = string.Format(sql, Id, Fecha.ToString("yyyy/MM/dd"), ClaseId, Sucursal, DepartamentoId, UbicacionId, Observaciones, Estado, Responsable);

            PgSqlCommand command = new PgSqlCommand(sql, cn, trans);
            command.Parameters.AddWithValue("sucursal", Sucursal ?? "");
            command.Parameters.AddWithValue("observaciones", Observaciones ?? "");
            command.Parameters.AddWithValue("estado", Estado ?? "");
            command.Parameters.AddWithValue("responsable", Responsable ?? "");
            
            int afectados = command.ExecuteNonQuery();

            if (afectados == 1)
            {
                
                // Lines are touched only when the header write changed exactly one row. An insert
                // with a null or empty Detalle generates lines from the asset filter; an insert
                // that already has lines, or any update, saves each existing line through its own
                // InnerPersist, which inserts or updates according to that line's operation.
                if (osOperacionSql == OperacionSql.Insert && (Detalle == null || Detalle.Count == 0))
                {
                    CreateDetail(cn, trans);
                }
                else
                {
                    foreach (TomaInventarioDetalle r in Detalle)
                    {
                        // Lines share the caller's connection and transaction, and their bool
                        // results are not checked, so the method's result depends only on the
                        // header row.
                        r.InnerPersist(cn, trans, null);
                    }
                }                   
            }

            return afectados == 1;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private string BuildWhere()
        {
            // " 1 = 1 " is always true, so each filter can begin with AND whether or not another
            // filter came before it.
            StringBuilder sb = new StringBuilder();
            sb.Append(" 1 = 1 ");

            // For the three ids, both 0 and -1 mean no filter; for Sucursal and Responsable only
            // the empty string does, and a null value still adds a filter on '' because Escape
            // turns null into "".
            if (ClaseId != -1 && ClaseId != 0)
            {
                sb.Append(string.Format(" AND clase_id = {0} ", ClaseId));
            }

            if (Sucursal != "")
            {
                // The clause is handed to Activo.GetAll, so the column names and the u. and i.
                // prefixes are resolved against that query. Example: ClaseId 4, Sucursal "a", both
                // other ids 0 and Responsable "" give " 1 = 1  AND clase_id = 4  AND u.sucursal =
                // 'a'".
                sb.Append(string.Format(" AND u.sucursal = '{0}'", Escape(Sucursal)));
            }

            if (DepartamentoId != -1 && DepartamentoId != 0)
            {
                sb.Append(string.Format(" AND departamento_id = '{0}'", DepartamentoId));
            }

            if (UbicacionId != -1 && UbicacionId != 0)
            {
                sb.Append(string.Format(" AND ubicacion_id = '{0}'", UbicacionId));
            }

            if (Responsable != "")
            {
                sb.Append(string.Format(" AND i.responsable = '{0}'", Escape(Responsable)));
            }

            return sb.ToString();
        }

        private void RemoveDetail(PgSqlConnection cn, PgSqlTransaction trans)
        {
            // Removes every line of this count by toma_id, however many there are.
            new PgSqlCommand(string.Format("DELETE FROM activos.toma_inventario_detalles WHERE toma_id = {0}", Id), cn, trans).ExecuteNonQuery();
        }

        private void CreateDetail(PgSqlConnection cn, PgSqlTransaction trans)
        {
            // Each returned asset row yields one new line, and only its id column is used.
            string where = BuildWhere();

            foreach (DataRow dr in Activo.GetAll(cn, where).Rows)
            {
                TomaInventarioDetalle detail = new TomaInventarioDetalle(cn);
                detail.ActivoId = Convert.ToInt32(dr["id"]);
                detail.TomaInventarioId = Id;
                // Setting the operation to Insert makes the line's InnerPersist delete any earlier
                // row for the same count and asset and then insert, all inside the header's
                // transaction.
                detail.OperacionSql = OperacionSql.Insert;
                detail.InnerPersist(cn, trans, null);

                // Generated lines are kept in Detalle, so the object reflects what was written.
                Detalle.Add(detail);
            }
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
            // Lines go first so that none is left pointing at the removed header id; the result
            // reports only whether the header row was deleted.
            RemoveDetail(cn, trans);
            return new PgSqlCommand(
                string.Format("DELETE FROM activos.toma_inventarios WHERE id = {0}", Id), cn, trans).ExecuteNonQuery() == 1;

        }

        //Recupera todos los registros existentes en la clase
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner myTrans = new TransactionReturner();
            // The direct cast throws when Run returns a non-null object that is not a DataTable.
            return (DataTable)myTrans.Run(cn, @where, new TransactionReturner.RunTransaction(InnerGetAll));
        }

        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Left outer joins keep every count even when its department, branch, location, class
            // or employee is missing, giving null names in that case; in PostgreSQL, any null name
            // part makes the whole nombre_responsable null. A non-empty where string is placed
            // after WHERE, so filters can use the t, d, s, u, c and e aliases.
            PgSqlDataAdapter da = new PgSqlDataAdapter
            (
                string.Format(
                   @"select
                                        t.id,
                                        t.fecha,
                                        t.departamento_id,
                                        t.sucursal,
                                        t.ubicacion_id,
                                        t.clase_id,
                                        t.observaciones,
                                        d.descripcion as departamento,
                                        s.descripcion as sucursal_nombre,
                                        u.nombre as ubicacion,
                                        c.nombre as clase,
                                        t.responsable,
                                        e.primernombre || ' ' || e.segundonombre || ' ' || e.primerapellido || ' ' || e.segundoapellido as nombre_responsable
                                    from
                                           activos.toma_inventarios t left outer join
                                           activos.vw_departamentos d on (t.departamento_id = d.id) left outer join
                                           public.localidades s on (t.sucursal = s.sucursal) left outer join
                                           activos.ubicaciones u on (t.ubicacion_id = u.id) left outer join
                                           activos.clases c on (t.clase_id = c.id) left outer join
                                           planilla.empleados e on (t.responsable = e.codigoempleado)
                                    {0}
                                    order by fecha DESC", @state.ToString() != "" ? " WHERE " + @state.ToString() : ""
                ), cn);

            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public override Clases getType()
        {
            return Clases.Ubicacion;
        }
        public TomaInventario Clone()
        {
            // Shallow copy: the clone and the original share the same Detalle list.
            return (TomaInventario)this.MemberwiseClone();
        }

        public override void Reset()
        {
        }


    }
}

/*
 * Keeps one transfer header, which moves assets to a destination location, responsable and
 * department, and maps it to activos.transferencias together with its TransferenciaDetalle lines.
 * Execute saves the header and then rewrites its lines in one TransactionReturner run, and Persist
 * picks INSERT or UPDATE from osOperacionSql. Load fills the header and its lines.
 * ExecuteDepreciaciones approves a loaded transfer: each line generates its depreciation and
 * stores the returned batch id, and then the header is updated. The static helpers return
 * DataTables for existence checks and listings, and they append caller-supplied filter text to
 * their queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.Data.PostgreSql;
using System.Data;
using Galnelin.Core;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;

namespace Galnelin.ActivosFijos.Logic.Process
{
    public class Transferencia : AMovimiento
    {

        /// <summary>
        /// Starts with an empty line list and unapproved. If no lines are added, Execute writes
        /// only the header.
        /// </summary>
        public Transferencia(PgSqlConnection cn, string user)
            : base(cn, user)
        {
            Detalle = new List<TransferenciaDetalle>();
            Aprobada = false;
        }

        #region Propiedades
        public int IdUbicacionDestino { get; set; }
        public string AsignadoADestino { get; set; }
        public string ResponsableDestino { get; set; }
        public int IdDepartamento { get; set; }
        public List<TransferenciaDetalle> Detalle { get; set; }
        public string Sucursal { get; set; } 
        /// <summary>
        /// Returns the user name given to the base constructor. The same value is written to the
        /// usuario column on insert and becomes the approver in ExecuteDepreciaciones.
        /// </summary>
        public string Usuario 
        { 
            get
            {
                return user;
            }
        }
        public string UsuarioAprobador { get; set; }
        /// <summary>
        /// Set only from transferencia_aprobada in InnerLoad and to true in
        /// InnerExecuteDepreciaciones. Only the UPDATE branch of Persist writes it back.
        /// </summary>
        public bool Aprobada { get; set; } 
        #endregion

        #region CRUD
        public int Tipo { get; set; }
        /// <summary>
        /// Builds an "id = n" filter and hands it to InnerLoad as state, so Load(7) runs the query
        /// with "WHERE id = 7". A null result from the runner gives false. Otherwise the boolean
        /// InnerLoad returned is passed on.
        /// </summary>
        public override bool Load(int id)
        {
            string where = "id = {0} ";
            where = String.Format(where, id);

            TransactionReturner transaction = new TransactionReturner();
            object o = transaction.Run(Connection, where, InnerLoad);
            if (o == null)
                return false;

            return Convert.ToBoolean(o);

        }

        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            string sql = @"SELECT id, 
								codigo, 
								fecha, 
								ubicacion_id_destino,
								asignado_a,
								responsable,
								tipo,
								departamento_id,
                                transferencia_aprobada
						FROM activos.transferencias
						{0}";

            // An empty state leaves the query without a filter, and then whichever row the reader
            // returns first is loaded.
            string where = state.ToString() == "" ? "" : " WHERE " + state.ToString();

            PgSqlCommand cmd = new PgSqlCommand(string.Format(sql, where), cn, trans);
            PgSqlDataReader dr = cmd.ExecuteReader();
            if (dr.Read()){
                Id = dr.GetInt32(0);
                Codigo = dr.GetString(1);
                Fecha = dr.GetDateTime(2);
                IdUbicacionDestino = dr.GetInt32(3);
                AsignadoADestino = dr.GetString(4);
                ResponsableDestino = dr.GetString(5);
                Tipo = dr.GetInt32(6);
                IdDepartamento = dr.GetInt32(7);

                // A NULL transferencia_aprobada counts as not approved, the same as false.
                if (dr.IsDBNull(8))
                    Aprobada = false;
                else if (dr.GetBoolean(8))
                    Aprobada = true;
                else
                    Aprobada = false;

                // The reader is closed before LoadAll runs its own query on the same connection,
                // which leaves the connection free for that second command.
                dr.Close();
                
                // LoadAll is given only the connection, not the current transaction object.
                Detalle = TransferenciaDetalle.LoadAll(cn, Id);
                return true;
            }
            dr.Close();
            return false;
        }

        /// <summary>
        /// Expects Detalle to be filled, normally by Load, because each line needs its Id and
        /// IdActivo for the depreciation call and its UPDATE. The user is passed as state, but the
        /// inner method reads the field instead.
        /// </summary>
        public void ExecuteDepreciaciones()
        {
            TransactionRunner transaction = new TransactionRunner();
            transaction.Run(Connection, user, InnerExecuteDepreciaciones);
        }


        private void InnerExecuteDepreciaciones(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // These are set before the loop because GenerarDepreciacion reads UsuarioAprobador
            // through td.Transferencia, and the header UPDATE at the end writes both the approver
            // and Aprobada.
            UsuarioAprobador = user;
            OperacionSql = OperacionSql.Update;
            Aprobada = true;
            foreach (TransferenciaDetalle td in Detalle)   
            {
                td.OperacionSql = OperacionSql.Update;
                td.Transferencia = this;
                // Must run before td.Persist, because it fills td.BatchId with the value the
                // stored function returns, and the line UPDATE writes that value to
                // depreciacion_batch_id.
                td.GenerarDepreciacion(cn, trans);
                td.Persist(cn, trans);
            }
            // The header is updated last and is reached only if no line threw during its
            // depreciation or update.
            Persist(cn, trans);
        }

        /// <summary>
        /// Passes null state. Persist picks INSERT or UPDATE from the header's current operation,
        /// which InnerExecute does not change, so the operation has to be chosen before this call.
        /// </summary>
        public override bool Execute()
        {

            TransactionReturner transaction = new TransactionReturner();
            object o = transaction.Run(Connection, null, InnerExecute);
            if (o == null)
                return false;

            return Convert.ToBoolean(o);
        }

        /// <summary>
        /// Replaces the lines instead of merging them: every stored row for Id is deleted, then
        /// each entry in Detalle is inserted again with a new id and applied to its asset. Returns
        /// false at the first line whose Execute reports failure.
        /// </summary>
        private bool PersistDetalle(PgSqlConnection cn, PgSqlTransaction trans)
        {

            // Depends on Id being current. On an insert, Persist has just taken it from GetNextId.
            // On an update, this removes the lines saved before.
            DeleteDetalle(cn, trans, Id);

            foreach (TransferenciaDetalle td in Detalle)
            {
                td.Transferencia = this;
                // Each line is linked to this header so its insert carries transferencia_id, and
                // so its Execute can copy the destination fields onto the asset.
                td.IdTransferencia = Id;
                td.OperacionSql = OperacionSql.Insert;
                if(!td.Execute(cn, trans, this))
                    return false;
            }
            return true;
        }

        private void DeleteDetalle(PgSqlConnection cn, PgSqlTransaction trans, int id)
        {
            string sql = @"DELETE FROM activos.transferencias_detalles WHERE transferencia_id = {0}";
            sql = String.Format(sql, id);
            PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);
            cmd.ExecuteNonQuery();
        }
        

        /// <summary>
        /// The header goes first because PersistDetalle needs the Id that the header insert
        /// assigns. A false from either step becomes a GalnelinException instead of a false return.
        /// </summary>
        private object InnerExecute(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {

            if (!Persist(cn, trans))
                throw new GalnelinException("Error al guardar la transferencia.");

            if (!PersistDetalle(cn, trans))
                throw new GalnelinException("Error al guardar el detalle de la transferencia.");

            return true;

        }


        /// <summary>
        /// Numbers and the date are formatted into the SQL text, while strings go through named
        /// parameters, with null stored as an empty string. Returns true only when exactly one row
        /// is affected.
        /// </summary>
        public override bool Persist(PgSqlConnection cn, PgSqlTransaction trans)
        {
            string sql = "";
            PgSqlCommand cmd = new PgSqlCommand();
            switch (osOperacionSql) { 
                case OperacionSql.Insert:
                    sql = @"INSERT INTO activos.transferencias 
							(id, 
							codigo, 
							fecha, 
							ubicacion_id_destino, 
							asignado_a,
							responsable,
							tipo,
							departamento_id,
                            usuario)
					VALUES (
							{0},
							:codigo,
							to_timestamp('{1}', 'YYYY/MM/DD HH24:MI'),
							{2},
							:asignado_a,
							:responsable,
							{3},
							{4},
                            :usuario)";
                    // Id is set on the object before the statement runs, so it keeps the new value
                    // even if the insert then fails.
                    Id = GetNextId("activos.transferencia_id");
                    // Fecha is stored to the minute: it is formatted as yyyy/MM/dd HH:mm to match
                    // to_timestamp's 'YYYY/MM/DD HH24:MI', so any seconds are dropped.
                    sql = string.Format(sql, Id, Fecha.ToString("yyyy/MM/dd HH:mm"),
                                    IdUbicacionDestino, Tipo, IdDepartamento);
                    cmd.Parameters.AddWithValue("codigo", Codigo ?? "");
                    cmd.Parameters.AddWithValue("asignado_a", AsignadoADestino ?? "");
                    cmd.Parameters.AddWithValue("responsable", ResponsableDestino ?? "");
                    cmd.Parameters.AddWithValue("usuario", user ?? "");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.transferencias SET
								ubicacion_id_destino = {1},
								asignado_a = :asignado_a,
								responsable = :responsable,
								departamento_id = {2},
                                usuario_aprobador = :usuario_aprobador,
                                transferencia_aprobada = {3}
							WHERE id = {0}";
                    // Aprobada formats as True or False, which PostgreSQL reads as boolean
                    // literals. Codigo, fecha, tipo and usuario are left unchanged by this UPDATE.
                    sql = string.Format(sql, Id, IdUbicacionDestino, IdDepartamento, Aprobada);
                    cmd.Parameters.AddWithValue("asignado_a", AsignadoADestino ?? "");
                    cmd.Parameters.AddWithValue("responsable", ResponsableDestino ?? "");
                    cmd.Parameters.AddWithValue("usuario_aprobador", UsuarioAprobador ?? "");
                    break;
            
            }
            cmd.CommandText = sql;
            cmd.Connection = cn;
            cmd.Transaction = trans;
            int result = cmd.ExecuteNonQuery();
            return result == 1;
        }

        public override bool Remove(PgSqlConnection cn, PgSqlTransaction trans)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Utilitarios

        /// <summary>
        /// Returns the ids of the transfers matching the where text, or an empty table when none
        /// match. The text must not be null, because InnerCheckIfExists calls ToString on it.
        /// </summary>
        public static DataTable ChekIfExists(PgSqlConnection cn, string where)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(cn, where, InnerCheckIfExists) as DataTable;
        }

        private static object InnerCheckIfExists(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {

            string sql = @"SELECT tr.id
										FROM activos.transferencias tr
										{0}";
            if (state.ToString() != "")
                sql = String.Format(sql, " WHERE " + state.ToString());
            else
                sql = String.Format(sql, "");

            // The adapter's command is built without the runner's transaction.
            PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, cn));
            DataTable dtResult = new DataTable();
            da.Fill(dtResult);

            return dtResult;

        }

        /// <summary>
        /// Returns one row per transfer line, with the header, line, asset, both locations, both
        /// employees, branches and cities side by side. The where text is appended after AND, so it
        /// has to be a condition written against these aliases (tr, td, i, u1, u2, l1, l2, c1, c2).
        /// </summary>
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(cn, where, InnerGetAll) as DataTable;
        }

        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {

            // The comma joins act as inner joins. A line is dropped when either responsable, after
            // trimming, matches no employee code, or when any location, branch or city row is
            // missing. The DISTINCT subqueries give each employee code a single row, so matching
            // does not duplicate lines.
            string sql = @"SELECT tr.id,
                          tr.codigo,
                          tr.fecha,
                          tr.ubicacion_id_destino,
                          tr.responsable,
                          tr.asignado_a,
                          tr.departamento_id,
                          td.ubicacion_id,
                          td.responsable as responsable_origen,
                          td.asignado_a as asignado_origen,
                          td.departamento_id as departamento_id_origen,
                          i.codigo as codigo_activo,
                          i.descripcion,
                          u1.nombre as ubicacion_destino,
                          u2.nombre as ubicacion_origen,
                          e1.codigoempleado as empleado_destino,
                          e2.codigoempleado as empleado_origen,
                          (SELECT DISTINCT upper(primernombre) || ' ' || upper(segundonombre) || ' ' || upper(primerapellido) || ' ' || upper(segundoapellido) as nombre FROM planilla.empleados where codigoempleado = e1.codigoempleado) as nombre_empleado, --e1.nombre,
                          (SELECT DISTINCT upper(primernombre) || ' ' || upper(segundonombre) || ' ' || upper(primerapellido) || ' ' || upper(segundoapellido) as nombre FROM planilla.empleados where codigoempleado = e2.codigoempleado) as nombre_empleado_origen, --e1.nombre,
                          l1.sucursal as sucursal,
                          l1.sucursal || ' ' || l1.descripcion as nombre_sucursal,
                          l2.sucursal as sucursal_origen,
                          l2.sucursal || ' ' || l2.descripcion as nombre_sucursal_origen,
                          c1.nombre as ciudad,
                          l1.pais as pais,
                          c2.nombre as ciudad_origen,
                          l2.pais as pais_origen
                      FROM
                              activos.transferencias tr,
                              activos.transferencias_detalles  td,
                              activos.inventario i,
                              activos.ubicaciones u1,
                              activos.ubicaciones u2,
                              (SELECT DISTINCT codigoempleado
                              FROM planilla.empleados) e1,
                              (SELECT DISTINCT codigoempleado
                              FROM planilla.empleados) e2,
                              public.localidades l1,
                              public.localidades l2,
                              public.ciudades c1,
                              public.ciudades c2
                      WHERE
                              tr.id = td.transferencia_id
                              AND td.activo_id = i.id 
                              AND tr.ubicacion_id_destino = u1.id
                              AND td.ubicacion_id = u2.id
                              AND trim(tr.responsable) = trim(e1.codigoempleado)
                              AND trim(td.responsable) = trim(e2.codigoempleado)
                              AND u1.sucursal = l1.sucursal
                              AND u2.sucursal = l2.sucursal	
                              AND c1.codigociudad = l1.codigociudad
                              AND c2.codigociudad = l2.codigociudad
								{0}
						ORDER BY tr.fecha";
            // An empty filter leaves the fixed join conditions alone. Otherwise the filter narrows
            // them.
            string where = state.ToString() == "" ? "" : " AND " + state.ToString();
            sql = String.Format(sql, where);

            PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, cn));
            DataTable dtResult = new DataTable();
            da.Fill(dtResult);

            return dtResult;

        }

        /// <summary>
        /// Lists headers only, one row per transfer. Unlike GetAll, the filter follows WHERE, and
        /// responsable is compared to codigoempleado without trimming, so a padded code drops the
        /// row. The department must also exist in vw_departamentos.
        /// </summary>
        public static DataTable GetAllSimple(PgSqlConnection cn, string where)
        {
            TransactionReturner transaction = new TransactionReturner();
            return transaction.Run(cn, where, InnerGetAllSimple) as System.Data.DataTable;
        }

        private static object InnerGetAllSimple(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {

            string sql = @"SELECT tr.id,
							tr.codigo,
							tr.fecha,
							tr.ubicacion_id_destino,
							tr.responsable,
							tr.asignado_a,
							tr.departamento_id,
							u.nombre as ubicacion,
                            d.descripcion as departamento,
							e.codigoempleado as empleado_destino,
                            e.primernombre || ' ' || e.segundonombre || ' ' || e.primerapellido || ' ' || e.segundoapellido as nombre_empleado,
							l.sucursal,
							l.sucursal || ' ' || l.descripcion as nombre_sucursal,
							c.nombre as ciudad,
							l.pais as pais
						FROM
								activos.transferencias tr inner join 
								activos.ubicaciones u on (tr.ubicacion_id_destino = u.id) inner join
								planilla.empleados e on ( tr.responsable = e.codigoempleado) inner join
								public.localidades l on ( u.sucursal = l.sucursal) inner join
								public.ciudades c on ( l.codigociudad = c.codigociudad) inner join 
                                activos.vw_departamentos d on (tr.departamento_id = d.id)
					    {0}
						ORDER BY tr.fecha";
            string where = state.ToString() == "" ? "" : " WHERE " + state.ToString();
            sql = String.Format(sql, where);

            PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, cn));
            DataTable dtResult = new DataTable();
            da.Fill(dtResult);

            return dtResult;

        } 
        #endregion
    }
}

/*
 * Lists the assets of a transferencias record, showing where each came from and where it goes,
 * with money columns passed through activos.sp_cambio toward a chosen currency code. GetData
 * stores the code in a thread-static field and passes the filter text to TransactionReturner.Run.
 * InnerGetData builds the query from both.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.Reportes
{
    public class ReporteTransferencia
    {
        /// <summary>
        /// Per-thread storage for the currency code. GetData must set it before Run because the
        /// worker's state only carries the filter.
        /// </summary>
        [ThreadStatic]
        private static String _moneda;
        public static DataTable GetData(PgSqlConnection cn, int idTransferencia, String moneda)
        {
            // An id such as 12 becomes the filter tr.id = 12.
            return GetData(cn, String.Format("tr.id = {0}", idTransferencia), moneda);
        }

        public static DataTable GetData(PgSqlConnection cn, String where, String moneda)
        {
            // Unlike the other reports here, an empty code is not replaced, so it reaches
            // sp_cambio as ''; a null code is also written as ''.
            _moneda = moneda;
            var tr = new TransactionReturner();
            object o = tr.Run(cn, where, InnerGetData);

            if (o != null && o is DataTable)
            {
                return (DataTable)o;
            }
            return null;
        }

        private static object InnerGetData(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Origin columns come from each detail row's location, department and that location's
            // sucursal, while destination columns come from the header. Every join is inner, so a
            // transfer whose responsable matches no employee after trimming is left out.
            // responsable_destino uses ||, which in PostgreSQL yields null if any name part is
            // null. A non-empty filter is prefixed with ' WHERE ', and rows sort by asset code.
            var da = new PgSqlDataAdapter(String.Format(@"
                    SELECT        
                        tr.id,
                        tr.fecha,
                        tr.tipo,
                        sucd.descripcion as sucursal_destino,
                        ud.sucursal,
                        ud.nombre as ubicacion_destino,
                        dd.descripcion as departamento_destino,
                        ed.primernombre || ' ' || ed.segundonombre || ' ' || ed.primerapellido || ' ' || ed.segundoapellido as responsable_destino,
                        tr.asignado_a, 
                        i.codigo,
                        i.descripcion,
                        i.fecha_ingreso,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion) as valor_adquisicion,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_residual) as valor_residual,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) as valor_libros,
                        activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_anios + i.depreciacion_acum_meses) as depreciacion_acum,
                        i.moneda_id,
                        u.nombre as ubicacion_nombre_origen,
                        u.sucursal as sucursal_origen,
                        suc.descripcion as sucursal_nombre_origen,
                        d.descripcion as departamento_nombre_origen
                    FROM
                        activos.transferencias tr inner join 
                        (
                          activos.transferencias_detalles trd inner join
                          activos.inventario i on (trd.activo_id = i.id) inner join
                          activos.ubicaciones u on (trd.ubicacion_id = u.id) inner join
                          activos.vw_departamentos d on (trd.departamento_id = d.id) inner join 
                          public.localidades suc on (u.sucursal = suc.sucursal)
                        ) on (tr.id = trd.transferencia_id) inner join 
                        activos.ubicaciones ud on (tr.ubicacion_id_destino = ud.id) inner join
                        activos.vw_departamentos dd on ( tr.departamento_id = dd.id) inner join
                        public.localidades sucd on (ud.sucursal = sucd.sucursal) inner join
                        planilla.empleados ed on (trim(tr.responsable) = trim(ed.codigoempleado)) 
                    {0}
                    ORDER BY i.codigo", state.ToString() != "" ? " WHERE " + state : "", (_moneda ?? "").Replace("'", "''")), cn);
            var dtReturn = new DataTable();
            da.Fill(dtReturn);
            return dtReturn;
        }
    }
}

/*
 * Lists Egreso rows joined to their asset, type, model, brand, class and department, with money
 * columns passed through activos.sp_cambio toward a chosen currency code. GetData stores that code
 * in a thread-static field and then hands the filter to TransactionReturner.Run as state.
 * InnerGetData reads both when it builds the query.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.Reportes
{
    public class ReporteEgresosListado
    {
        /// <summary>
        /// Thread-static, so calls on different threads keep separate codes. It must be set before
        /// Run because the worker's only state argument carries the filter.
        /// </summary>
        [ThreadStatic]
        private static String moneda;
        public static DataTable GetData(PgSqlConnection cn, String where, String _moneda)
        {
            // An empty code becomes '1'; a null code stays null and is written into the query as
            // an empty string.
            moneda = (_moneda == "") ? "1" : _moneda;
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
            // A non-empty filter is prefixed with ' WHERE ', and single quotes in the code are
            // doubled so it stays one SQL literal, so a'b becomes a''b. precio_venta converts from
            // the fixed code '1', while the other amounts convert from the asset's moneda_id.
            var da = new PgSqlDataAdapter(String.Format(@"
                    select 
                        e.id,
                        e.fecha,
                        extract('month' from e.fecha) as mes,
                        extract('year' from e.fecha) as anio,
                        e.activo_id,
                        e.tipo_egreso_id,
                        te.nombre as nombre_egreso,
                        e.beneficiario,
                        activos.sp_cambio('1', '{1}', e.precio_venta) as precio_venta,
                        e.observaciones,
                        e.partida_egreso,
                        i.codigo as codigo_activo,
                        i.descripcion as descripcion_activo,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion) as valor_adquisicion,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_residual) as valor_residual,
                        activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_anios + i.depreciacion_acum_meses) as depreciacion_acum,
                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) as valor_libros,
                        m.nombre as nombre_modelo,
                        ma.nombre as nombre_marca,
                        c.nombre as nombre_categoria,
                        d.descripcion as descripcion_departamento
                    from
                        activos.egresos e inner join
                        activos.tipos_egresos te on (e.tipo_egreso_id = te.id) inner join
                        (
                          activos.inventario i inner join
                          activos.modelos m on (i.modelo_id = m.id) inner join
                          activos.marcas ma on (m.marca_id = ma.id) inner join
                          activos.clases c on (i.clase_id = c.id) inner join
                          activos.vw_departamentos d on (i.departamento_id = d.id)
                        ) on (e.activo_id = i.id)
                    {0}
                    order by fecha", state.ToString() != "" ? " WHERE " + state : "", (ReporteEgresosListado.moneda ?? "").Replace("'", "''")), cn);
            var dtReturn = new DataTable();
            da.Fill(dtReturn);
            return dtReturn;
        }

    }
}

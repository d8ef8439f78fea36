/*
 * Lists the detail rows of a toma_inventarios record, split by whether each asset was marked
 * found, with amounts passed through activos.sp_cambio toward a chosen currency code. GetData sets
 * two thread-static fields, the code and the found flag, before calling TransactionReturner.Run
 * with the filter text. InnerGetData reads them to build the query.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.Reportes
{
    public class ReporteTomaInventarioDiferencias
    {
        /// <summary>
        /// Both fields are per thread and must be set before Run, since the worker's state argument
        /// only carries the filter.
        /// </summary>
        [ThreadStatic]
        private static String moneda;
        [ThreadStatic]
        private static bool encontrados;
        public static DataTable GetData(PgSqlConnection cn, int idTomaInventario, String _moneda, bool _encontrados)
        {
            return GetData(cn, String.Format("t.id = {0}", idTomaInventario), _moneda, _encontrados);
        }

        public static DataTable GetData(PgSqlConnection cn, String where, String _moneda, bool _encontrados)
        {
            // An empty code becomes '1'; quotes in the code are doubled when the SQL is built.
            moneda = (_moneda == "") ? "1" : _moneda;
            encontrados = _encontrados;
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
            // The found test sits in parentheses so its OR stays grouped when the filter is
            // appended with ' AND '; false selects rows whose encontrado is false or null.
            // valor_libros reports the larger converted value of valor_libros and valor_mercado,
            // so 800 against 1000 gives 1000; when the comparison is null, the else branch gives
            // valor_mercado. Header lookups are outer joins, so details keep their rows without a
            // department, location, class or sucursal.
            var da = new PgSqlDataAdapter(String.Format(@"
                    select
                       t.id,
                       t.fecha,
                       t.sucursal,
                       l.descripcion as nombre_sucursal,
                       t.observaciones,
                       td.activo_id,
                       i.codigo,
                       i.descripcion as nombre_activo,
                       i.fecha_ingreso,
                       activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion) as valor_adquisicion,
                       activos.sp_cambio(i.moneda_id, '{1}', i.valor_residual) as valor_residual,
                       activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_anios + i.depreciacion_acum_meses) as depreciacion_acum,
                       CASE WHEN activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) > activos.sp_cambio(i.moneda_id, '{1}', i.valor_mercado) then activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) else activos.sp_cambio(i.moneda_id, '{1}', i.valor_mercado) end as valor_libros,
                       td.encontrado,
                       td.observaciones as observaciones_detalle,
                       d.descripcion as nombre_departamento,
                       c.nombre as nombre_categoria,
                       u.nombre as nombre_ubicacion
                    from   
                       activos.toma_inventarios t inner join
                       activos.toma_inventario_detalles td on (t.id = td.toma_id) inner join
                       activos.inventario i on (td.activo_id = i.id) left outer join
                       activos.vw_departamentos d on (t.departamento_id = d.id) left outer join
                       activos.ubicaciones u on (t.ubicacion_id = u.id) left outer join
                       activos.clases c on (t.clase_id = c.id) left outer join
                       public.localidades l on (t.sucursal = l.sucursal)
                    where
                       ({2})
                       {0}
                    order by codigo", state.ToString() != "" ? " AND " + state : "", (moneda ?? "").Replace("'", "''"), encontrados ? "td.encontrado = true" : "td.encontrado is null or td.encontrado = false"), cn);
            var dtReturn = new DataTable();
            da.Fill(dtReturn);
            return dtReturn;
        }

    }
}

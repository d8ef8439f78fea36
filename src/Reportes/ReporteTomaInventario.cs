/*
 * Returns a toma_inventarios header joined to each of its detail rows and to the asset each detail
 * points at. One GetData builds the filter from a toma id, and the other passes any filter text to
 * TransactionReturner.Run. InnerGetData then turns that filter into the query and fills a
 * DataTable.
 */
using System;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;
using System.Data;

namespace Galnelin.ActivosFijos.Logic.Reportes
{
    public class ReporteTomaInventario
    {
        public static DataTable GetData(PgSqlConnection cn, int idToma)
        {
            // An id such as 7 becomes the filter t.id = 7.
            return GetData(cn, String.Format("t.id = {0}", idToma));
        }

        public static DataTable GetData(PgSqlConnection cn, String where)
        {
            var tr = new TransactionReturner();
            object o = tr.Run(cn, where, InnerGetData);

            // Null is returned when Run yields anything other than a DataTable.
            if (o != null && o is DataTable)
            {
                return (DataTable)o;
            }
            return null;
        }

        private static object InnerGetData(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Header lookups for department, sucursal, location and class are outer joins, so a
            // header missing them still appears. Details, assets, models, brands and the asset's
            // own location are inner joins, so a toma with no detail rows returns nothing. u is
            // the toma's location and u2 is the asset's current one. concat_ws skips null name
            // parts, so an unmatched responsable still yields its code followed by ' - '.
            var da = new PgSqlDataAdapter(String.Format(@"
                select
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
                    c.nombre as categoria,
                    td.id,
                    td.toma_id,
                    td.activo_id,
                    td.estado_id,
                    td.observaciones as observaciones_detalle,
                    td.encontrado,
                    i.codigo as codigo_activo,
                    i.descripcion as descripcion_activo,
                    i.serie as serie_activo,
                    m.nombre as modelo_activo,
                    ma.nombre as marca_activo,
                    u2.nombre as ubicacion_activo,
                    te.descripcion as descripcion_estado,
                    t.responsable || ' - ' || concat_ws(' ', e.primernombre, e.segundonombre, e.primerapellido, e.segundoapellido) as nombre_responsable,
                    td.encontrado_con_handheld
                from
                       activos.toma_inventarios t left outer join
                       activos.vw_departamentos d on (t.departamento_id = d.id) left outer join
                       public.localidades s on (t.sucursal = s.sucursal) left outer join
                       activos.ubicaciones u on (t.ubicacion_id = u.id) left outer join
                       activos.clases c on (t.clase_id = c.id) inner join
                       activos.toma_inventario_detalles td on (t.id = td.toma_id) join
                       activos.inventario i on (td.activo_id = i.id) inner join
                       activos.modelos m on ( i.modelo_id = m.id) inner join
                       activos.marcas ma on (m.marca_id = ma.id) inner join
                       activos.ubicaciones u2 on (i.ubicacion_id = u2.id) left outer join
                       activos.toma_inventario_estados te on (td.estado_id = te.id) left outer join
                       planilla.empleados e on (t.responsable = e.codigoempleado)
                {0}
                order by fecha, i.codigo DESC", state.ToString() != "" ? " WHERE " + state : ""), cn);
            // Rows come sorted by fecha, then by asset code descending.
            var dtReturn = new DataTable();
            da.Fill(dtReturn);
            return dtReturn;
        }
    }
}

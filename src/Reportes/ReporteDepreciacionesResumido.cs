/*
 * Computes depreciation totals for depreciable, non-improvement assets, converted to a chosen
 * currency. It gives either one grand-total row or one row per group formed by the caller's
 * fields. GetData stores the filter and currency in thread-static fields and runs InnerGetData
 * through TransactionReturner with null state. InnerGetData builds the select, GROUP BY and ORDER
 * BY parts from the shared Fields list and fills a DataTable. The current month is prorated as in
 * the detailed report, but inside each sum.
 */
namespace Galnelin.ActivosFijos.Logic.Reportes
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using Galnelin.ActivosFijos.Logic.Base;
    using Devart.Data.PostgreSql;

    /// <summary>
    /// Clase para extraer la info de reporte depreciacion resumido
    /// </summary>
    public class ReporteDepreciacionesResumido
    {
        /// <summary>
        /// Each thread keeps its own currency and filter between GetData and InnerGetData.
        /// </summary>
        [ThreadStatic]
        private static string _moneda;
        [ThreadStatic]
        private static string _where;

        /// <summary>
        /// Shared across threads and read without a null check; each entry's Campo must be a valid
        /// select item for its Grupo.
        /// </summary>
        public static List<ReportField> Fields { get; set; }

        public static DataTable GetData(PgSqlConnection cn, string where)
        {
            _where = where;
            _moneda = "1";

            TransactionReturner runner = new TransactionReturner();
            // Null state is enough, because the filter is read from _where.
            var output = runner.Run(cn, null, new TransactionReturner.RunTransaction(InnerGetData));

            if (output != null)
            if (output is DataTable)
                return (DataTable)output;
            else
                return null;
            else
                return null;
        }

        public static DataTable GetData(PgSqlConnection cn, string where, string moneda)
        {
            _where = where;
            _moneda = moneda;

            TransactionReturner runner = new TransactionReturner();
            var output = runner.Run(cn, null, new TransactionReturner.RunTransaction(InnerGetData));

            if (output != null)
            if (output is DataTable)
                return (DataTable)output;
            else
                return null;
            else
                return null;
        }

        /// <summary>
        /// Returns a DataTable
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="trans"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private static Object InnerGetData(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // The prorated amount is added per row before summing, and non-"activo" assets add 0,
            // so their totals use stored values only. Without a GROUP BY the aggregate returns
            // exactly one row, even when no asset matches, and its sums are then null.
            string _query = @"
                    SELECT        
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_adquisicion)) as valor_adquisicion,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_residual)) as valor_residual,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_anios)) as depreciacion_acum_anios,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_meses)) as depreciacion_acum_meses,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', case when lower(i.estado) = 'activo' THEN CAST(i.depreciacion_mes / extract('day' from (date_trunc('month', now()) + interval '1 month') - interval '1 day' ) * extract('day' from now()) AS numeric) else 0 end)) as depreciacion_mes_actual,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_meses + case when lower(i.estado) = 'activo' THEN CAST(i.depreciacion_mes / extract('day' from (date_trunc('month', now()) + interval '1 month') - interval '1 day' ) * extract('day' from now()) AS numeric) else 0 end)) as depreciacion_actual,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_anios + i.depreciacion_acum_meses + case when lower(i.estado) = 'activo' THEN CAST(i.depreciacion_mes / extract('day' from (date_trunc('month', now()) + interval '1 month') - interval '1 day' ) * extract('day' from now()) AS numeric) else 0 end)) as depreciacion_total,
                        sum(activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_libros - case when lower(i.estado) = 'activo' THEN CAST(i.depreciacion_mes / extract('day' from (date_trunc('month', now()) + interval '1 month') - interval '1 day' ) * extract('day' from now()) AS numeric) else 0 end)) as valor_libros
                        {fields}
                    FROM activos.inventario i inner join
                        activos.modelos m on (i.modelo_id = m.id) inner join
                        activos.marcas ma on (m.marca_id = ma.id) left outer join
                        activos.ubicaciones u on (i.ubicacion_id = u.id) inner join
                        activos.clases c on (i.clase_id = c.id) inner join
                        activos.vw_departamentos d on (i.departamento_id = d.id) left outer join
                        public.proveedores p on (trim(i.proveedor_id) = trim(p.codigoproveedor)) inner join
                        public.localidades suc on (u.sucursal = suc.sucursal) inner join 
                        public.ciudades ciu on (suc.codigociudad = ciu.codigociudad)
                    WHERE
                        i.id NOT IN (SELECT mejora_id FROM activos.inventario_mejoras )  
                        AND i.depreciable = true
                        {where}
                    {group}
                    {order}";

            StringBuilder _fields = new StringBuilder();
            StringBuilder _group = new StringBuilder();
            StringBuilder _order = new StringBuilder();

            // The GROUP BY and ORDER BY keywords are added only when there is at least one field.
            // With none, both placeholders become empty and the result is the single total row.
            if (Fields.Count > 0)
            {
                _group.Append(" GROUP BY ");
                _order.Append(" ORDER BY ");
            }

            foreach (ReportField _field in Fields)
            {
                _fields.Append(",");
                _fields.Append(_field.Campo);

                // For example, a field with Campo "c.nombre as clase", Grupo "c.nombre" and Order
                // "c.nombre" produces ",c.nombre as clase", " GROUP BY c.nombre, " and " ORDER BY
                // c.nombre, " before trimming.
                _group.Append(_field.Grupo);
                _group.Append(", ");

                _order.Append(_field.Order);
                _order.Append(", ");
            }

            // Removes the final ", " (two characters) so the clause does not end in a comma; this
            // runs only when the keyword was added.
            if (_group.Length > 0)
                _group = _group.Remove(_group.Length - 2, 2);

            if (_order.Length > 0)
                _order = _order.Remove(_order.Length - 2, 2);

            _query = _query.Replace("{fields}", _fields.ToString());
            _query = _query.Replace("{moneda}", _moneda == null ? null : _moneda.Replace("'", "''"));
            // The filter follows the fixed depreciable condition with AND.
            _query = _query.Replace("{where}", _where != "" ? " AND " + _where : "");
            _query = _query.Replace("{group}", _group.ToString());
            _query = _query.Replace("{order}", _order.ToString());

            var _da = new PgSqlDataAdapter(_query, cn);
            var _dt = new DataTable();

            // Fill returns one row per group, or the single total row.
            _da.Fill(_dt);

            return _dt;
        }
    }
}

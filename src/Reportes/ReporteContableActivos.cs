/*
 * Produces an accounting trail per asset: each asset joined with the journal entries tied to it,
 * one row per entry line with debit and credit in a chosen currency. GetData stores the currency
 * in a thread-static field and runs InnerGetData through TransactionReturner, with the filter as
 * state. InnerGetData inserts the filter and the quote-doubled currency into the SQL with
 * string.Format. The entry lines come from a union of three sources: the asset's acquisition
 * entry, its depreciation postings and its disposal entries. The result is sorted by branch,
 * department, class, asset code, entry number and date.
 */
namespace Galnelin.ActivosFijos.Logic.Reportes
{
    using System;
    using System.Data;
    using Galnelin.ActivosFijos.Logic.Base;
    using Devart.Data.PostgreSql;

    /// <summary>
    /// Exposes only the static GetData, so callers never see the transactional callback.
    /// </summary>
    public class ReporteContableActivos
    {
        /// <summary>
        /// Thread-static so concurrent threads each keep their own currency between GetData and
        /// InnerGetData.
        /// </summary>
        [ThreadStatic]
        private static string _moneda;

        /// <summary>
        /// The currency has to be stored before Run because InnerGetData reads it from the field.
        /// </summary>
        public static DataTable GetData(PgSqlConnection cn, string where, string moneda)
        {
            _moneda = moneda;

            TransactionReturner runner = new TransactionReturner();
            var output = runner.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetData));

            // Returns the table only when Run produced a non-null DataTable; any other result
            // gives null.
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
            // In the format string, {0} is a full WHERE clause or nothing, because the query has
            // no other condition, and {1} is the currency; any literal brace added to the SQL must
            // be doubled for string.Format. Acquisition and disposal lines take their amounts from
            // partidadetallesegunmoneda rows already in that currency, while depreciation lines
            // convert dc.debe and dc.haber with sp_cambio. UNION drops identical lines, and the
            // outer ORDER BY replaces the inner "order by fecha". Assets with no entries, or with
            // no location, are dropped by the inner joins.
            PgSqlDataAdapter _da = new PgSqlDataAdapter(string.Format(@"
                        select 
                              i.id,
                              i.codigo,
                              i.descripcion,
                              i.serie,
                              i.fecha_ingreso,
                              i.estado,
                              activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion) as valor_adquisicion,
                              activos.sp_cambio(i.moneda_id, '{1}', coalesce(i.depreciacion_acum_anios, 0) + coalesce(i.depreciacion_acum_meses, 0)) as depreciacion_acum,
                              activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) as valor_libros,
                              activos.sp_cambio(i.moneda_id, '{1}', i.valor_residual) as valor_residual,
                              c.nombre as categoria_nombre,
                              mo.nombre as modelo_nombre,
                              m.nombre as marca_nombre,
                              u.nombre as ubicacion_nombre,
                              i.sucursal,
                              suc.descripcion as sucursal_nombre,
                              d.descripcion as departamento_nombre,
                              p.numeropartida,
                              p.concepto,
                              p.tipo_partida,
                              p.fecha as fecha_partida,
                              p.codigocuenta,
                              p.nombrecuenta,
                              p.sucursal_detalle as sucursal_cuenta,
                              p.depto_nombre as depto_cuenta,
                              p.debe,
                              p.haber
                        from
                           activos.inventario i inner join
                           activos.vw_departamentos d on (i.departamento_id = d.id) inner join
                           (
                            --partida ingreso
                            select
                               i.id as activo_id,
                               p.numeropartida,
                               p.concepto,
                               p.tipo_partida,
                               p.fecha,
                               p.sucursal,
                               pd.codigocuenta,
                               c.nombre as nombrecuenta,
                               pd.sucursal as sucursal_detalle,
                               pd.depto,
                               d.descripcion as depto_nombre,
                               pdm.debe,
                               pdm.haber
                            from
                               activos.inventario i inner join
                               contabilidad.partida p on (i.partida_ingreso = p.numeropartida) inner join
                               contabilidad.partidadetalle pd on (p.numeropartida = pd.numeropartida) inner join
                               contabilidad.partidadetallesegunmoneda pdm on (pd.transaccion = pdm.transaccion and pdm.codigomoneda = '{1}') inner join
                               contabilidad.cuentas c on (pd.codigocuenta = c.codigocuenta) left outer join
                               contabilidad.departamentos d on (pd.depto = d.deptoid)
                            union
                            --Depreciaciones   
                            select 
                               i.id as activo_id,
                               p.numeropartida,
                               p.concepto,
                               p.tipo_partida,
                               p.fecha,
                               p.sucursal,
                               dc.cuenta as codigocuenta,
                               c.nombre as nombrecuenta,
                               dc.sucursal  as sucursal_detalle,
                               dc.departamento_id as depto,
                               d.descripcion as depto_nombre,
                               activos.sp_cambio(i.moneda_id, '{1}', dc.debe) as debe,
                               activos.sp_cambio(i.moneda_id, '{1}', dc.haber) as haber
                            from
                               activos.inventario i inner join
                               activos.depreciaciones_contabilidad dc on (i.id = dc.activo_id) inner join
                               activos.depreciaciones_contabilidad_batch dcb on (dc.batch_id = dcb.id) inner join
                               contabilidad.partida p on (dcb.numero_partida = p.numeropartida) inner join
                               contabilidad.cuentas c on (dc.cuenta = c.codigocuenta) left outer join
                               contabilidad.departamentos d on (dc.departamento_id = d.deptoid) 
                            union
                            --Egresos
                            select 
                               i.id as activo_id,
                               p.numeropartida,
                               p.concepto,
                               p.tipo_partida,
                               p.fecha,
                               p.sucursal,
                               pd.codigocuenta,
                               c.nombre as nombrecuenta,
                               pd.sucursal  as sucursal_detalle,
                               pd.depto,
                               d.descripcion as depto_nombre,
                               pdm.debe,
                               pdm.haber
                            from
                               activos.inventario i inner join
                               activos.egresos e on (i.id = e.activo_id) inner join
                               contabilidad.partida p on (e.partida_egreso = p.numeropartida) inner join
                               contabilidad.partidadetalle pd on (p.numeropartida = pd.numeropartida) inner join
                               contabilidad.partidadetallesegunmoneda pdm on (pd.transaccion = pdm.transaccion and pdm.codigomoneda = '{1}') inner join
                               contabilidad.cuentas c on (pd.codigocuenta = c.codigocuenta) left outer join
                               contabilidad.departamentos d on (pd.depto = d.deptoid) 
                            order by fecha   
                           ) p on (i.id = p.activo_id) inner join
                           activos.clases c on (i.clase_id = c.id) inner join
                           activos.modelos mo on (i.modelo_id = mo.id) inner join
                           activos.marcas m on (mo.marca_id = m.id) inner join
                           activos.ubicaciones u on (i.ubicacion_id = u.id) inner join
                           public.localidades suc on (i.sucursal = suc.sucursal)
                {0}
                order by i.sucursal, d.descripcion, c.nombre, i.codigo, p.numeropartida, p.fecha", (state.ToString() != "" ? " WHERE " + state.ToString() : ""), (_moneda == null ? null : _moneda.Replace("'", "''"))), cn);
            // The table is filled directly from the adapter's query and has the union's columns
            // plus the asset columns.
            DataTable _dt = new DataTable();

            _da.Fill(_dt);
            // An empty table rather than null is returned when no asset matches, since Fill adds
            // no rows.
            return _dt;
        }
    }
}

/*
 * Lists the depreciation records generated by depreciation batches, one row per record, next to
 * the asset's current values, all converted to a chosen currency. Run builds the whole SQL text
 * itself, including the caller's extra fields, the quote-doubled currency and the filter. It then
 * passes the finished query as state to TransactionReturner, whose callback InnerRun only executes
 * it. Rows are ordered by the batch month, then by the extra fields, then by asset code.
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
    /// Has no thread-static state; everything except Fields is local to Run.
    /// </summary>
    public class ReporteDepreciacionesGeneradasData
    {
        /// <summary>
        /// A shared static read by Run; it must be set to a non-null list beforehand.
        /// </summary>
        public static List<ReportField> Fields { get; set; }

        /// <summary>
        /// _moneda is a parameter here, and it fills every {moneda} placeholder.
        /// </summary>
        public static DataTable Run(PgSqlConnection cn, string where, string _moneda)
        {
            // Record values are converted from the fixed source code '1' instead of the asset's
            // moneda_id. The location and department come from the depreciation record.
            // dep_acumulada adds two separate conversions, so a null on either side makes the sum
            // null. Only the month of db.fecha is used, so records from the same month of
            // different years sort together.
            string _query = @"SELECT i.id,
						i.codigo,
						i.descripcion,
                        i.fecha_ingreso,
                        m.nombre as modelo,
                        ma.nombre as marca,
                        activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_adquisicion) as valor_adquisicion,
                        activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_residual) as valor_residual,
                        activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_anios) + activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_meses) as dep_acumulada,
                        activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_libros) as valor_libros,
						dep.numero,
						activos.sp_cambio('1', '{moneda}', dep.valor) as valor,
						activos.sp_cambio('1', '{moneda}', dep.depreciacion_acumulada)  as dep_acumulada_fecha, 
                        activos.sp_cambio('1', '{moneda}', dep.valor_libros)  as valor_libros_fecha, 
						DATE_PART('MONTH', db.fecha) AS mes,
						db.tipo
                        {fields}
					FROM
						activos.depreciacion_batch db inner join 
						activos.depreciaciones dep on (db.id = dep.batch_id) inner join 
						activos.inventario i on (dep.activo_id = i.id) inner join 
						activos.ubicaciones u on (dep.ubicacion_id = u.id) inner join
						public.localidades suc on (i.sucursal = suc.sucursal) inner join
						activos.vw_departamentos d on (dep.departamento_id = d.id) inner join
                        activos.modelos m on (i.modelo_id = m.id) inner join
                        activos.marcas ma on (m.marca_id = ma.id) inner join
                        public.ciudades ciu on suc.codigociudad = ciu.codigociudad join
	                    activos.clases c on i.clase_id = c.id
					WHERE
						i.id NOT IN (SELECT mejora_id FROM activos.inventario_mejoras )   
						{where}
						ORDER BY DATE_PART('MONTH', db.fecha), {order} i.codigo";

            StringBuilder _fields = new StringBuilder();
            StringBuilder _order = new StringBuilder();

            // Each field adds ",Campo" to the select list and "Order, " before i.codigo in the
            // ordering.
            foreach (ReportField _field in Fields)
            {
                _fields.Append(",");
                _fields.Append(_field.Campo);

                _order.Append(_field.Order);
                _order.Append(", ");
            }

            _query = _query.Replace("{fields}", _fields.ToString());
            _query = _query.Replace("{moneda}", _moneda == null ? null : _moneda.Replace("'", "''"));
            // A non-empty filter is joined with AND to the improvement exclusion.
            _query = _query.Replace("{where}", where != "" ? " AND " + where : "");
            _query = _query.Replace("{order}", _order.ToString());

            TransactionReturner runner = new TransactionReturner();
            // The finished SQL is passed as state; a result that is not a DataTable becomes null
            // through the "as" cast.
            return runner.Run(cn, _query, new TransactionReturner.RunTransaction(InnerRun)) as DataTable;
        }

        /// <summary>
        /// Método interno que se ejecuta transaccionalmente y que obtiene un DataTable con el resultado de la consulta.
        /// </summary>
        /// <param name="cn">Conexión utilizada</param>
        /// <param name="trans">Transaccion asociada</param>
        /// <param name="state">Consulta a ejecutar</param>
        /// <returns>DataTable con el resultado</returns>
        private static Object InnerRun(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {

            // state must hold the complete query, because ToString is used as the command text as
            // it is.
            var _da = new PgSqlDataAdapter(state.ToString(), cn);
            var _dt = new DataTable();

            _da.Fill(_dt);
            return _dt;
        }
    }


}

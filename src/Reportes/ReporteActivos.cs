/*
 * Builds and runs one SQL query that lists inventory assets with their amounts converted to a
 * requested currency, excluding assets registered as improvements of another asset. Each GetAll
 * overload first stores the currency, the value type and the extra report fields in thread-static
 * members, then calls TransactionReturner.Run with InnerGetAll as the callback and the filter as
 * state. InnerGetAll reads those members, fills the placeholders of the SQL template, and loads
 * the rows into a DataTable. GetAll must set the members before Run, because InnerGetAll takes
 * them from the members and not from its parameters.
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
    /// Clase para extraer la informacion de activos usada por el reporte reporteActivos
    /// </summary>
    public class ReporteActivos
    {
        /// <summary>
        /// Being [ThreadStatic], each thread has its own copy, so GetAll calls on different threads
        /// do not see each other's currency or value type. InnerGetAll reads whatever the current
        /// thread last stored.
        /// </summary>
        [ThreadStatic]
        private static string _moneda;
        [ThreadStatic]
        private static string _valores;

        /// <summary>
        /// Lista de campos a extraer
        /// </summary>
        [field: ThreadStatic]
        private static List<ReportField> Fields { get; set; }

        /// <summary>
        /// Unlike the other members this is not thread-static, so one value applies to every
        /// thread. When it is null the query has no LIMIT clause; otherwise its Cuenta becomes the
        /// row limit.
        /// </summary>
        public static ReportField Limite { get; set; }

        /// <summary>
        /// Extrae los activos que cumplen con un patron determinado
        /// </summary>
        /// <param name="cn">Conexión a ser utilizada</param>
        /// <param name="where">Patron de búsqueda</param>
        /// <param name="moneda">Moneda en que se expresan los valores</param>
        /// <param name="_fields">Campos adicionales a extraer</param>
        /// <param name="valores">tipo de valor para consultar,</param>
        /// <returns>DataTable con los activos encontrados.</returns>
        public static DataTable GetAll(PgSqlConnection cn, string where, string moneda, List<ReportField> _fields, string valores)
        {
            // These three assignments must come before Run, since InnerGetAll builds the query
            // only from these members. A null _fields list makes the foreach in InnerGetAll throw.
            _moneda = moneda;
            Fields = _fields;
            _valores = valores;

            TransactionReturner runner = new TransactionReturner();
            // The filter is passed as Run's state argument. The "as" cast returns null instead of
            // throwing when the result is not a DataTable.
            return runner.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
        }

        /// <summary>
        /// Uses the currency code "1", no extra fields and the "Libros" value type. The empty list
        /// keeps the field loop in InnerGetAll from failing on a null list.
        /// </summary>
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            _moneda = "1";
            Fields = new List<ReportField>();
            _valores = "Libros";

            TransactionReturner runner = new TransactionReturner();
            return runner.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
        }


        /// <summary>
        /// Método interno que se ejecuta transaccionalmente y que obtiene un DataTable con los datos de los activos.
        /// </summary>
        /// <param name="cn">Conexión utilizada</param>
        /// <param name="trans">Transaccion asociada</param>
        /// <param name="state">Patron de búsqueda</param>
        /// <returns>DataTable con el resultado</returns>
        protected static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            // Assets need a model, brand, department, branch, city, class and currency row to
            // appear, because those are inner joins; a missing location or supplier only leaves
            // its name null. Supplier codes are compared after trimming both sides. The value type
            // picks the valor_libros column: "Libros" gives book value, "Mercado" gives market
            // value, and anything else gives the larger of the two. For example, book 800 and
            // market 950 gives 950; if either value is null the comparison is not true, so market
            // value is used. depreciacion_acumulada coalesces nulls but depreciacion_acum does
            // not, so years 500 and months null give 500 and null.
            string _query = @"SELECT		i.id, 
								                i.codigo,
								                i.descripcion,
								                i.serie,
								                i.fecha_ingreso,
								                activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_adquisicion) as valor_adquisicion,
								                activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_residual) as valor_residual,
								                i.depreciable,
								                i.asignado_a,
								                i.responsable,
								                case when '{valor}' = 'Libros' then
                                                    activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_libros)
                                                when '{valor}' = 'Mercado' then
                                                    activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_mercado)
                                                else
                                                    case when i.valor_libros > i.valor_mercado then
                                                        activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_libros)
                                                    else
                                                        activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_mercado)
                                                    end
                                                end as valor_libros,
								                activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_anios) as depreciacion_acum_anios,
								                activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_meses) as depreciacion_acum_meses,
								                activos.sp_cambio(i.moneda_id, '{moneda}', COALESCE(i.depreciacion_acum_anios, 0) + COALESCE(i.depreciacion_acum_meses, 0)) AS depreciacion_acumulada,
                                                activos.sp_cambio(i.moneda_id, '{moneda}', i.valor_adquisicion - i.valor_residual) as valor_depreciar,
                                                activos.sp_cambio(i.moneda_id, '{moneda}', i.depreciacion_acum_anios + i.depreciacion_acum_meses) as depreciacion_acum,		m.nombre as modelo_nombre,
								                ma.nombre as marca_nombre,
								                p.nombre as proveedor_nombre,
								                u.nombre as ubicacion_nombre,
                                                mo.descripcion as moneda_nombre,
                                                c.nombre as categoria_nombre
                                                {fields}
							                    FROM activos.inventario i inner join
									                    activos.modelos m on (i.modelo_id = m.id) inner join
									                    activos.marcas ma on (m.marca_id = ma.id) left outer join
									                    activos.ubicaciones u on (i.ubicacion_id = u.id) inner join
									                    activos.vw_departamentos d on (i.departamento_id = d.id) left outer join
									                    public.proveedores p on (trim(i.proveedor_id) = trim(p.codigoproveedor)) inner join
									                    public.localidades suc on (i.sucursal = suc.sucursal) inner join
									                    public.ciudades ciu on (suc.codigociudad = ciu.codigociudad) inner join
                                                        activos.clases c on (i.clase_id = c.id) inner join
                                                        contabilidad.monedas mo on (i.moneda_id = mo.codigomoneda) 
							                    WHERE
                                                    i.id NOT IN (SELECT mejora_id FROM activos.inventario_mejoras )  
                                                    {where}
							                    ORDER BY {order} codigo
                                        {limite}";

            // _fields gets a leading comma for each selected expression, and _order gets a
            // trailing ", " for each entry, so the template's "ORDER BY {order} codigo" always
            // ends with codigo.
            StringBuilder _fields = new StringBuilder();
            StringBuilder _order = new StringBuilder();

            foreach (ReportField _field in Fields)
            {
                // The query already selects ubicacion_nombre and categoria_nombre, so fields with
                // those Order names only affect sorting. Fields with an empty Campo are also left
                // out of the select list.
                if (_field.Order != "ubicacion_nombre" && _field.Order != "categoria_nombre")
                {
                    if (_field.Campo != "")
                    {
                        _fields.Append(",");
                        _fields.Append(_field.Campo);
                    }
                }

                // Every field adds to the ordering, including skipped ones. For example, Orders
                // "ubicacion_nombre" and "d.descripcion" produce "ORDER BY ubicacion_nombre,
                // d.descripcion, codigo".
                _order.Append(_field.Order);
                _order.Append(", ");
            }

            _query = _query.Replace("{fields}", _fields.ToString());
            // Single quotes are doubled so the code stays inside the quoted literal it replaces. A
            // null currency removes the placeholder and leaves the literal empty.
            _query = _query.Replace("{moneda}", _moneda == null ? null : _moneda.Replace("'", "''"));
            // A non-empty filter is joined with AND after the improvement exclusion. A null state
            // throws when ToString is called on it.
            _query = _query.Replace("{where}", state.ToString() != "" ? " AND " + state.ToString() : "");
            _query = _query.Replace("{order}", _order.ToString());
            // Limite is read at run time, so a value set by any thread applies to this query.
            _query = _query.Replace("{limite}", Limite != null ? "LIMIT "+ Limite.Cuenta.ToString() : "");
            // Replaces every {valor} in the CASE expression with the same quote-doubled value
            // type.
            _query = _query.Replace("{valor}", _valores == null ? null : _valores.Replace("'", "''"));

            var _da = new PgSqlDataAdapter(_query, cn);
            var _dt = new DataTable();

            // Fill opens and runs the query on cn. The rows come back in the ORDER BY built above.
            _da.Fill(_dt);

            return _dt;

        }
    }
}

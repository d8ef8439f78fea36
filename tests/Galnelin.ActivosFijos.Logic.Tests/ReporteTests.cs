/*
 * Runs each report class on assets, bookings, egresses, counts and transfers that the library
 * itself stores, and checks totals, joined names and currency conversion. Currency "1" gives
 * amounts as stored. For assets stored in currency 1, currency "2" gives a twenty-fifth of them,
 * so 2500 becomes 100. Several reports take their grouping fields from static properties that each
 * test sets before calling, and ReporteActivos takes its row limit the same way. Tests in this
 * assembly run one at a time, so no other test is running while these are set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Depreciacion;
using Galnelin.ActivosFijos.Logic.Process;
using Galnelin.ActivosFijos.Logic.Reportes;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>Jobs 27 to 36: the reports, each on data the library made.</summary>
    public class ReporteTests : Db
    {
        /// <summary>
        /// Builds report fields from bare names. Their columns, groups and titles come from
        /// ReportField itself.
        /// </summary>
        private static List<ReportField> Campos(params string[] nombres)
        {
            return nombres.Select(n => new ReportField { Field = n }).ToList();
        }

        /// <summary>
        /// Reads one column of every row as a decimal, in table order.
        /// </summary>
        private static decimal[] Columna(DataTable dt, string columna)
        {
            return dt.AsEnumerable().Select(r => Convert.ToDecimal(r[columna])).ToArray();
        }

        /// <summary>
        /// Stores a sale egress at the asset's current book value with a price of 500, posts its
        /// accounting entry, and reloads it so that Partida holds the entry number. Each call
        /// inserts another egress type with the same name.
        /// </summary>
        private static Egreso Egresar(Datos datos, Activo activo, DateTime fecha)
        {
            var tipo = new TipoEgreso(datos.Cn) { Nombre = "Venta", CuentaDebe = "1201", CuentaDebe1 = "5201", CuentaHaber = "1101", OperacionSql = OperacionSql.Insert };
            tipo.Persist();
            var egreso = new Egreso(datos.Cn, "operador")
            {
                IdActivo = activo.Id, IdTipoEgreso = tipo.Id, Codigo = Unique("EG"), Fecha = fecha, Beneficiario = "Comprador",
                PrecioVenta = 500, ValorLibros = activo.ValorLibros, Observaciones = ""
            };
            egreso.Execute();
            egreso.GenerarTransaccionContable();
            egreso.Load(egreso.Id);
            return egreso;
        }

        [Fact]
        public void ReporteActivosValueKindsCurrencyAndLimit()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 2500, new DateTime(2037, 1, 10));
            Activo a2 = datos.Activo(2, 1000, new DateTime(2037, 1, 10));
            a2.ValorMercado = 3000;
            a2.OperacionSql = OperacionSql.Update;
            a2.Persist();
            string where = "i.clase_id = " + datos.Clase.Id;
            List<ReportField> campos = Campos(ReportField.ReportFieldsArray());

            // With currency 2 and nothing depreciated yet, acquisition and book value match: 2500
            // / 25 = 100 and 1000 / 25 = 40.
            DataTable libros = ReporteActivos.GetAll(cn, where, "2", campos, "Libros");
            Assert.Equal(new[] { 100m, 40m }, Columna(libros, "valor_adquisicion"));
            Assert.Equal(new[] { 100m, 40m }, Columna(libros, "valor_libros"));
            Assert.Equal(("Tegucigalpa", "Honduras", "Administracion", "Oficina central"),
                (libros.Rows[0]["ciudad_nombre"], libros.Rows[0]["pais"], libros.Rows[0]["departamento_nombre"], libros.Rows[0]["sucursal_nombre"]));
            // Mercado reports the market value. Datos sets it to half the purchase value, so 1250
            // / 25 = 50, and asset 2's updated 3000 / 25 = 120. Mayor takes the larger of book and
            // market value per asset, giving 100 and 120.
            Assert.Equal(new[] { 50m, 120m }, Columna(ReporteActivos.GetAll(cn, where, "2", campos, "Mercado"), "valor_libros"));
            Assert.Equal(new[] { 100m, 120m }, Columna(ReporteActivos.GetAll(cn, where, "2", campos, "Mayor"), "valor_libros"));

            // Limite is static. A Cuenta of 1 cuts the result to one row, and the finally block
            // resets it so later reports aren't capped.
            ReporteActivos.Limite = new ReportField { Field = "limite", Cuenta = 1 };
            try
            {
                Assert.Single(ReporteActivos.GetAll(cn, where, "1", campos, "Mercado").Rows);
            }
            finally
            {
                ReporteActivos.Limite = null;
            }

            // The overload that takes only a filter gives stored amounts and none of the joined
            // location columns.
            DataTable simple = ReporteActivos.GetAll(cn, where);
            Assert.Equal(new[] { 2500m, 1000m }, Columna(simple, "valor_adquisicion"));
            Assert.Equal(new[] { 2500m, 1000m }, Columna(simple, "valor_libros"));
            Assert.False(simple.Columns.Contains("ciudad_nombre"));
        }

        [Fact]
        public void ReporteContableShowsDepreciationAndEgressEntries()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, new DateTime(2038, 1, 10));
            // Month 1 books 100, and reloading the asset gives the egress a book value of 1100.
            new GenerarDepreciacion(cn, "contador").Execute(1, 2038);
            activo.Load(activo.Id);
            Egreso egreso = Egresar(datos, activo, new DateTime(2038, 2, 5));

            DataTable dt = ReporteContableActivos.GetData(cn, "i.id = " + activo.Id, "1");
            var lineas = dt.AsEnumerable().Select(r => (r["codigocuenta"].ToString(), Convert.ToDecimal(r["debe"]), Convert.ToDecimal(r["haber"]))).OrderBy(l => l).ToArray();
            // In sorted order, the depreciation entry debits 5101 and credits 1201 for 100. The
            // egress debits 1201 for the 100 accumulated and 5201 for the 1100 book value, and
            // credits 1101 for the 1200 cost, so its three lines balance at 1200.
            Assert.Equal(new[] { ("1101", 0m, 1200m), ("1201", 0m, 100m), ("1201", 100m, 0m), ("5101", 100m, 0m), ("5201", 1100m, 0m) }, lineas);
            Assert.Equal(3, dt.AsEnumerable().Count(r => Convert.ToInt32(r["numeropartida"]) == egreso.Partida));
            Assert.Equal("Gasto por depreciacion", dt.AsEnumerable().First(r => r["codigocuenta"].ToString() == "5101")["nombrecuenta"]);
            // In currency 2 the debits 100 + 100 + 1100 = 1300 become 52.
            Assert.Equal(52m, Columna(ReporteContableActivos.GetData(cn, "i.id = " + activo.Id, "2"), "debe").Sum());
        }

        [Fact]
        public void ReporteDepreciacionesDetalladoToToday()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2039, 1, 10));
            Activo baja = datos.Activo(2, 1200, new DateTime(2039, 1, 10));
            new GenerarDepreciacion(cn, "contador").Execute(1, 2039);
            baja.Load(baja.Id);
            // Asset 2 is marked Baja after its month 1 booking.
            baja.Estado = "Baja";
            baja.OperacionSql = OperacionSql.Update;
            baja.Persist();

            // Fields is static and stays set until another test assigns it.
            ReporteDepreciacionesDetallado.Fields = Campos("departamento");
            DataTable dt = ReporteDepreciacionesDetallado.GetData(cn, "i.clase_id = " + datos.Clase.Id, "1");
            DateTime hoy = DateTime.Today;
            // The report depreciates the active asset up to today, prorated by day; on day 15 of a
            // 30-day month that is 100 / 30 × 15 = 50. The inactive asset gets 0 for the current
            // month but keeps its booked 100, so its total stays 100 and its book value 1100.
            decimal parte = Math.Round(100m / DateTime.DaysInMonth(hoy.Year, hoy.Month) * hoy.Day, 2);
            Assert.Equal(new[] { parte, 0m }, Columna(dt, "depreciacion_mes_actual").Select(v => Math.Round(v, 2)));
            Assert.Equal(new[] { 100m + parte, 100m }, Columna(dt, "depreciacion_total").Select(v => Math.Round(v, 2)));
            Assert.Equal(new[] { 1100m - parte, 1100m }, Columna(dt, "valor_libros").Select(v => Math.Round(v, 2)));
            Assert.Equal("Administracion", dt.Rows[0]["departamento_nombre"]);
            // The 100 accumulated shows as 4 in currency 2, and as 100 when no currency is passed.
            Assert.Equal(new[] { 4m, 4m }, Columna(ReporteDepreciacionesDetallado.GetData(cn, "i.clase_id = " + datos.Clase.Id, "2"), "depreciacion_acum_meses"));
            Assert.Equal(new[] { 100m, 100m }, Columna(ReporteDepreciacionesDetallado.GetData(cn, "i.clase_id = " + datos.Clase.Id), "depreciacion_acum_meses"));
        }

        [Fact]
        public void ReporteDepreciacionesResumidoGroupsByTheChosenFields()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2040, 1, 10));
            datos.Activo(2, 2200, new DateTime(2040, 1, 10));
            Activo otro = datos.Activo(3, 1200, new DateTime(2040, 1, 10));
            otro.IdDepartamento = 2;
            otro.OperacionSql = OperacionSql.Update;
            otro.Persist();
            string where = "i.clase_id = " + datos.Clase.Id;

            ReporteDepreciacionesResumido.Fields = Campos("departamento");
            // Grouped by department in currency 2, department 1 holds 1200 + 2200 = 3400, shown as
            // 136, and department 2 holds 1200, shown as 48.
            DataTable porDepartamento = ReporteDepreciacionesResumido.GetData(cn, where, "2");
            Assert.Equal(new object[] { "Administracion", "Contabilidad" }, porDepartamento.AsEnumerable().Select(r => r["departamento_nombre"]));
            Assert.Equal(new[] { 136m, 48m }, Columna(porDepartamento, "valor_adquisicion"));

            // With no fields, everything collapses into one row of 1200 + 2200 + 1200 = 4600 at
            // stored value.
            ReporteDepreciacionesResumido.Fields = Campos();
            Assert.Equal(new[] { 4600m }, Columna(ReporteDepreciacionesResumido.GetData(cn, where), "valor_adquisicion"));
        }

        [Fact]
        public void ReporteDepreciacionesGeneradasRun()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2041, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2041, 1, 10));
            // Asset 2 is switched to currency 2, so the report leaves its amounts unconverted.
            a2.IdMoneda = 2;
            a2.OperacionSql = OperacionSql.Update;
            a2.Persist();
            var generar = new GenerarDepreciacion(cn, "contador");
            generar.Execute(1, 2041);
            generar.Execute(2, 2041);

            ReporteDepreciacionesGeneradasData.Fields = Campos("sucursal");
            DataTable dt = ReporteDepreciacionesGeneradasData.Run(cn, "i.clase_id = " + datos.Clase.Id, "2");
            // Rows come month by month. Asset 1 books 100, shown as 4, and asset 2 books 200 as
            // is. Book values after month 1 are 1100, shown as 44, and 2000; after month 2 they
            // are 1000, shown as 40, and 1800.
            Assert.Equal(new[] { 4m, 200m, 4m, 200m }, Columna(dt, "valor"));
            Assert.Equal(new[] { 1, 1, 2, 2 }, dt.AsEnumerable().Select(r => Convert.ToInt32(r["mes"])));
            Assert.Equal(new[] { 44m, 2000m, 40m, 1800m }, Columna(dt, "valor_libros_fecha"));
            Assert.All(dt.AsEnumerable(), r => Assert.Equal(("Mensual", "Oficina central"), (r["tipo"], r["sucursal_nombre"])));
        }

        [Fact]
        public void ReporteEgresosListadoInACurrency()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Egreso egreso = Egresar(datos, datos.Activo(1, 1200, new DateTime(2042, 1, 10)), new DateTime(2042, 3, 1));

            // In currency 2 the price of 500 and the cost of 1200 show as 20 and 48. An empty
            // currency gives the price as stored.
            DataRow fila = Assert.Single(ReporteEgresosListado.GetData(cn, "e.id = " + egreso.Id, "2").AsEnumerable());
            Assert.Equal((20m, 48m, "Venta", datos.Codigo(1), egreso.Partida), (fila["precio_venta"], fila["valor_adquisicion"], fila["nombre_egreso"], fila["codigo_activo"], fila["partida_egreso"]));
            Assert.Equal(500m, ReporteEgresosListado.GetData(cn, "e.id = " + egreso.Id, "").Rows[0]["precio_venta"]);
        }

        [Fact]
        public void ReporteTomaInventarioAndDifferences()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2026, 1, 10));
            Activo perdido = datos.Activo(2, 2200, new DateTime(2026, 1, 10));
            TomaInventario toma = InventarioTests.Toma(datos);
            // Only the asset that isn't lost is marked found.
            TomaInventarioDetalle hallado = toma.Detalle.Single(d => d.ActivoId != perdido.Id);
            hallado.Encontrado = true;
            hallado.OperacionSql = OperacionSql.Update;
            hallado.Persist();

            DataTable dt = ReporteTomaInventario.GetData(cn, toma.Id);
            Assert.Equal(new[] { datos.Codigo(2), datos.Codigo(1) }, dt.AsEnumerable().Select(r => r["codigo_activo"]));
            // The responsible person is shown as the employee code, " - " and the name. An unknown
            // code leaves the name part empty.
            Assert.Equal("E001 - Ana Maria Lopez Diaz", dt.Rows[0]["nombre_responsable"]);
            TomaInventario sinEmpleado = InventarioTests.Toma(datos);
            sinEmpleado.Responsable = "E999";
            sinEmpleado.OperacionSql = OperacionSql.Update;
            sinEmpleado.Persist();
            Assert.Equal("E999 - ", ReporteTomaInventario.GetData(cn, sinEmpleado.Id).Rows[0]["nombre_responsable"]);

            // Passing true lists the found lines and false lists the missing ones. The found asset
            // shows 1200 in currency 1, and the lost 2200 asset shows 88 in currency 2.
            DataRow encontrado = Assert.Single(ReporteTomaInventarioDiferencias.GetData(cn, toma.Id, "1", true).AsEnumerable());
            Assert.Equal((datos.Codigo(1), 1200m), (encontrado["codigo"], encontrado["valor_libros"]));
            DataRow faltante = Assert.Single(ReporteTomaInventarioDiferencias.GetData(cn, toma.Id, "2", false).AsEnumerable());
            Assert.Equal((datos.Codigo(2), 88m), (faltante["codigo"], faltante["valor_libros"]));
        }

        [Fact]
        public void ReporteTransferenciaInTheRequestedCurrency()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 2500, new DateTime(2043, 1, 10));
            Transferencia transferencia = MovimientoTests.Transferencia(cn, datos, new DateTime(2043, 2, 1), activo);
            transferencia.Execute();

            // Nothing has been depreciated, so in currency 2 both the acquisition value and the
            // book value of 2500 show as 100. Currency 1 gives the stored 2500.
            DataRow fila = Assert.Single(ReporteTransferencia.GetData(cn, transferencia.Id, "2").AsEnumerable());
            Assert.Equal((100m, 100m, "Juan Carlos Perez Mejia", datos.Ubicacion.Nombre, "Operaciones"),
                (fila["valor_adquisicion"], fila["valor_libros"], fila["responsable_destino"], fila["ubicacion_nombre_origen"], fila["departamento_destino"]));
            Assert.Equal(2500m, ReporteTransferencia.GetData(cn, transferencia.Id, "1").Rows[0]["valor_adquisicion"]);
        }

        [Fact]
        public void ReportFieldsServeEveryReport()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2044, 1, 10));
            string[] nombres = ReportField.ReportFieldsArray();
            // ReportFieldsTable lists the same names, in the same order, as ReportFieldsArray.
            Assert.Equal(nombres, ReportField.ReportFieldsTable().AsEnumerable().Select(r => r["field"]));
            Assert.Equal(("d.descripcion", "departamento_nombre", "Departamento:"),
                (new ReportField { Field = "departamento" }.Grupo, new ReportField { Field = "departamento" }.Order, new ReportField { Field = "departamento" }.Titulo));

            // Each field on its own must group the single asset into one row of 1200 and add the
            // column named by the field's Order.
            foreach (string nombre in nombres)
            {
                var campo = new ReportField { Field = nombre };
                ReporteDepreciacionesResumido.Fields = new List<ReportField> { campo };
                DataTable dt = ReporteDepreciacionesResumido.GetData(cn, "i.clase_id = " + datos.Clase.Id, "1");
                Assert.Equal(1200m, Assert.Single(dt.AsEnumerable())["valor_adquisicion"]);
                Assert.True(dt.Columns.Contains(campo.Order), nombre);
            }
        }
    }
}

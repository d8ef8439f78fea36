/*
 * Checks depreciation generation against a live database. Each test builds its rows through Datos,
 * runs GenerarDepreciacion for one month or for a date range, and then reads back the latest
 * batch, a month's bookings, the log and the reloaded assets. With Datos's residual of 200 over
 * ten months, an asset worth 1200 books (1200 − 200) / 10 = 100 a month and one worth 2200 books
 * 200. Each test passes one connection to every library object it makes, and Db closes it
 * afterwards.
 */
using System;
using System.Data;
using System.Linq;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Depreciacion;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>
    /// Jobs 19 to 21: generation books what the estimated table holds for each month. Each test uses a
    /// year of its own, so other tests' assets have nothing to book in it.
    /// </summary>
    public class DepreciacionTests : Db
    {
        /// <summary>
        /// Keeps only the rows of the given assets, so bookings made by other tests are ignored.
        /// Values come back in the table's own row order, not in the order the assets are passed.
        /// </summary>
        private static decimal[] Valores(DataTable dt, params Activo[] activos)
        {
            return dt.AsEnumerable().Where(r => activos.Any(a => a.Id == Convert.ToInt32(r["activo_id"])))
                     .Select(r => Convert.ToDecimal(r["valor"])).ToArray();
        }

        [Fact]
        public void MonthlyGenerationBooksEachMonthOnce()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2031, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2031, 1, 10));
            var generar = new GenerarDepreciacion(cn, "contador");

            // Execute returns the batch id. LoadDepreciacion with no arguments reads the rows of
            // the run just made, which is why every row must carry that id.
            int batch = generar.Execute(3, 2031);
            DataTable lote = generar.LoadDepreciacion();
            Assert.All(lote.AsEnumerable(), r => Assert.Equal(batch, r["batch_id"]));
            Assert.Equal(new[] { 100m, 200m }, Valores(lote, a1, a2));
            Assert.Equal(new[] { datos.Codigo(1), datos.Codigo(2) }, lote.AsEnumerable().Select(r => r["codigo"]).Take(2));
            Assert.Equal(new[] { 100m, 200m }, Valores(generar.LoadDepreciacion(3, 2031), a1, a2));
            Assert.Contains("contador", generar.LoadLog(3, 2031));
            // A period that was never generated gives an empty log rather than null.
            Assert.Equal("", generar.LoadLog(3, 1999));

            var cargado = new Activo(cn);
            cargado.Load(a2.Id);
            // After one month of 200, the 2200 asset has 200 accumulated and a book value of 2200
            // − 200 = 2000.
            Assert.Equal((200m, 2000m, 200m), (cargado.DepreciacionAcumuladaMeses, cargado.ValorLibros, cargado.DepreciacionMes));
            Assert.True(datos.Metodo.IsDepreciationUsed(cn, null, a2.Id));

            // A second run for the same month books nothing. Its batch is empty, the month still
            // holds one booking per asset, and the book value stays at 2000.
            generar.Execute(3, 2031);
            Assert.Empty(generar.LoadDepreciacion().Rows);
            Assert.Equal(new[] { 100m, 200m }, Valores(generar.LoadDepreciacion(3, 2031), a1, a2));
            cargado.Load(a2.Id);
            Assert.Equal(2000m, cargado.ValorLibros);
        }

        [Fact]
        public void MonthlyGenerationSkipsInactiveAndNonDepreciableAssets()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, new DateTime(2046, 1, 10));
            Activo baja = datos.Activo(2, 1200, new DateTime(2046, 1, 10));
            Activo terreno = datos.Activo(3, 1200, new DateTime(2046, 1, 10));
            // A sold status and a non-depreciable asset with zero months are written back by
            // update, so generation must leave both out and book only the 100 of the active asset.
            baja.Estado = "Vendido";
            terreno.Depreciable = false;
            terreno.MesesDepreciables = 0;
            foreach (Activo cambio in new[] { baja, terreno })
            {
                cambio.OperacionSql = OperacionSql.Update;
                cambio.Persist();
            }

            var generar = new GenerarDepreciacion(cn, "contador");
            generar.Execute(1, 2046);
            Assert.Equal(new[] { 100m }, Valores(generar.LoadDepreciacion(), activo, baja, terreno));
            // Asking for the non-depreciable asset alone by its code, over one month, yields an
            // empty batch too.
            generar.Execute(datos.Codigo(3), new DateTime(2046, 2, 1), new DateTime(2046, 2, 28));
            Assert.Empty(generar.LoadDepreciacion().Rows);
        }

        [Fact]
        public void DateRangeGenerationForOneAssetOrAll()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2032, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2032, 1, 10));
            Activo a3 = datos.Activo(3, 1000, new DateTime(2032, 1, 10), 3);
            var generar = new GenerarDepreciacion(cn, "contador");

            // Given an asset code, only that asset is generated. The latest batch holds just the
            // last month's row, numbered 3, and each of the three months holds 100 for asset 1 and
            // nothing for asset 2.
            generar.Execute(datos.Codigo(1), new DateTime(2032, 1, 1), new DateTime(2032, 3, 31));
            Assert.Equal(a1.Id, generar.Activo.Id);
            DataRow marzo = Assert.Single(generar.LoadDepreciacion().AsEnumerable());
            Assert.Equal((3, 100m, "Mensual"), (Convert.ToInt32(marzo["numero"]), Convert.ToDecimal(marzo["valor"]), marzo["tipo"]));
            Assert.Equal(new[] { 100m, 100m, 100m }, new[] { 1, 2, 3 }.SelectMany(m => Valores(generar.LoadDepreciacion(m, 2032), a1, a2)));

            // A code that no asset has leaves Activo null and generates every asset over four
            // months. The fourth month's batch holds 100 and 200, and the three-month asset has
            // nothing left to book.
            generar.Execute(datos.Codigo(9), new DateTime(2032, 1, 1), new DateTime(2032, 4, 30));
            Assert.Null(generar.Activo);
            Assert.Equal(new[] { 100m, 200m }, Valores(generar.LoadDepreciacion(), a1, a2, a3));
            // The three-month asset spreads 1000 − 200 = 800 as 266.67, 266.67 and a last month of
            // 266.66. The total is exactly 800, so the book value ends at the residual of 200.
            Assert.Equal(new[] { 266.67m, 266.67m, 266.66m }, new[] { 1, 2, 3 }.SelectMany(m => Valores(generar.LoadDepreciacion(m, 2032), a3)));
            a3.Load(a3.Id);
            Assert.Equal((800m, 200m), (a3.DepreciacionAcumuladaMeses, a3.ValorLibros));
        }

        [Fact]
        public void GeneratedListingAndSummary()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            datos.Activo(1, 1200, new DateTime(2033, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2033, 1, 10));
            // Moving asset 2 to department 2 gives the listing and the summary two departments.
            a2.IdDepartamento = 2;
            a2.OperacionSql = OperacionSql.Update;
            a2.Persist();
            int batch = new GenerarDepreciacion(cn, "contador").Execute(1, 2033);

            // Both queries take a raw filter on the db alias of the batch. Every booked row gets
            // an accounting entry number above zero.
            DataTable listado = DepreciacionGenerada.GetAll(cn, "db.id = " + batch);
            Assert.Equal(2, listado.Rows.Count);
            Assert.All(listado.AsEnumerable(), r => Assert.True(Convert.ToInt32(r["numero_partida"]) > 0));
            Assert.Equal(new[] { "Administracion", "Contabilidad" }, listado.AsEnumerable().Select(r => r["departamento"]).OrderBy(d => d));

            DataTable resumen = DepreciacionGenerada.GetResumen(cn, "db.id = " + batch);
            // The summary sums per department and branch: 100 for department 1 and 200 for
            // department 2, both in branch 001.
            Assert.Equal(new[] { (1, 100m), (2, 200m) },
                resumen.AsEnumerable().Select(r => (Convert.ToInt32(r["departamento_id"]), Convert.ToDecimal(r["valor"]))).OrderBy(v => v.Item1));
            Assert.All(resumen.AsEnumerable(), r => Assert.Equal("001", r["sucursal"]));
        }
    }
}

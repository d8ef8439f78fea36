/*
 * Exercises the asset side against a live database: depreciation methods and their simulated
 * schedules, the asset record with its purchase documents, class fields and improvements, notes,
 * and the estimated-depreciation table per asset and per token. Each test opens its connection
 * through Connect, and most build their asset through Datos, whose Activo call yields a persisted
 * asset that already has a ten-month estimated table. Most tests run the same cycle: insert, load,
 * change with an update operation, list with a raw SQL filter through GetAll, Remove, and a final
 * Load that must return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Depreciacion;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>Jobs 11 to 18: methods, the asset register, its documents and the estimated table.</summary>
    public class ActivoTests : Db
    {
        /// <summary>
        /// Mid-January 2026, the entry date most assets here get; MesesPorDepreciar below counts
        /// from it.
        /// </summary>
        private static readonly DateTime Enero = new DateTime(2026, 1, 15);

        [Fact]
        public void TipoDepreciacionCrudAndSimulation()
        {
            var cn = Connect();
            var tipo = new TipoDepreciacion(cn) { Nombre = Unique("Lineal"), StoredProcedure = "SP_DEPRECIACION_LINEAL", OperacionSql = OperacionSql.INSERTAR };
            Assert.True(tipo.Persist());
            tipo.Nombre += "b";
            tipo.OperacionSql = OperacionSql.MODIFICAR;
            Assert.True(tipo.Persist());
            var cargado = new TipoDepreciacion(cn);
            // A fresh object loaded by Id must show the renamed value, so the update reached the
            // row and not only the object.
            Assert.True(cargado.Load(tipo.Id));
            Assert.Equal(tipo.Nombre, cargado.Nombre);
            Assert.Single(TipoDepreciacion.GetAll(cn, "id = " + tipo.Id).Rows);

            // The expected 90 is (1200 − 100 − 200) / 10: the price less 100 already depreciated
            // and a 200 residual, spread over 10 months, one row per month.
            DataTable meses = cargado.SimularDepreciacion(1200, 10, 100, 200, new DateTime(2026, 1, 31));
            Assert.Equal(10, meses.Rows.Count);
            Assert.Equal(90m, meses.Rows[0]["valor"]);
            // Starting on January 31, the second row falls on February 28, so each row is dated at
            // the end of its month rather than on a day that February lacks.
            Assert.Equal(new DateTime(2026, 2, 28), meses.Rows[1]["fecha"]);
            // numero counts months from 1, so the tenth row carries 10.
            Assert.Equal(10, meses.Rows[9]["numero"]);
            // Zero months gives an empty table, not null or an error.
            Assert.Empty(cargado.SimularDepreciacion(1000, 0, 0, 0, Enero).Rows);
            // Repeated under es-ES, whose decimal separator is a comma: 1200.5 must still give
            // exactly (1200.5 − 300) / 10 = 90.05.
            EnCultura("es-ES", () => Assert.Equal(90.05m, cargado.SimularDepreciacion(1200.5m, 10, 100, 200, Enero).Rows[0]["valor"]));

            // Remove deletes the row, so a later Load by that Id returns false rather than
            // throwing.
            Assert.True(cargado.Remove());
            Assert.False(new TipoDepreciacion(cn).Load(tipo.Id));
        }

        [Fact]
        public void ActivoRegister()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            // The document has no ActivoId; it is handed to datos.Activo inside the list and must
            // come back attached to the new asset.
            var compra = new ActivoCompra(cn)
            {
                Descripcion = "Compra", Tipo = "Factura", NumeroFactura = "F-1", NumeroCheque = "5001", NumeroCuenta = "100-200-300",
                CodigoBanco = 1, OperacionSql = OperacionSql.ADD
            };
            Activo activo = datos.Activo(1, 2500, Enero, 10, new List<ActivoCompra> { compra });

            // beneficiario was never set on this object, so the expected name comes from the
            // database.
            DataRow documento = Assert.Single(ActivoCompra.GetAll(cn, "c.activo_id = " + activo.Id).AsEnumerable());
            Assert.Equal("Distribuidora Central", documento["beneficiario"]);
            // Gris is a class-field value the asset got from datos.Activo; the filter narrows the
            // fields to the asset's class through alias cc.
            Assert.Equal("Gris", Assert.Single(ActivoCampo.GetAll(cn, activo.Id, "cc.clase_id = " + datos.Clase.Id).AsEnumerable())["valor"]);
            // Ten rows for the ten months given to datos.Activo; 230 equals (2500 − 200) / 10, the
            // straight-line amount with a residual of 200.
            DataTable tabla = datos.Metodo.GetDepreciacionByActivo(activo.Id);
            Assert.Equal(10, tabla.Rows.Count);
            Assert.Equal(230m, tabla.Rows[0]["valor"]);

            var porCodigo = new Activo(cn);
            // Load has a string overload that finds an asset by its code and an int overload that
            // uses the Id; both must reach the same row.
            Assert.True(porCodigo.Load(datos.Codigo(1)));
            Assert.Equal(activo.Id, porCodigo.Id);
            // An unused code makes Load return false instead of throwing.
            Assert.False(new Activo(cn).Load(datos.Codigo(999)));
            var porId = new Activo(cn);
            Assert.True(porId.Load(activo.Id));
            // A new asset starts with Estado Activo, branch 001 and a book value equal to its 2500
            // cost.
            Assert.Equal((2500m, "Activo", "001"), (porId.ValorLibros, porId.Estado, porId.Sucursal));

            // An apostrophe in the text and a decimal market value, saved once under es-ES and
            // once in the current culture, check that neither quoting nor the decimal comma breaks
            // the update.
            porId.Descripcion = "Laptop d'oficina";
            // A location of -1 is accepted and still reads -1 after the code change below.
            porId.IdUbicacion = -1;
            porId.ValorMercado = 1250.5m;
            porId.OperacionSql = OperacionSql.Update;
            EnCultura("es-ES", () => Assert.True(porId.Persist()));
            Assert.True(porId.Persist());
            // With "2" as the third argument the amounts are not the stored ones: the 2500 cost
            // reads as 100, one twenty-fifth of it, and the residual as 8.
            DataRow fila = Assert.Single(Activo.GetAll(cn, "i.id = " + activo.Id, "2", null).AsEnumerable());
            Assert.Equal("Laptop d'oficina", fila["descripcion"]);
            Assert.Equal(100m, fila["valor_adquisicion"]);
            Assert.Equal(8m, fila["valor_residual"]);

            // The number after the single asset numbered 001, zero-padded to three digits.
            Assert.Equal("002", Activo.CodigoSiguiente(cn, datos.Clase, datos.SubClase));
            // Ten depreciable months from the January entry: by April 1, January to March have
            // passed, leaving 7.
            Assert.Equal(7, Activo.MesesPorDepreciar(cn, activo.Id, new DateTime(2026, 4, 1)));
            // ChangeCode takes the Id as a string, the new full code and the class and subclass
            // codes; only the code changes, as the next assertion shows for location, description
            // and market value.
            Activo.ChangeCode(cn, activo.Id.ToString(), datos.Codigo(5), datos.Clase.Codigo, datos.SubClase.Codigo);
            var cambiado = new Activo(cn);
            Assert.True(cambiado.Load(datos.Codigo(5)));
            Assert.Equal((-1, "Laptop d'oficina", 1250.5m), (cambiado.IdUbicacion, cambiado.Descripcion, cambiado.ValorMercado));
            // The next number follows the highest in use, 005, not the count of assets, so it is
            // 006.
            Assert.Equal("006", Activo.CodigoSiguiente(cn, datos.Clase, datos.SubClase));

            // porId still holds the asset's Id after the code change, so Remove deletes the
            // renumbered row.
            Assert.True(porId.Remove());
            Assert.False(new Activo(cn).Load(activo.Id));
        }

        [Fact]
        public void UpdateRebuildsTheEstimatedTableUntilDepreciationIsBooked()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, new DateTime(2045, 1, 10));
            // While no depreciation is booked, an update with fewer months regenerates the
            // estimated table: five rows of (1200 − 200) / 5 = 200 replace the ten-month schedule.
            activo.MesesDepreciables = 5;
            activo.Campos = new List<ActivoCampo>();
            activo.OperacionSql = OperacionSql.Update;
            Assert.True(activo.Persist());
            Assert.Equal(new[] { 200m, 200m, 200m, 200m, 200m }, datos.Metodo.GetDepreciacionByActivo(activo.Id).AsEnumerable().Select(r => Convert.ToDecimal(r["valor"])));

            // After depreciation is run for 1 and 2045, the asset's entry month, the table stays
            // as it is: a later two-month update still leaves the five earlier rows.
            new GenerarDepreciacion(cn, "contador").Execute(1, 2045);
            activo.Load(activo.Id);
            activo.MesesDepreciables = 2;
            Assert.True(activo.Persist());
            Assert.Equal(5, datos.Metodo.GetDepreciacionByActivo(activo.Id).Rows.Count);
        }

        [Fact]
        public void ActivoCompraCrud()
        {
            var cn = Connect();
            Activo activo = new Datos(cn).Activo(1, 1200, Enero);
            // Here the document gets its ActivoId directly and is persisted on its own, unlike the
            // register test that passes it through datos.Activo.
            var compra = new ActivoCompra(cn)
            {
                ActivoId = activo.Id, Descripcion = "Recibo", Tipo = "Recibo", NumeroFactura = "R-1", NumeroCheque = "5001",
                NumeroCuenta = "100-200-300", CodigoBanco = 1, OperacionSql = OperacionSql.ADD
            };
            Assert.True(compra.Persist());
            var cargada = new ActivoCompra(cn);
            Assert.True(cargada.Load(compra.Id));
            Assert.Equal((activo.Id, "R-1"), (cargada.ActivoId, cargada.NumeroFactura));
            cargada.NumeroFactura = "R-2";
            cargada.OperacionSql = OperacionSql.EDIT;
            Assert.True(cargada.Persist());
            DataRow fila = Assert.Single(ActivoCompra.GetAll(cn, "c.id = " + compra.Id).AsEnumerable());
            // monto and bancodescripcion are not fields of the document; they match cheque 5001 on
            // account 100-200-300 of bank 1, which GetCheque in the catalogue tests also reports
            // as 1500.00.
            Assert.Equal(("R-2", 1500.00m, "Banco de Prueba"), (fila["numero_factura"], fila["monto"], fila["bancodescripcion"]));
            Assert.True(cargada.Remove());
            Assert.False(new ActivoCompra(cn).Load(compra.Id));

            // The removed object is reused with ADD, which inserts a row that cargada can load by
            // compra.Id; a bank code of -1 is stored and read back as it is.
            compra.CodigoBanco = -1;
            compra.OperacionSql = OperacionSql.ADD;
            Assert.True(compra.Persist());
            Assert.True(cargada.Load(compra.Id));
            Assert.Equal(-1, cargada.CodigoBanco);
        }

        [Fact]
        public void ActivoCampoCrud()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            // A second class field is added before the asset exists, so the asset has no value for
            // it yet.
            var otro = new ActivoClaseCampo(cn) { Nombre = "Talla", Descripcion = "Talla", ClaseId = datos.Clase.Id, OperacionSql = OperacionSql.ADD };
            Assert.True(otro.Persist());
            Activo activo = datos.Activo(1, 1200, Enero);

            DataTable campos = ActivoCampo.GetAll(cn, activo.Id, "cc.clase_id = " + datos.Clase.Id);
            // Every field of the class is listed for the asset, in this order: Gris for the field
            // datos.Activo filled, and DBNull for Talla, which has no value.
            Assert.Equal(new object[] { "Gris", DBNull.Value }, campos.AsEnumerable().Select(r => r["valor"]));
            Assert.Equal(otro.Id, campos.Rows[1]["campo_id"]);

            var campo = new ActivoCampo(cn) { ActivoId = activo.Id, CampoId = otro.Id, Valor = "M", OperacionSql = OperacionSql.ADD };
            Assert.True(campo.Persist());
            var cargado = new ActivoCampo(cn);
            Assert.True(cargado.Load(campo.Id));
            cargado.Valor = "L";
            cargado.OperacionSql = OperacionSql.EDIT;
            Assert.True(cargado.Persist());
            // Filtering on the class-field Id through cc picks the Talla row, now L.
            Assert.Equal("L", ActivoCampo.GetAll(cn, activo.Id, "cc.id = " + otro.Id).Rows[0]["valor"]);
            Assert.True(cargado.Remove());
            Assert.False(new ActivoCampo(cn).Load(campo.Id));
        }

        [Fact]
        public void ActivoMejoraCrud()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, Enero);
            // The improvement is itself an asset, number 2, linked to asset 1 through the
            // ActivoMejora row.
            Activo mejora = datos.Activo(2, 400, Enero);
            var registro = new ActivoMejora(cn) { ActivoId = activo.Id, MejoraId = mejora.Id, Tipo = "Vida Util", ValorLibros = 400, DepreciacionAcumulada = 300, OperacionSql = OperacionSql.Insert };
            Assert.True(registro.Persist());
            var cargada = new ActivoMejora(cn);
            Assert.True(cargada.Load(registro.Id));
            Assert.Equal((activo.Id, mejora.Id), (cargada.ActivoId, cargada.MejoraId));
            cargada.Tipo = "Ambos";
            cargada.OperacionSql = OperacionSql.Update;
            Assert.True(cargada.Persist());
            Assert.True(cargada.Load(registro.Id));
            // Changing only Tipo leaves the stored book value and accumulated depreciation at 400
            // and 300.
            Assert.Equal((400m, 300m), (cargada.ValorLibros, cargada.DepreciacionAcumulada));
            DataRow fila = Assert.Single(ActivoMejora.GetAll(cn, "im.activo_id = " + activo.Id).AsEnumerable());
            // The listing's codigo is the improvement's code, Codigo(2), not the improved asset's.
            Assert.Equal(("Ambos", datos.Codigo(2)), (fila["tipo"], fila["codigo"]));
            Assert.True(cargada.Remove());
            Assert.False(new ActivoMejora(cn).Load(registro.Id));
        }

        [Fact]
        public void NotaActivoInsertLoadAndList()
        {
            var cn = Connect();
            Activo activo = new Datos(cn).Activo(1, 1200, Enero);
            // The note holds an apostrophe and a time of day; both must come back unchanged, the
            // DateTime compared in full.
            var nota = new NotaActivo(cn) { IdActivo = activo.Id, Nota = "Revisado por O'Neil", Fecha = new DateTime(2026, 2, 3, 14, 30, 0), OperacionSql = OperacionSql.INSERTAR };
            Assert.True(nota.Persist());
            var cargada = new NotaActivo(cn);
            Assert.True(cargada.Load(nota.Id));
            Assert.Equal((activo.Id, "Revisado por O'Neil", nota.Fecha), (cargada.IdActivo, cargada.Nota, cargada.Fecha));
            // Clone keeps the Id, so the copy points at the same row.
            Assert.Equal(nota.Id, cargada.Clone().Id);
            Assert.Single(NotaActivo.GetAll(cn, "activo_id = " + activo.Id).Rows);
            Assert.True(cargada.Remove());
            Assert.False(new NotaActivo(cn).Load(nota.Id));
        }

        [Fact]
        public void EstimatedTableByTokenAndByActivo()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, Enero);
            // An asset with nothing booked reports its depreciation as unused; the second argument
            // is passed as null.
            Assert.False(datos.Metodo.IsDepreciationUsed(cn, null, activo.Id));

            // The rows CalcularDepreciacion returns carry a token grouping this calculation: 20
            // months of (2200 − 0 − 200) / 20 = 100.
            int token = Convert.ToInt32(datos.Metodo.CalcularDepreciacion(activo.Id, 2200, 20, 0, 200, Enero).Rows[0]["token"]);
            DataTable porToken = datos.Metodo.GetDepreciacionByToken(token);
            Assert.Equal(20, porToken.Rows.Count);
            Assert.Equal(100m, porToken.Rows[19]["valor"]);
            // Listing by asset shows both sets, the asset's own ten rows and the twenty under the
            // token, 30 in all.
            Assert.Equal(30, datos.Metodo.GetDepreciacionByActivo(activo.Id).Rows.Count);
            // DeleteByToken removes only the token's rows, leaving the asset's own ten.
            datos.Metodo.DeleteByToken(token);
            Assert.Empty(datos.Metodo.GetDepreciacionByToken(token).Rows);
            Assert.Equal(10, datos.Metodo.GetDepreciacionByActivo(activo.Id).Rows.Count);
        }

        [Fact]
        public void DepreciacionEstimadaCrud()
        {
            var cn = Connect();
            Activo activo = new Datos(cn).Activo(1, 1200, Enero);
            // Added as row 11 after the ten rows the asset already has, dated in 2027.
            var fila = new DepreciacionEstimada(cn) { IdActivo = activo.Id, Fecha = new DateTime(2027, 1, 1), Valor = 50, Numero = 11, OperacionSql = OperacionSql.Insertar };
            Assert.True(fila.Persist());
            var cargada = new DepreciacionEstimada(cn);
            Assert.True(cargada.Load(fila.Id));
            Assert.Equal((activo.Id, 50m, 11), (cargada.IdActivo, cargada.Valor, cargada.Numero));
            Assert.Equal(fila.Id, cargada.Clone().Id);
            cargada.Valor = 60;
            cargada.OperacionSql = OperacionSql.Actualizar;
            Assert.True(cargada.Persist());
            DataTable todas = DepreciacionEstimada.GetAll(cn, "activo_id = " + activo.Id);
            // The asset's ten rows plus this one, which the test expects last, at index 10.
            Assert.Equal(11, todas.Rows.Count);
            Assert.Equal(60m, todas.Rows[10]["valor"]);
            Assert.True(cargada.Remove());
            Assert.False(new DepreciacionEstimada(cn).Load(fila.Id));
        }

        [Fact]
        public void LinealScheduleStoredAsEstimatedTable()
        {
            var cn = Connect();
            Activo activo = new Datos(cn).Activo(1, 1200, Enero);
            // Lineal works in memory with no connection: 1200 less a 200 residual over 10 months
            // gives 100 a month from January 31.
            var lineal = new Lineal { Precio = 1200, Residual = 200, Meses = 10, FechaInicio = new DateTime(2026, 1, 31) };
            DataTable tabla = lineal.Calcular();
            // Its table names the columns Mes and Valor, unlike the fecha and valor of the
            // database listings.
            Assert.Equal(new DateTime(2026, 2, 28), tabla.Rows[1]["Mes"]);

            // ProcessTable writes the in-memory schedule as the asset's rows without a token.
            Assert.True(new DepreciacionEstimada(cn).ProcessTable(tabla, activo.Id));
            DataTable guardada = DepreciacionEstimada.GetAll(cn, "activo_id = " + activo.Id + " AND token_id IS NULL");
            Assert.Equal(10, guardada.Rows.Count);
            Assert.All(guardada.AsEnumerable(), r => Assert.Equal(100m, r["valor"]));
            // numero is assigned 1 to 10 in month order.
            Assert.Equal(Enumerable.Range(1, 10), guardada.AsEnumerable().Select(r => Convert.ToInt32(r["numero"])));

            lineal.Acumulada = 100;
            // With 100 already depreciated the first month drops to (1200 − 200 − 100) / 10 = 90.
            Assert.Equal(90m, lineal.Calcular().Rows[0]["Valor"]);
            lineal.Meses = 0;
            // Zero months gives null here, where SimularDepreciacion gives an empty table.
            Assert.Null(lineal.Calcular());
        }
    }
}

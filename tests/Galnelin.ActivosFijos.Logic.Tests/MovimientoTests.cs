/*
 * Covers asset transfers and egresses. A transfer built by the helper is stored and applied by
 * Execute, which moves each asset to the destination and adds a note. Loading the transfer under
 * another user and calling ExecuteDepreciaciones approves it and books each asset's part of the
 * month. TransferenciaDetalleCollection loads one transfer's lines and can persist them onto
 * another transfer inside a transaction the caller owns. An egress is stored by Execute, books its
 * part month through GenerarDepreciacion and its accounting entry through
 * GenerarTransaccionContable, and gives the asset the egress type's name as its status.
 */
using System;
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Depreciacion;
using Galnelin.ActivosFijos.Logic.Process;
using Galnelin.Core;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>Jobs 22 to 25: transfers, their approval and line collection, and egresses.</summary>
    public class MovimientoTests : Db
    {
        /// <summary>A transfer to a new location of branch 001, department 3, responsible E002, with a line per asset.</summary>
        public static Transferencia Transferencia(PgSqlConnection cn, Datos datos, DateTime fecha, params Activo[] activos)
        {
            // Each call makes its own destination location with a unique name, so the destination
            // always differs from the Datos location the assets start in.
            var destino = new Ubicacion(cn) { Nombre = Unique("Destino "), Sucursal = "001", OperacionSql = OperacionSql.Insert };
            destino.Persist();
            var transferencia = new Transferencia(cn, "operador")
            {
                Codigo = Unique("TR"), Fecha = fecha, IdUbicacionDestino = destino.Id, AsignadoADestino = "E002",
                ResponsableDestino = "E002", IdDepartamento = 3, Sucursal = "001", Tipo = 1, OperacionSql = OperacionSql.Insert
            };
            // Each line records where its asset is now: the Datos location, employee E001 and
            // department 1. Nothing is stored until Execute runs.
            foreach (Activo activo in activos)
                transferencia.Detalle.Add(new TransferenciaDetalle(cn, "operador")
                {
                    IdActivo = activo.Id, IdUbicacion = datos.Ubicacion.Id, AsignadoA = "E001", Responsable = "E001", IdDepartamento = 1
                });
            return transferencia;
        }

        [Fact]
        public void TransferenciaMovesItsAssets()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2034, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2034, 1, 10));
            Transferencia transferencia = Transferencia(cn, datos, new DateTime(2034, 3, 15, 15, 30, 0), a1, a2);
            // After Execute, the asset carries the destination location, department 3 and employee
            // E002, and asset 1 gets exactly one note that mentions the transfer.
            Assert.True(transferencia.Execute());

            var movido = new Activo(cn);
            movido.Load(a2.Id);
            Assert.Equal((transferencia.IdUbicacionDestino, 3, "E002", "E002"), (movido.IdUbicacion, movido.IdDepartamento, movido.Responsable, movido.AsignadoA));
            Assert.Contains("transferido", Assert.Single(NotaActivo.GetAll(cn, "activo_id = " + a1.Id).AsEnumerable())["nota"].ToString());

            var cargada = new Transferencia(cn, "operador");
            Assert.True(cargada.Load(transferencia.Id));
            // The time of day in the given date comes back unchanged. A transfer stays unapproved
            // until ExecuteDepreciaciones runs.
            Assert.Equal((transferencia.Codigo, 2, false, transferencia.Fecha), (cargada.Codigo, cargada.Detalle.Count, cargada.Aprobada, cargada.Fecha));
            DataTable todas = Process.Transferencia.GetAll(cn, "tr.id = " + transferencia.Id);
            Assert.Equal(new[] { datos.Codigo(1), datos.Codigo(2) }, todas.AsEnumerable().Select(r => r["codigo_activo"]).OrderBy(c => c));
            // This listing returns both the destination and origin employee names in upper case.
            Assert.Equal(("JUAN CARLOS PEREZ MEJIA", "ANA MARIA LOPEZ DIAZ"), (todas.Rows[0]["nombre_empleado"], todas.Rows[0]["nombre_empleado_origen"]));
            Assert.Equal("Operaciones", Assert.Single(Process.Transferencia.GetAllSimple(cn, "tr.id = " + transferencia.Id).AsEnumerable())["departamento"]);
            // ChekIfExists takes a raw filter on the tr alias, and the code is quoted by hand.
            // Unique's code is "TR" followed by hex digits.
            Assert.Single(Process.Transferencia.ChekIfExists(cn, "tr.codigo = '" + transferencia.Codigo + "'").Rows);

            var lineas = TransferenciaDetalle.LoadAll(cn, transferencia.Id);
            var linea = new TransferenciaDetalle(cn, "operador");
            Assert.True(linea.Load(TransferenciaDetalle.FindByActivo(lineas, a2.Id).Id));
            Assert.Equal((transferencia.Id, a2.Id, datos.Ubicacion.Id, "E001"), (linea.IdTransferencia, linea.IdActivo, linea.IdUbicacion, linea.Responsable));
            // FindByActivo returns null for an asset id that no line holds.
            Assert.Null(TransferenciaDetalle.FindByActivo(lineas, -1));
            Assert.Equal(2, TransferenciaDetalle.GetAll(cn, "transferencia_id = " + transferencia.Id).Rows.Count);
            Assert.Empty(TransferenciaDetalle.GetAll(cn, "transferencia_id = -1").Rows);
        }

        [Fact]
        public void TransferenciaOfAMissingAssetThrows()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            // An asset with id -1 makes Execute throw GalnelinRecordNotFoundException.
            Transferencia transferencia = Transferencia(cn, datos, new DateTime(2034, 3, 15), new Activo(cn) { Id = -1 });
            Assert.Throws<GalnelinRecordNotFoundException>(() => transferencia.Execute());
            // A fresh connection finds no transfer with this code, so the header was not left
            // stored.
            Assert.Empty(Process.Transferencia.ChekIfExists(Connect(), "tr.codigo = '" + transferencia.Codigo + "'").Rows);
            // The test then stores a brand on the same connection and loads it through another
            // one. This checks that the connection still commits normally after the failure.
            var marca = new Marca(cn) { Nombre = Unique("Marca"), OperacionSql = OperacionSql.Insert };
            Assert.True(marca.Persist());
            Assert.True(new Marca(Connect()).Load(marca.Id));
        }

        [Fact]
        public void ApprovalBooksThePartMonthOnce()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2035, 1, 10));
            Activo a2 = datos.Activo(2, 2200, new DateTime(2035, 1, 10));
            Transferencia transferencia = Transferencia(cn, datos, new DateTime(2035, 3, 15), a1, a2);
            // The transfer falls on day 15 of a 31-day month.
            transferencia.Execute();

            var aprobar = new Transferencia(cn, "gerente");
            aprobar.Load(transferencia.Id);
            // Approving as another user books each line's part of the month. For the 2200 asset
            // that is 200 × 15 / 31 = 96.77, typed Transferencia and charged to the destination
            // department.
            aprobar.ExecuteDepreciaciones();

            var lineas = TransferenciaDetalle.LoadAll(cn, transferencia.Id);
            DataRow reservado = Assert.Single(DepreciacionGenerada.GetAll(cn, "db.id = " + TransferenciaDetalle.FindByActivo(lineas, a2.Id).BatchId).AsEnumerable());
            Assert.Equal((96.77m, "Transferencia", "Operaciones"), (reservado["valor"], reservado["tipo"], reservado["departamento"]));
            var recargada = new Transferencia(cn, "operador");
            recargada.Load(transferencia.Id);
            Assert.True(recargada.Aprobada);
            var coleccion = new TransferenciaDetalleCollection();
            coleccion.Load(cn, null, transferencia.Id);
            // Approval leaves a batch id above zero on every line, and stores the flag and the
            // approver on the header.
            Assert.All(coleccion.Cast<TransferenciaDetalle>(), l => Assert.True(l.BatchId > 0));
            Assert.Single(Process.Transferencia.ChekIfExists(cn, "tr.id = " + transferencia.Id + " AND tr.transferencia_aprobada AND tr.usuario_aprobador = 'gerente'").Rows);

            var generar = new GenerarDepreciacion(cn, "contador");
            // The monthly run then books only the rest of the month: 100 × 16 / 31 = 51.61 and 200
            // × 16 / 31 = 103.23. Asset 2 therefore totals 96.77 + 103.23 = 200 for the month,
            // booked once.
            generar.Execute(3, 2035);
            Assert.Equal(new[] { 51.61m, 103.23m }, generar.LoadDepreciacion().AsEnumerable()
                .Where(r => new[] { a1.Id, a2.Id }.Contains(Convert.ToInt32(r["activo_id"]))).Select(r => Convert.ToDecimal(r["valor"])));
        }

        [Fact]
        public void TransferenciaDetalleCollectionRewritesLines()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2034, 1, 10));
            Activo a2 = datos.Activo(2, 1200, new DateTime(2034, 1, 10));
            Transferencia salida = Transferencia(cn, datos, new DateTime(2034, 3, 15), a1);
            salida.Execute();
            Transferencia entrada = Transferencia(cn, datos, new DateTime(2034, 3, 20), a2);
            entrada.Execute();

            var coleccion = new TransferenciaDetalleCollection();
            Assert.True(coleccion.Load(cn, null, salida.Id));
            // Before approval, a line's batch id is 0.
            Assert.Equal((a1.Id, 0), (coleccion[0].IdActivo, coleccion[0].BatchId));
            // FindByActivoCode returns the very instance the collection holds, and null for an
            // asset that has no line in it.
            Assert.Same(coleccion[0], coleccion.FindByActivoCode(datos.Codigo(1)));
            Assert.Null(coleccion.FindByActivoCode(datos.Codigo(2)));

            // After MarcarParaTransferenciaEntrada, Persist runs inside a transaction the test
            // opens and commits. The incoming transfer's line for asset 2 is replaced by asset 1's
            // line, the outgoing transfer keeps its own line, and asset 1 moves to the incoming
            // destination.
            coleccion.MarcarParaTransferenciaEntrada();
            PgSqlTransaction trans = cn.BeginTransaction();
            Assert.True(coleccion.Persist(cn, trans, entrada));
            trans.Commit();
            Assert.Equal(new[] { a1.Id }, TransferenciaDetalle.LoadAll(cn, entrada.Id).Select(l => l.IdActivo));
            Assert.Single(TransferenciaDetalle.LoadAll(cn, salida.Id));
            var movido = new Activo(cn);
            movido.Load(a1.Id);
            Assert.Equal(entrada.IdUbicacionDestino, movido.IdUbicacion);
        }

        [Fact]
        public void EgresoBooksItsPartMonthAndAccounting()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo activo = datos.Activo(1, 1200, new DateTime(2036, 1, 10));
            var tipo = new TipoEgreso(cn) { Nombre = Unique("Venta "), CuentaDebe = "1201", CuentaDebe1 = "5201", CuentaHaber = "1101", OperacionSql = OperacionSql.Insert };
            tipo.Persist();
            var egreso = new Egreso(cn, "operador")
            {
                IdActivo = activo.Id, IdTipoEgreso = tipo.Id, Codigo = Unique("EG"), Fecha = new DateTime(2036, 4, 10),
                Beneficiario = "Comprador", PrecioVenta = 900.5m, ValorLibros = 1200, Observaciones = "Venta"
            };
            // Execute runs under es-ES, whose decimal separator is a comma; the price of 900.5 is
            // read back intact further down.
            EnCultura("es-ES", () => Assert.True(egreso.Execute()));
            Assert.Contains("egreso", Assert.Single(NotaActivo.GetAll(cn, "activo_id = " + activo.Id).AsEnumerable())["nota"].ToString());

            // The egress falls on day 10 of a 30-day month, so it books 100 × 10 / 30 = 33.33 as a
            // single row typed Egreso.
            egreso.GenerarDepreciacion(cn, null);
            DataRow reservado = Assert.Single(DepreciacionGenerada.GetAll(cn, "d.activo_id = " + activo.Id).AsEnumerable());
            Assert.Equal((33.33m, "Egreso"), (reservado["valor"], reservado["tipo"]));

            // The accounting entry number comes back above zero, and the asset's status becomes
            // the egress type's name.
            int partida = egreso.GenerarTransaccionContable();
            Assert.True(partida > 0);
            var baja = new Activo(cn);
            baja.Load(activo.Id);
            Assert.Equal(tipo.Nombre, baja.Estado);
            var cargado = new Egreso(cn, "operador");
            Assert.True(cargado.Load(egreso.Id));
            Assert.Equal((partida, egreso.Codigo, 900.5m), (cargado.Partida, cargado.Codigo, cargado.PrecioVenta));
            DataRow fila = Assert.Single(Egreso.GetAll(cn, "e.id = " + egreso.Id).AsEnumerable());
            // The listing shows the book value less the part month: 1200 − 33.33 = 1166.67.
            Assert.Equal((tipo.Nombre, 1166.67m), (fila["tipo_egreso"], fila["valor_libros"]));

            // A second egress of the same asset, made on its own connection, throws
            // ApplicationException.
            var segundo = new Egreso(Connect(), "operador") { IdActivo = activo.Id, IdTipoEgreso = tipo.Id, Codigo = Unique("EG"), Fecha = egreso.Fecha };
            Assert.Throws<ApplicationException>(() => segundo.Execute());
        }
    }
}

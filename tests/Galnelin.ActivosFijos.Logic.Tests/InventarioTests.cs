/*
 * Exercises an inventory count. Storing a count for a class, branch, department and location adds
 * a line for each matching asset. The test then updates the header and one line, lists both
 * through the joined queries, and removes the count. The report tests also use the Toma helper.
 */
using System;
using System.Data;
using System.Linq;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>Job 26: an inventory count with its lines and their states.</summary>
    public class InventarioTests : Db
    {
        /// <summary>
        /// Stores an open count for the Datos class at its location, in branch 001 and department
        /// 1. Persisting it fills Detalle with the lines.
        /// </summary>
        public static TomaInventario Toma(Datos datos)
        {
            var toma = new TomaInventario(datos.Cn)
            {
                Fecha = new DateTime(2026, 6, 1), ClaseId = datos.Clase.Id, Sucursal = "001", DepartamentoId = 1,
                UbicacionId = datos.Ubicacion.Id, Responsable = "E001", Estado = "Abierta", Observaciones = "Anual",
                OperacionSql = OperacionSql.Insert
            };
            toma.Persist();
            return toma;
        }

        [Fact]
        public void CountCreatesALinePerMatchingAsset()
        {
            var cn = Connect();
            var datos = new Datos(cn);
            Activo a1 = datos.Activo(1, 1200, new DateTime(2026, 1, 10));
            Activo a2 = datos.Activo(2, 1200, new DateTime(2026, 1, 10));
            // An asset from a second Datos belongs to another class, so the count must not list
            // it.
            new Datos(cn).Activo(1, 1200, new DateTime(2026, 1, 10));
            TomaInventario toma = Toma(datos);
            Assert.Equal(new[] { a1.Id, a2.Id }, toma.Detalle.Select(d => d.ActivoId).OrderBy(id => id));

            var cargada = new TomaInventario(cn);
            Assert.True(cargada.Load(toma.Id));
            Assert.Equal((datos.Clase.Id, "Abierta", "E001"), (cargada.ClaseId, cargada.Estado, cargada.Responsable));
            cargada.Observaciones = "Anual revisada";
            cargada.OperacionSql = OperacionSql.Update;
            Assert.True(cargada.Persist());

            var linea = new TomaInventarioDetalle(cn);
            Assert.True(linea.Load(toma.Detalle.Single(d => d.ActivoId == a2.Id).Id));
            // A new line starts with state id 0 and is not yet marked found.
            Assert.Equal((0, false), (linea.EstadoId, linea.Encontrado));
            var estado = new TomaInventarioEstado(cn) { Descripcion = Unique("Bueno "), OperacionSql = OperacionSql.Insert };
            estado.Persist();
            linea.EstadoId = estado.Id;
            linea.Encontrado = true;
            linea.OperacionSql = OperacionSql.Update;
            Assert.True(linea.Persist());
            Assert.True(linea.Load(linea.Id));
            Assert.Equal((estado.Id, true), (linea.EstadoId, linea.Encontrado));

            DataTable lineas = TomaInventarioDetalle.GetAll(cn, "td.toma_id = " + toma.Id);
            Assert.Equal(new[] { datos.Codigo(2), datos.Codigo(1) }, lineas.AsEnumerable().Select(r => r["codigo_activo"]));
            // Only asset 2's line has a state, so the other line's state description is DBNull.
            // The expected order puts asset 2's line first.
            Assert.Equal(new object[] { estado.Descripcion, DBNull.Value }, lineas.AsEnumerable().Select(r => r["descripcion_estado"]));

            DataRow fila = Assert.Single(TomaInventario.GetAll(cn, "t.id = " + toma.Id).AsEnumerable());
            Assert.Equal(("Administracion", "Oficina central", datos.Ubicacion.Nombre, datos.Clase.Nombre, "Ana Maria Lopez Diaz"),
                (fila["departamento"], fila["sucursal_nombre"], fila["ubicacion"], fila["clase"], fila["nombre_responsable"]));

            // Removing the count removes its lines as well, so loading the updated line afterwards
            // fails.
            Assert.True(cargada.Remove());
            Assert.False(new TomaInventarioDetalle(cn).Load(linea.Id));
        }
    }
}

/*
 * Exercises the catalogue classes and the read-only ERP look-ups against a live database. Most
 * catalogue tests run insert, load, update, a listing through GetAll with a raw SQL filter, and
 * Remove, ending with a Load that must return false. Brands and asset classes also store their
 * child lists in the same Persist call. The look-up test creates nothing and depends on
 * departments, employees, currencies and bank data already in the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>Jobs 1 to 10: the catalogues and the ERP look-ups.</summary>
    public class CatalogoTests : Db
    {
        [Fact]
        public void MarcaPersistsItsModelosAndLoadsUpdatesAndRemoves()
        {
            var cn = Connect();
            string nombre = Unique("Marca");
            // The model is inside Modelos when the brand is inserted; the brand's Persist stores
            // it too, under the brand's Id, as the look-ups below show.
            var marca = new Marca(cn)
            {
                Nombre = nombre,
                OperacionSql = OperacionSql.Insert,
                Modelos = new List<Modelo> { new Modelo(cn) { Nombre = nombre + "-M1", OperacionSql = OperacionSql.Insert } }
            };
            Assert.True(marca.Persist());

            var cargada = new Marca(cn);
            // Loading by the name in upper case still finds the brand, so the name match ignores
            // case.
            Assert.True(cargada.Load(nombre.ToUpper()));
            Assert.Equal(marca.Id, cargada.Id);
            DataTable modelos = Modelo.GetAll(cn, "mo.marca_id = " + marca.Id);
            // marca_nombre comes from the brand, read through the model listing whose alias is mo.
            Assert.Equal(nombre, Assert.Single(modelos.AsEnumerable())["marca_nombre"]);
            var modelo = new Modelo(cn);
            Assert.True(modelo.Load(nombre + "-M1"));
            Assert.Equal(marca.Id, modelo.IdMarca);
            Assert.Equal(modelo.Id, modelo.Clone().Id);

            cargada.Nombre = nombre + "b";
            cargada.OperacionSql = OperacionSql.Update;
            Assert.True(cargada.Persist());
            // GetAll takes its filter as raw SQL, so the name is quoted by hand.
            Assert.Single(Marca.GetAll(cn, "nombre = '" + nombre + "b'").Rows);
            Assert.True(cargada.Remove());
            // Load has an int overload by Id and a string overload by name; both return false for
            // a missing row.
            Assert.False(new Marca(cn).Load(marca.Id));
            Assert.False(new Marca(cn).Load(Unique("Nadie")));
        }

        [Fact]
        public void ActivoClasePersistsSubClasesAndCampos()
        {
            var cn = Connect();
            string codigo = Unique("C");
            var clase = new ActivoClase(cn)
            {
                Nombre = "Equipo " + codigo, Codigo = codigo, CuentaActivo = "1101", CuentaDepreciacion = "5101",
                CuentaDepreciacionAcumulada = "1201", OperacionSql = OperacionSql.ADD
            };
            // Subclasses and fields are added to the class's lists before its first Persist, which
            // inserts them with it.
            clase.SubClases.Add(new ActivoSubClase(cn) { Nombre = "Laptops", Codigo = "01", OperacionSql = OperacionSql.Insert });
            clase.SubClases.Add(new ActivoSubClase(cn) { Nombre = "Servidores", Codigo = "02", OperacionSql = OperacionSql.Insert });
            clase.Campos.Add(new ActivoClaseCampo(cn) { Nombre = "Procesador", Descripcion = "CPU", Requerido = true, OperacionSql = OperacionSql.ADD });
            Assert.True(clase.Persist());

            // GetByCode returns the loaded class, and null for an unknown code, as checked below.
            ActivoClase cargada = ActivoClase.GetByCode(cn, codigo);
            Assert.Equal(clase.Id, cargada.Id);
            cargada.Codigo = "X";
            cargada.CuentaDepreciacionAcumulada = "9999";
            // Reset discards the unsaved edits and restores the values read from the database.
            cargada.Reset();
            Assert.Equal((codigo, "1201"), (cargada.Codigo, cargada.CuentaDepreciacionAcumulada));
            // The subclasses are loaded with the class, 01 before 02.
            Assert.Equal(new[] { "01", "02" }, cargada.SubClases.Select(s => s.Codigo));
            // ActivoSubClase.GetByCode needs the class as well as the subclass code.
            Assert.Equal("Servidores", ActivoSubClase.GetByCode(cn, cargada, "02").Nombre);
            Assert.Null(ActivoClase.GetByCode(cn, Unique("C")));

            DataRow campoRow = Assert.Single(ActivoClaseCampo.GetAll(cn, "clase_id = " + clase.Id).AsEnumerable());
            var campo = new ActivoClaseCampo(cn);
            Assert.True(campo.Load(Convert.ToInt32(campoRow["id"])));
            // Requerido is read back as true after the round trip.
            Assert.True(campo.Requerido);
            campo.Descripcion = "Modelo de CPU";
            campo.OperacionSql = OperacionSql.EDIT;
            Assert.True(campo.Persist());
            Assert.True(campo.Remove());
            Assert.False(new ActivoClaseCampo(cn).Load(campo.Id));

            // RemoveDetail deletes the subclasses in the database and leaves the class row, which
            // Remove then deletes.
            cargada.RemoveDetail();
            Assert.Empty(ActivoSubClase.GetAll(cn, "clase_id = " + clase.Id).Rows);
            Assert.True(cargada.Remove());
            Assert.False(new ActivoClase(cn).Load(clase.Id));
        }

        [Fact]
        public void CategoriaCrud()
        {
            var cn = Connect();
            var categoria = new Categoria(cn)
            {
                Nombre = Unique("Cat"), CuentaActivo = "1101", CuentaDepreciacion = "5101", CuentaDepreciacionAcumulada = "1201",
                OperacionSql = OperacionSql.Insert
            };
            Assert.True(categoria.Persist());
            var cargada = new Categoria(cn);
            Assert.True(cargada.Load(categoria.Id));
            Assert.Equal("1201", cargada.CuentaDepreciacionAcumulada);
            cargada.CuentaActivo = "1102";
            cargada.OperacionSql = OperacionSql.Update;
            Assert.True(cargada.Persist());
            // The listing names the asset account column cuenta_activos, not after the
            // CuentaActivo property.
            Assert.Equal("1102", Categoria.GetAll(cn, "id = " + categoria.Id).Rows[0]["cuenta_activos"]);
            Assert.True(cargada.Remove());
            Assert.False(new Categoria(cn).Load(categoria.Id));
        }

        [Fact]
        public void UbicacionCrud()
        {
            var cn = Connect();
            var ubicacion = new Ubicacion(cn) { Nombre = Unique("Bodega"), Sucursal = "001", OperacionSql = OperacionSql.INSERT };
            Assert.True(ubicacion.Persist());
            ubicacion.Nombre += " norte";
            ubicacion.OperacionSql = OperacionSql.UPDATE;
            Assert.True(ubicacion.Persist());
            var cargada = new Ubicacion(cn);
            Assert.True(cargada.Load(ubicacion.Id));
            Assert.Equal(ubicacion.Nombre, cargada.Nombre);
            // The branch set on insert survives the rename and is read back from the listing's
            // sucursal column.
            Assert.Equal("001", Ubicacion.GetAll(cn, "id = " + ubicacion.Id).Rows[0]["sucursal"]);
            Assert.True(cargada.Remove());
            Assert.False(new Ubicacion(cn).Load(ubicacion.Id));
        }

        [Fact]
        public void ProveedorGetsAnAfCodeAndLoadsByName()
        {
            var cn = Connect();
            string nombre = Unique("Proveedor ");
            var proveedor = new Proveedor(cn) { Nombre = nombre, OperacionSql = OperacionSql.INSERTAR };
            // Insert gives the supplier a string Id: AF followed by four digits.
            Assert.True(proveedor.Persist());
            Assert.Matches("^AF[0-9]{4}$", proveedor.Id);

            var porNombre = new Proveedor(cn);
            // Name look-up also matches the name written in lower case.
            Assert.True(porNombre.Load(nombre.ToLower()));
            Assert.Equal(proveedor.Id, porNombre.Id);
            var porNumero = new Proveedor(cn);
            // The int overload takes the number after AF, e.g. AF0042 gives 42.
            Assert.True(porNumero.Load(int.Parse(proveedor.Id.Substring(2))));
            Assert.Equal(nombre, porNumero.Nombre);
            Assert.False(new Proveedor(cn).Load(Unique("Nadie")));
            // Distribuidora Central, the beneficiario in the asset tests, is expected not to load
            // by name.
            Assert.False(new Proveedor(cn).Load("Distribuidora Central"));

            // An empty filter lists every supplier; codigoproveedor holds both P001 and the new AF
            // code.
            var codigos = Proveedor.GetAll(cn, "").AsEnumerable().Select(r => r["codigoproveedor"].ToString()).ToList();
            Assert.Contains("P001", codigos);
            Assert.Contains(proveedor.Id, codigos);

            porNombre.Nombre = nombre + " S.A.";
            porNombre.OperacionSql = OperacionSql.MODIFICAR;
            Assert.True(porNombre.Persist());
            // After the rename, the new name finds the supplier.
            Assert.True(new Proveedor(cn).Load(nombre + " S.A."));
            // The test ends with Remove and does not check that the supplier is gone.
            Assert.True(porNombre.Remove());
        }

        [Fact]
        public void TipoActivoCrud()
        {
            var cn = Connect();
            var tipo = new TipoActivo(cn) { Nombre = Unique("Tipo"), OperacionSql = OperacionSql.INSERTAR };
            Assert.True(tipo.Persist());
            tipo.Nombre += "b";
            tipo.OperacionSql = OperacionSql.MODIFICAR;
            Assert.True(tipo.Persist());
            var cargado = new TipoActivo(cn);
            Assert.True(cargado.Load(tipo.Id));
            Assert.Equal(tipo.Nombre, cargado.Nombre);
            // Clone copies the name as well as the Id.
            Assert.Equal(tipo.Nombre, cargado.Clone().Nombre);
            Assert.Single(TipoActivo.GetAll(cn, "id = " + tipo.Id).Rows);
            Assert.True(cargado.Remove());
            Assert.False(new TipoActivo(cn).Load(tipo.Id));
        }

        [Fact]
        public void TipoEgresoCrud()
        {
            var cn = Connect();
            var tipo = new TipoEgreso(cn) { Nombre = Unique("Venta"), CuentaDebe = "1201", CuentaDebe1 = "5201", CuentaHaber = "1101", OperacionSql = OperacionSql.Insert };
            Assert.True(tipo.Persist());
            tipo.CuentaDebe1 = "5101";
            tipo.OperacionSql = OperacionSql.Update;
            Assert.True(tipo.Persist());
            var cargado = new TipoEgreso(cn);
            Assert.True(cargado.Load(tipo.Id));
            // Only CuentaDebe1 was changed; the other two accounts must keep their inserted
            // values.
            Assert.Equal(("1201", "5101", "1101"), (cargado.CuentaDebe, cargado.CuentaDebe1, cargado.CuentaHaber));
            Assert.Equal(tipo.Id, cargado.Clone().Id);
            Assert.Single(TipoEgreso.GetAll(cn, "id = " + tipo.Id).Rows);
            Assert.True(cargado.Remove());
            Assert.False(new TipoEgreso(cn).Load(tipo.Id));
        }

        [Fact]
        public void TomaInventarioEstadoCrud()
        {
            var cn = Connect();
            var estado = new TomaInventarioEstado(cn) { Descripcion = Unique("Bueno"), OperacionSql = OperacionSql.Insert };
            Assert.True(estado.Persist());
            estado.Descripcion += "b";
            estado.OperacionSql = OperacionSql.Update;
            Assert.True(estado.Persist());
            var cargado = new TomaInventarioEstado(cn);
            Assert.True(cargado.Load(estado.Id));
            Assert.Equal(estado.Descripcion, cargado.Descripcion);
            Assert.Single(TomaInventarioEstado.GetAll(cn, "id = " + estado.Id).Rows);
            Assert.True(cargado.Remove());
            Assert.False(new TomaInventarioEstado(cn).Load(estado.Id));
        }

        [Fact]
        public void ConfiguracionByKey()
        {
            var cn = Connect();
            string key = Unique("clave.");
            // The entry is found by its Key string; Load below takes the key, not an Id.
            var configuracion = new Configuracion(cn) { Key = key, Value = "1", OperacionSql = OperacionSql.Insert };
            Assert.True(configuracion.Persist());
            configuracion.Value = "2";
            configuracion.OperacionSql = OperacionSql.Update;
            Assert.True(configuracion.Persist());
            var cargada = new Configuracion(cn);
            Assert.True(cargada.Load(key));
            Assert.Equal("2", cargada.Value);
            // The key is quoted by hand in the raw SQL filter, on a column also named key.
            Assert.Single(Configuracion.GetAll(cn, "key = '" + key + "'").Rows);
            Assert.True(cargada.Remove());
            // After Remove, loading by the key returns false.
            Assert.False(new Configuracion(cn).Load(key));
        }

        [Fact]
        public void ErpLookUps()
        {
            // Only reads: these rows already exist in the database, so the names and counts below
            // hold only for that data.
            var cn = Connect();
            var departamento = new Departamento(cn);
            // Departments load by an int and employees by a code string; a missing one makes Load
            // return false.
            Assert.True(departamento.Load(1));
            Assert.Equal("Administracion", departamento.Descripcion);
            Assert.False(new Departamento(cn).Load(999));
            Assert.Equal(3, Departamento.GetAll(cn, "").Rows.Count);

            var empleado = new Empleado(cn);
            Assert.True(empleado.Load("E001"));
            // Nombre comes back as one full name string.
            Assert.Equal("Ana Maria Lopez Diaz", empleado.Nombre);
            Assert.False(new Empleado(cn).Load("E999"));
            // GetAllPuestos yields one row per job title, expected in this order.
            Assert.Equal(new[] { "Contadora", "Gerente" }, Empleado.GetAllPuestos(cn, "").AsEnumerable().Select(r => r["puesto"]));
            Assert.Equal(2, Empleado.GetAll(cn, "").Rows.Count);
            Assert.Equal(2, Moneda.GetAll(cn, "").Rows.Count);

            // The bank, account and cheque look-ups chain: bank 1, its account 100-200-300, then
            // cheque 5001 on that account, for 1500.00.
            Assert.Equal("Banco de Prueba", ActivoCompra.GetBancos(cn).Rows[0]["bancodescripcion"]);
            Assert.Equal("100-200-300", ActivoCompra.GetCuentas(cn, "1").Rows[0]["numerocuenta"]);
            DataRow cheque = Assert.Single(ActivoCompra.GetCheque(cn, "1", "100-200-300", "5001").AsEnumerable());
            Assert.Equal(1500.00m, cheque["monto"]);
            // An unknown cheque number gives an empty table rather than null.
            Assert.Empty(ActivoCompra.GetCheque(cn, "1", "100-200-300", "9999").Rows);
        }
    }
}

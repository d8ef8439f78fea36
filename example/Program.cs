/*
 * Builds the chain of catalogue rows an asset needs: a location, a brand with its model, a class
 * with one subclass and a depreciation method. Each is persisted so its Id exists before use. It
 * then inserts two assets that point at those Ids, runs GenerarDepreciacion for 1 and 2026, and
 * prints one line per asset of the class from the asset report. Every object shares the one
 * connection cn, which is closed only at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.ActivosFijos.Logic.Depreciacion;
using Galnelin.ActivosFijos.Logic.Reportes;
using Galnelin.Core.Tools;

// Registers two assets, generates their first month of depreciation and prints the asset report.
string connectionString = Environment.GetEnvironmentVariable("ACTIVOS_DB")
    ?? "Host=localhost;Port=5432;User Id=postgres;Password=postgres;Database=activos";
var cn = new PgSqlConnection(connectionString);

var ubicacion = new Ubicacion(cn) { Nombre = "Oficina 2", Sucursal = "001", OperacionSql = OperacionSql.Insert };
ubicacion.Persist();
var modelo = new Modelo(cn) { Nombre = "Latitude 5440", OperacionSql = OperacionSql.Insert };
// The model is stored through its brand's Persist, which is where modelo gets the Id the assets
// below use as IdModelo.
new Marca(cn) { Nombre = "Dell", Modelos = new List<Modelo> { modelo }, OperacionSql = OperacionSql.Insert }.Persist();
var clase = new ActivoClase(cn)
{
    Nombre = "Equipo de computo", Codigo = "EQC", CuentaActivo = "1101", CuentaDepreciacion = "5101",
    CuentaDepreciacionAcumulada = "1201", OperacionSql = OperacionSql.Insert
};
// The subclass is added to the list before clase.Persist, so it is stored with the class and has
// the Id used as SubClaseId below.
clase.SubClases.Add(new ActivoSubClase(cn) { Nombre = "Laptops", Codigo = "-LP", OperacionSql = OperacionSql.Insert });
clase.Persist();
var lineal = new TipoDepreciacion(cn) { Nombre = "Linea recta", StoredProcedure = "sp_depreciacion_lineal", OperacionSql = OperacionSql.Insert };
lineal.Persist();

foreach (var (numero, valor) in new[] { (1, 1200m), (2, 2400m) })
{
    // Called anew on each pass, so the second asset's number follows the one just inserted.
    string siguiente = Activo.CodigoSiguiente(cn, clase, clase.SubClases[0]);
    new Activo(cn)
    {
        // Class code, subclass code and number are joined with no separator, e.g. EQC + -LP + 001
        // gives EQC-LP001.
        Codigo = clase.Codigo + clase.SubClases[0].Codigo + (siguiente == "" ? "001" : siguiente),
        Descripcion = "Laptop " + numero, Serie = "SN-" + numero, IdModelo = modelo.Id, IdProveedor = "P001",
        IdUbicacion = ubicacion.Id, FechaIngreso = new DateTime(2026, 1, 5), ValorAdquisicion = valor, ValorLibros = valor,
        MesesDepreciables = 10, ValorResidual = 200, Depreciable = true, AsignadoA = "E001", Responsable = "E001",
        IdMetodo = lineal.Id, IdMoneda = 1, IdDepartamento = 1, ClaseId = clase.Id, SubClaseId = clase.SubClases[0].Id,
        Sucursal = "001", ValorMercado = valor, ActivoCompra = new List<ActivoCompra>(), Campos = new List<ActivoCampo>(),
        OperacionSql = OperacionSql.Insert
    }.Persist();
}

new GenerarDepreciacion(cn, "ejemplo").Execute(1, 2026);

// The filter is raw SQL text on the report's alias i, so clase.Id is concatenated straight into
// it.
DataTable reporte = ReporteActivos.GetAll(cn, "i.clase_id = " + clase.Id, "1", new List<ReportField>(), "Libros");
Console.WriteLine("{0,-10} {1,-10} {2,12} {3,12} {4,12}", "codigo", "activo", "adquisicion", "depreciacion", "libros");
foreach (DataRow row in reporte.Rows)
{
    // N2 prints each amount with two decimals, right-aligned in 12 characters under the headings
    // above.
    Console.WriteLine("{0,-10} {1,-10} {2,12:N2} {3,12:N2} {4,12:N2}", row["codigo"], row["descripcion"],
        row["valor_adquisicion"], row["depreciacion_acumulada"], row["valor_libros"]);
}
cn.Close();

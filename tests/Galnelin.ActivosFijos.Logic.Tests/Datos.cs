using System;
using System.Collections.Generic;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.Core.Tools;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>
    /// The rows an asset needs, made through the library's own classes: a class with a subclass and a
    /// field, a location, a brand with a model and the straight-line method.
    /// </summary>
    public class Datos
    {
        public Datos(PgSqlConnection cn)
        {
            Cn = cn;
            string codigo = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
            Clase = new ActivoClase(cn)
            {
                Nombre = "Clase " + codigo, Codigo = codigo, CuentaActivo = "1101", CuentaDepreciacion = "5101",
                CuentaDepreciacionAcumulada = "1201", OperacionSql = OperacionSql.Insert
            };
            Clase.SubClases.Add(new ActivoSubClase(cn) { Nombre = "General", Codigo = "1", OperacionSql = OperacionSql.Insert });
            Clase.Campos.Add(new ActivoClaseCampo(cn) { Nombre = "Color", Descripcion = "Color", OperacionSql = OperacionSql.Insert });
            Clase.Persist();
            SubClase = Clase.SubClases[0];
            Campo = Clase.Campos[0];

            Ubicacion = new Ubicacion(cn) { Nombre = "Bodega " + codigo, Sucursal = "001", OperacionSql = OperacionSql.Insert };
            Ubicacion.Persist();
            Modelo = new Modelo(cn) { Nombre = "Modelo " + codigo, OperacionSql = OperacionSql.Insert };
            new Marca(cn) { Nombre = "Marca " + codigo, Modelos = new List<Modelo> { Modelo }, OperacionSql = OperacionSql.Insert }.Persist();
            Metodo = new TipoDepreciacion(cn) { Nombre = "Linea recta", StoredProcedure = "sp_depreciacion_lineal", OperacionSql = OperacionSql.Insert };
            Metodo.Persist();
        }

        public PgSqlConnection Cn { get; }
        public ActivoClase Clase { get; }
        public ActivoSubClase SubClase { get; }
        public ActivoClaseCampo Campo { get; }
        public Ubicacion Ubicacion { get; }
        public Modelo Modelo { get; }
        public TipoDepreciacion Metodo { get; }

        /// <summary>The code of the n-th asset of this class: the class and subclass codes, then three digits.</summary>
        public string Codigo(int n)
        {
            return Clase.Codigo + SubClase.Codigo + n.ToString("000");
        }

        /// <summary>
        /// A new asset bought on fecha for valor, with residual 200 and a straight-line schedule of meses
        /// months, stored with the purchase documents given, a field value and its estimated table.
        /// </summary>
        public Activo Activo(int n, decimal valor, DateTime fecha, int meses = 10, List<ActivoCompra> compras = null)
        {
            Activo activo = new Activo(Cn)
            {
                Codigo = Codigo(n), Descripcion = "Activo " + Codigo(n), Serie = "S-" + n, IdModelo = Modelo.Id,
                IdProveedor = "P001", IdUbicacion = Ubicacion.Id, FechaIngreso = fecha, ValorAdquisicion = valor,
                MesesDepreciables = meses, ValorResidual = 200, Depreciable = true, AsignadoA = "E001",
                Responsable = "E001", IdMetodo = Metodo.Id, ValorLibros = valor, IdMoneda = 1, IdDepartamento = 1,
                ClaseId = Clase.Id, SubClaseId = SubClase.Id, Sucursal = "001", ValorMercado = valor / 2,
                ActivoCompra = compras ?? new List<ActivoCompra>(),
                Campos = new List<ActivoCampo> { new ActivoCampo(Cn) { CampoId = Campo.Id, Valor = "Gris", OperacionSql = OperacionSql.ADD } },
                OperacionSql = OperacionSql.Insert
            };
            if (!activo.Persist())
                throw new InvalidOperationException("asset not stored");
            return activo;
        }
    }
}

/*
 * Maps rows of the activos.inventario table to an asset object that can be loaded, saved and
 * deleted, and adds static queries for listing assets, numbering codes and changing codes. Each
 * public operation passes a connection, a state object and an inner callback to a
 * TransactionReturner or TransactionRunner. The inner method builds SQL text with string.Format
 * and runs it on the connection and transaction it is given. Saving uses the inherited
 * osOperacionSql to choose INSERT or UPDATE, then saves purchase records and fields in the same
 * transaction and rebuilds the estimated depreciation table while that depreciation is not yet
 * used. Listing reads its target currency from a thread-static field that GetAll sets just before
 * it starts the query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.ActivosFijos.Logic.Depreciacion;

using Devart.Data.PostgreSql;
using System.Data;
using Galnelin.ActivosFijos.Logic.Reportes;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	/// <summary>
	/// Asset entity; the inherited base supplies pscConnection, osOperacionSql and GetNextId, which
	/// the methods below use.
	/// </summary>
	public class Activo : ActivosFijosBase
	{
        /// <summary>
        /// Report field list stored by the four-argument GetAll. Because it is static, each call
        /// replaces it for every instance and every thread.
        /// </summary>
        private static List<ReportField> fields;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connectionString">Cadena de Conexión</param>
		public Activo(string connectionString)
			: base(connectionString)
		{
            // New assets start with Estado "Activo"; InnerLoad replaces it with the stored value.
            Estado = "Activo";
		}

        public Activo(PgSqlConnection connection)
            : base(connection)
        {
            Estado = "Activo";
        }
		#region Properties
        /// <summary>
        /// Filled from the fechaposteo column on load; InnerPersist never writes it back.
        /// </summary>
        public DateTime FechaIngresoSistema { get; set; }
        public decimal TasaDepreciacion { get; set; }
        public int Id { get; set; }
		public string Codigo { get; set; }
		public string Nombre { get; set; }
		public string Descripcion { get; set; }
		/// <summary>
		/// -1 means no department: InnerLoad turns a NULL column into -1, and InnerPersist writes
		/// -1 back as NULL.
		/// </summary>
		public int IdDepartamento { get; set; }
		public int IdMoneda {get; set;}
		public int IdModelo { get; set; }
        /// <summary>
        /// Kept as text; InnerGetAll trims it and matches it against proveedores.codigoproveedor.
        /// </summary>
        public string IdProveedor { get; set; }
		public string Estado { get; set; }
		public string Serie { get; set; }
		public DateTime FechaIngreso { get; set; }
        public decimal ValorAdquisicion { get; set; }
        /// <summary>
        /// -1 means no location, with the same NULL mapping as IdDepartamento.
        /// </summary>
        public int IdUbicacion { get; set; }
		public int MesesDepreciables { get; set; }
        public decimal ValorResidual { get; set; }
        public bool Depreciable { get; set; }
        public decimal DepreciacionMes { get; set; }
        public decimal DepreciacionAcumuladaAnios { get; set; }
        public decimal DepreciacionAcumuladaMeses { get; set; }
        public decimal ValorLibros { get; set; }
        public string AsignadoA { get; set; }
		public string Responsable { get; set; }
		public int IdMetodo { get; set; }
		public decimal DepreciacionMensual { get; set; }
        public int ClaseId { get; set; }
        public int SubClaseId { get; set; }
        public string Sucursal { get; set; }
        public int TokenId { get; set; }
        /// <summary>
        /// Read from partida_ingreso on load, but it is not part of the INSERT or UPDATE column
        /// lists.
        /// </summary>
        public int PartidaIngreso { get; set; }
        /// <summary>
        /// Purchase records saved after a successful insert or update. When this list is null, the
        /// purchases, Campos and the depreciation table are all skipped.
        /// </summary>
        public List<ActivoCompra> ActivoCompra { get; set; }
        /// <summary>
        /// Persist walks this list whenever ActivoCompra is not null, so it must also be non-null
        /// in that case.
        /// </summary>
        public List<ActivoCampo> Campos { get; set; }
        public int IdStatus { get; set; }
        public decimal ValorMercado { get; set; }
        #endregion

        #region Data Access
        /// <summary>
        /// Loads by id through InnerLoad. A null result from the runner is reported as false;
        /// otherwise the callback's bool is returned.
        /// </summary>
        public override bool Load(int iId)
		{
			TransactionReturner r = new TransactionReturner();			
			object result = r.Run(pscConnection, iId, InnerLoad);			

			if(result == null)
				return false;
			return Convert.ToBoolean(result);
		}

        /// <summary>
        /// Loads in two steps: it first resolves the code to an id, then runs InnerLoad with that
        /// id in a second, separate runner call.
        /// </summary>
        public bool Load(string code)
        {
            string sql = @"SELECT id FROM activos.inventario WHERE codigo = '{0}'";

            sql = string.Format(sql, EscaparTexto(code));

            TransactionReturner r = new TransactionReturner();
            object result = r.Run(pscConnection, sql, InnerLoadByCode);

            // ExecuteScalar gives null when no row has the code, and a bool result is also treated
            // as not found. Only a returned id moves on to the second step.
            if (result == null || result is bool) return false;
            
            r = new TransactionReturner();
            result = r.Run(pscConnection, result, InnerLoad);

            if (result == null)
                return false;
            return Convert.ToBoolean(result);
        }

        protected object InnerLoadByCode(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // state is the complete SQL text built by Load(string).
            PgSqlCommand cmd = new PgSqlCommand(state.ToString(), cn, trans);
            return cmd.ExecuteScalar();
        }
	
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// Convert.ToInt32 accepts a boxed int from Load(int) as well as the scalar id returned
			// by InnerLoadByCode.
			int _id = Convert.ToInt32(state);

			string sql = string.Format(@"SELECT 
											id,
											modelo_id,
											proveedor_id,
											ubicacion_id,
											codigo,
											descripcion,
											serie,
											fecha_ingreso,
											valor_adquisicion,
											meses_depreciacion,
											valor_residual,
											depreciable,
											depreciacion_mes,
											asignado_a,
											responsable,
											metodo_depreciacion_id,
											valor_libros,
											depreciacion_acum_anios,
											depreciacion_acum_meses,
											moneda_id,
											estado,
											departamento_id,
											fechaposteo,
											tasa_depreciacion,
                                                clase_id,
                                                subclase_id,
                                                partida_ingreso,
                                                sucursal,
                                                depreciacion_token_id,
                                                status_id,
                                                valor_mercado
										FROM activos.inventario
										WHERE id = {0}",
									_id);

			// Columns are read by ordinal, so the order in the SELECT must match the indexes used
			// below.
			PgSqlDataReader dr = new PgSqlCommand(sql, pscConnection,trans).ExecuteReader();

			if(dr.Read())
			{
				Id = dr.GetInt32(0);		
				IdModelo = dr.GetInt32(1);
                IdProveedor = dr.GetString(2);
				// A NULL location or department becomes -1. The other columns are read without a
				// NULL check, so they are expected to hold values.
				IdUbicacion = dr.IsDBNull(3) ? -1 : dr.GetInt32(3);
				Codigo = dr.GetString(4);
				Descripcion = dr.GetString(5);
				Serie = dr.GetString(6);
				FechaIngreso = dr.GetDateTime(7);
                ValorAdquisicion = dr.GetDecimal(8);		
				MesesDepreciables = dr.GetInt32(9);
				ValorResidual = dr.GetDecimal(10);
				Depreciable = dr.GetBoolean(11);
				DepreciacionMes = dr.GetDecimal(12);
                AsignadoA = dr.GetString(13);
				Responsable = dr.GetString(14);
				IdMetodo = dr.GetInt32(15);
				ValorLibros = dr.GetDecimal(16);
                DepreciacionAcumuladaAnios = dr.GetDecimal(17);
                DepreciacionAcumuladaMeses = dr.GetDecimal(18);
				IdMoneda = dr.GetInt32(19);
				Estado = dr.GetString(20);
				IdDepartamento = dr.IsDBNull(21) ? -1 : dr.GetInt32(21);
                FechaIngresoSistema = dr.GetDateTime(22);
				TasaDepreciacion = dr.GetDecimal(23);
                ClaseId = dr.GetInt32(24);
                SubClaseId = dr.GetInt32(25);
                PartidaIngreso = dr.GetInt32(26);
                Sucursal = dr.GetString(27);
                TokenId = dr.GetInt32(28);
                IdStatus = dr.GetInt32(29);
                ValorMercado = dr.GetDecimal(30);
				// The reader is closed on both paths before returning, so the connection is free
				// for the next command.
				dr.Close();
				return true;
			}
			dr.Close();
			return false;
		}

		/// <summary>
		/// Runs InnerPersist with null state; the inherited osOperacionSql decides between insert
		/// and update.
		/// </summary>
		public override bool Persist()
		{
			TransactionReturner r = new TransactionReturner();
			object result = r.Run(pscConnection, null, InnerPersist);

			if(result == null)
				return false;
			return Convert.ToBoolean(result);
		}
		
		public object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			string sql = "";
			int result;

			switch(this.osOperacionSql)
			{
				case Galnelin.Core.Tools.OperacionSql.soInsertar:
					// The values are formatted with InvariantCulture, so a decimal such as 1234.5
					// is written with a period even under a Spanish culture. Depreciable is
					// written as True or False. FechaIngreso is formatted as yyyy/MM/dd HH:mm to
					// match the to_timestamp pattern 'YYYY/MM/DD HH24:MI', so 5 March 2020 14:07
					// becomes 2020/03/05 14:07 and the seconds are dropped.
					sql = @"INSERT INTO activos.inventario (
												id,
												modelo_id,
												proveedor_id,
												ubicacion_id,
												codigo,
												descripcion,
												serie,
												fecha_ingreso,
												valor_adquisicion,
												meses_depreciacion,
												valor_residual,
												depreciable,
												depreciacion_mes,
												asignado_a,
												responsable,
												metodo_depreciacion_id,
												valor_libros,
												depreciacion_acum_anios,
												depreciacion_acum_meses,
												moneda_id,
												estado,
												departamento_id,
												tasa_depreciacion,
                                                clase_id,
                                                subclase_id,
                                                sucursal,
                                                depreciacion_token_id,
                                                status_id,
                                                valor_mercado
								) VALUES 
												({0}, 
												{1},
												'{2}',
												{3},
												'{4}',
												'{5}',
												'{6}',
												to_timestamp('{7}', 'YYYY/MM/DD HH24:MI'),
												{8},
												{9},
												{10},
												{11},
												{12},
												'{13}',
												'{14}',
												{15},
												{16},
												{17},
												{18},
												{19},
												'{20}',
												{21},
												{22},
                                                {23},
                                                {24},
                                                '{25}',
                                                {26},
                                                {27},
                                                {28})";
					//Recupero el próximo Id de acuerdo con la Secuencia Apropiada para este proceso
					Id = this.GetNextId("activos.activo_id");

					// The new id is taken from the activos.activo_id sequence before formatting,
					// so placeholder {0} and the child records below both receive it.
					break;
				// The update uses the same placeholder numbers as the insert, so a single
				// string.Format call serves both cases; {0} appears only in the WHERE clause here.
				case Galnelin.Core.Tools.OperacionSql.soActualizar:
					sql = @"UPDATE activos.inventario SET 
									modelo_id = {1},
									proveedor_id = '{2}',
									ubicacion_id = {3},
									codigo = '{4}',
									descripcion = '{5}',
									serie = '{6}',
									fecha_ingreso = to_timestamp('{7}', 'YYYY/MM/DD HH24:MI'),
									valor_adquisicion = {8},
									meses_depreciacion = {9},
									valor_residual = {10},
									depreciable = {11},
									depreciacion_mes = {12},
									asignado_a = '{13}',
									responsable = '{14}',
									metodo_depreciacion_id = {15},
									valor_libros = {16},
									depreciacion_acum_anios = {17},
									depreciacion_acum_meses = {18},
									moneda_id = {19},
									estado = '{20}',
									departamento_id = {21},
									tasa_depreciacion = {22},
                                                                clase_id = {23},
                                                                subclase_id = {24},
                                                                sucursal = '{25}',
                                                                depreciacion_token_id = {26},
                                                                status_id = {27},
                                                                valor_mercado = {28}
									WHERE id = {0}";
					break;
			}

			// Formateo el SQL Correspondiente
			sql = string.Format(CultureInfo.InvariantCulture, sql,
				Id,
				IdModelo,
				EscaparTexto(IdProveedor),
                IdUbicacion != -1 ? IdUbicacion.ToString() : "null",
				EscaparTexto(Codigo),
				EscaparTexto(Descripcion),
				EscaparTexto(Serie),
				FechaIngreso.ToString("yyyy/MM/dd HH:mm"),
				ValorAdquisicion,
				MesesDepreciables,
				ValorResidual,
				Depreciable,
				DepreciacionMes,
				EscaparTexto(AsignadoA),
				EscaparTexto(Responsable),
				IdMetodo,
				ValorLibros,
				DepreciacionAcumuladaAnios,
				DepreciacionAcumuladaMeses,
				IdMoneda,
				EscaparTexto(Estado),
                IdDepartamento != -1 ? IdDepartamento.ToString() : "null",
				TasaDepreciacion,
                ClaseId,
                SubClaseId,
                EscaparTexto(Sucursal),
                TokenId,
                IdStatus,
                ValorMercado
                );

            // ExecuteNonQuery returns the number of affected rows. Success means exactly one row,
            // whether the statement was an insert or an update.
            result = (new PgSqlCommand(sql, cn, trans)).ExecuteNonQuery();

            // Child records and the depreciation table are handled only when the row was written
            // and ActivoCompra is set. Otherwise the result is simply whether one row was
            // affected.
            if(result == 1 && ActivoCompra != null)
			{

                foreach (ActivoCompra compra in ActivoCompra)
                {
                    // Each child receives the asset id before its own InnerPersist runs on the
                    // same connection and transaction. The first child that returns false ends the
                    // save with false.
                    compra.ActivoId = Id;
                    if (!(bool)compra.InnerPersist(cn, trans, null))
                        return false;
                }

                foreach (ActivoCampo campo in Campos)
				{
					campo.ActivoId = Id;
					if(!(bool)campo.InnerPersist(cn, trans, null))
						return false;
				}

                // Loads the depreciation method selected by IdMetodo; that method generates the
                // schedule.
                TipoDepreciacion tipo = new TipoDepreciacion(cn);
                tipo.InnerLoad(cn, trans, IdMetodo);

                // The estimated schedule is rebuilt only while this asset's depreciation is
                // unused: the existing estimates are deleted, then regenerated. Once the
                // depreciation is in use, the existing schedule is left as it is.
                if (!tipo.IsDepreciationUsed(cn, trans, Id))
                {
                    tipo.DeleteDepreciacionEstimada(cn, trans, Id);

                    if (!GenerarTablaDepreciacion(cn, trans, tipo))
                        return false;
                }

				return true;
			}
            else
            {
                return result == 1;
            }
		}

		/// <summary>
		/// Success means the calculation returned a table with at least one row. A null or empty
		/// table gives false, and InnerPersist then returns false.
		/// </summary>
		private bool GenerarTablaDepreciacion(PgSqlConnection cn, PgSqlTransaction trans, TipoDepreciacion tipo)
		{
            // The values go to the calculation as one list, in this order: id, acquisition value,
            // depreciable months, accumulated years depreciation, residual value, entry date.
            ArrayList parametros = new ArrayList()
            { 
                Id, 
                ValorAdquisicion, 
                MesesDepreciables, 
                DepreciacionAcumuladaAnios, 
                ValorResidual ,
                FechaIngreso};


            DataTable tablaDepreciacion = (DataTable)tipo.InnerCalcularDepreciacion(cn, trans, parametros);

            if (tablaDepreciacion != null && tablaDepreciacion.Rows.Count > 0)
                return true;
            else
                return false;
		}

        /// <summary>
        /// Calls the database function activos.sp_insertar_partida_ingreso with the asset id and
        /// reports whether it returned at least one row.
        /// </summary>
        private bool GenerarContabilidad(PgSqlConnection cn, PgSqlTransaction trans)
        {
            PgSqlCommand cmd = new PgSqlCommand(string.Format(@"SELECT * FROM activos.sp_insertar_partida_ingreso({0})", Id), cn, trans);
            PgSqlDataReader dr = cmd.ExecuteReader();

            bool generada = dr.Read();
            dr.Close();
            return generada;
        }

		/// <summary>
		/// Deletes the row with the current Id through InnerRemove; a null runner result becomes
		/// false.
		/// </summary>
		public override bool Remove()
		{
			TransactionReturner r = new TransactionReturner();
			object result = r.Run(pscConnection, null, InnerRemove);			

			if(result == null)
				return false;
			return Convert.ToBoolean(result);
		}
		
		protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			string sql = string.Format(@"DELETE FROM activos.inventario WHERE id = {0}", Id);

			PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);			

			// True only when exactly one row was removed, so an id that is not in the table gives
			// false.
			return cmd.ExecuteNonQuery() == 1;
		}

        /// <summary>
        /// Sets the currency and report fields before the query runs. _moneda is per-thread, so
        /// InnerGetAll sees this value when it runs on the same thread.
        /// </summary>
        public static DataTable GetAll(PgSqlConnection cn, string where, string moneda, List<ReportField> _fields)
        { 
            _moneda = moneda;
            fields = _fields;

            TransactionReturner r = new TransactionReturner();
            return r.Run(cn, where, InnerGetAll) as DataTable;
        }

        /// <summary>
        /// Same listing with currency code "1"; fields keeps whatever an earlier call stored.
        /// </summary>
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            _moneda = "1";

            TransactionReturner r = new TransactionReturner();
            return r.Run(cn, where, InnerGetAll) as DataTable;
        }

        /// <summary>
        /// state is a WHERE condition without the keyword, and an empty string lists every asset.
        /// Amounts are converted by activos.sp_cambio from each row's own currency to _moneda.
        /// </summary>
        protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        { 
			// The inner joins drop assets that have no matching model, brand, department, branch,
			// city, class or currency row. Location and supplier are outer joins, so those names
			// may be null. For example, state "i.clase_id = 3" becomes " WHERE i.clase_id = 3"
			// placed before ORDER BY.
			string sql = string.Format(@"SELECT
						i.id, 
										i.modelo_id,
										i.proveedor_id,
										i.ubicacion_id,
										i.codigo,
										i.descripcion,
										i.serie,
										i.fecha_ingreso,
										activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion) as valor_adquisicion,
										activos.sp_cambio(i.moneda_id, '{1}', i.valor_residual) as valor_residual,
										i.depreciable,
										i.asignado_a,
										i.responsable,
										activos.sp_cambio(i.moneda_id, '{1}', i.valor_libros) as valor_libros,
										activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_anios) as depreciacion_acum_anios,
										activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_meses) as depreciacion_acum_meses,
										activos.sp_cambio(i.moneda_id, '{1}', COALESCE(i.depreciacion_acum_anios, 0) + COALESCE(i.depreciacion_acum_meses, 0)) AS depreciacion_acumulada,
                                        activos.sp_cambio(i.moneda_id, '{1}', i.valor_adquisicion - i.valor_residual) as valor_depreciar,
                                        activos.sp_cambio(i.moneda_id, '{1}', i.depreciacion_acum_anios + i.depreciacion_acum_meses) as depreciacion_acum,
										i.moneda_id,
										i.estado,
										i.departamento_id,
										m.nombre as modelo_nombre,
										ma.nombre as marca_nombre,
                                        ma.id as marca_id,
										p.nombre as proveedor_nombre,
										u.nombre as ubicacion_nombre,
										u.sucursal,
										suc.descripcion as sucursal_nombre,
										suc.pais,
										ciu.nombre as ciudad_nombre,
										d.descripcion as departamento_nombre,
                                        i.clase_id,
                                        c.nombre as clase_nombre,
                                        mo.descripcion as moneda_nombre,
                                        i.status_id
										FROM 
                                            activos.inventario i inner join
                                            activos.modelos m on (i.modelo_id = m.id) inner join
                                            activos.marcas ma on (m.marca_id = ma.id) left outer join
                                            activos.ubicaciones u on (i.ubicacion_id = u.id) inner join
                                            activos.vw_departamentos d on (i.departamento_id = d.id) left outer join
                                            public.proveedores p on (trim(i.proveedor_id) = trim(p.codigoproveedor)) inner join
                                            public.localidades suc on (i.sucursal = suc.sucursal) inner join
                                            public.ciudades ciu on (suc.codigociudad = ciu.codigociudad) inner join
                                            activos.clases c on (i.clase_id = c.id) inner join
                                            contabilidad.monedas mo on (i.moneda_id = mo.codigomoneda)
										{0}
										ORDER BY codigo",
										state.ToString() == "" ? "" : " WHERE " + state.ToString(),
                                        EscaparTexto(_moneda));

			DataTable dt = new DataTable();
            // The adapter is built on cn alone, without the transaction the runner passes in.
            PgSqlDataAdapter da = new PgSqlDataAdapter(sql, cn);

			da.Fill(dt);
			return dt;
        }

		#endregion

		#region ActivoSave
		/// <summary>
		/// Returns the Clases.Activos value for this entity.
		/// </summary>
		public override Galnelin.Core.Tools.Clases getType()
		{
            return Galnelin.Core.Tools.Clases.Activos;
		}		
		#endregion

		public Activo Clone()
		{
			// MemberwiseClone is shallow: the copy shares the same ActivoCompra and Campos list
			// instances and every other reference-type field.
			return (Activo)MemberwiseClone();
		}


		/// <summary>
		/// Reset leaves all properties unchanged.
		/// </summary>
		public override void Reset()
		{
		}

        /// <summary>
        /// Returns the next code suffix for a class and subclass pair. The runner result is turned
        /// into text with ToString, so the callback must not return null.
        /// </summary>
        public static string CodigoSiguiente(PgSqlConnection cn, ActivoClase clase, ActivoSubClase subClase)
        {
            List<int> parameters = new List<int>()
            {
                clase.Id,
                subClase.Id
            };

            TransactionReturner r = new TransactionReturner();
            return r.Run(cn, parameters, InnerCodigoSiguiente).ToString();
        }

        private static object InnerCodigoSiguiente(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Takes the highest code for the pair, drops its first six characters and adds one to
            // the rest, padded to three digits. For example, a highest code ABCDEF007 gives suffix
            // 007, then 7 + 1 = 8, and the result is "008". A suffix that contains a hyphen yields
            // no row.
            string sql = string.Format(@"select lpad(trim(to_char(to_number(substring(codigo from 7 for (char_length(codigo) - 6)), '99990') + 1, '99990')), 3, '0')
                                        from (select max(codigo) as codigo from activos.inventario where clase_id = {0} and subclase_id = {1}) a
                                        where position('-' in substring(codigo from 7 for (char_length(codigo) - 6))) = 0", (state as List<int>)[0], (state as List<int>)[1]);

            PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);
            PgSqlDataReader dr = cmd.ExecuteReader();

            string codigo = "";
            // When no row comes back, either because the pair has no codes (max is NULL) or
            // because the suffix has a hyphen, the result is an empty string.
            if(dr.Read())
            {
                codigo = dr.GetString(0);
            }
            dr.Close();

            return codigo;
        }

        /// <summary>
        /// Counts estimated depreciation rows for the asset dated on or after fechaInicio, run
        /// directly on cn without a transaction runner. The date is formatted dd/MM/yyyy to match
        /// 'DD/MM/YYYY', so the time of day is dropped.
        /// </summary>
        public static int MesesPorDepreciar(PgSqlConnection cn, int activoId, DateTime fechaInicio)
        {
            PgSqlCommand cmd = new PgSqlCommand(string.Format(@"SELECT COUNT(*) FROM activos.depreciaciones_estimadas WHERE activo_id = {0} and fecha >= to_timestamp('{1}', 'DD/MM/YYYY')", activoId, fechaInicio.ToString("dd/MM/yyyy")), cn);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Packs the four strings in the order InnerChangeCode reads them. TransactionRunner's Run
        /// returns nothing here, so the caller gets no success value.
        /// </summary>
        public static void ChangeCode(PgSqlConnection cn, string originalId, string newCode, string clase, string subclase)
        {
            TransactionRunner r = new TransactionRunner();
            List<string> parametros = new List<string>()
            {
                originalId,
                newCode,
                clase,
                subclase
            };

            r.Run(cn, parametros, InnerChangeCode);
        }

        private static void InnerChangeCode(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // The class and subclass are looked up by their codes, and the subclass must belong to
            // that class. A code that matches nothing makes its subquery set the column to NULL.
            // The id is compared as quoted text.
            string sql = string.Format(@"UPDATE activos.inventario 
                SET codigo = '{1}', 
                    clase_id = (select id from activos.clases where codigo = '{2}'),  
                    subclase_id = (select id from activos.subclases where codigo = '{3}' AND clase_id = (select id from activos.clases where codigo = '{2}'))
                where id = '{0}'", EscaparTexto((state as List<string>)[0]),
                                EscaparTexto((state as List<string>)[1]),
                                EscaparTexto((state as List<string>)[2]),
                                EscaparTexto((state as List<string>)[3]));
            new PgSqlCommand(sql, cn, trans).ExecuteNonQuery();
            
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// it's becomes it''s. Null stays null, and string.Format writes it as empty text.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Each thread has its own copy of the currency code, so GetAll calls on different threads
        /// do not overwrite each other's value. It must be set on the same thread before
        /// InnerGetAll runs.
        /// </summary>
        [ThreadStatic]
        private static string _moneda;
    }
}

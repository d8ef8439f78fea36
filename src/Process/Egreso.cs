/*
 * Stores, reads and lists activos.egresos rows tied to one asset, and runs the database steps that
 * follow. Load, Execute, GenerarTransaccionContable and GetAll each hand a private worker and a
 * state value to TransactionReturner.Run. Execute checks the asset's Estado, inserts the row
 * through Persist and then writes a NotaActivo that quotes the new Id. GenerarTransaccionContable
 * sets the asset's Estado to the TipoEgreso name and calls activos.sp_generar_contabilidad_egreso.
 * GenerarDepreciacion calls the depreciation function on a transaction the caller supplies.
 */
using System;
using System.Globalization;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.Core.Tools;

namespace Galnelin.ActivosFijos.Logic.Process
{
    public class Egreso : AMovimiento
    {
        public Egreso(PgSqlConnection cn, String _user) : base(cn, _user) { }
        public int IdTipoEgreso { get; set; }
        public String Beneficiario { get; set; }
        public decimal PrecioVenta { get; set; }
        public decimal ValorLibros { get; set; }
        public String Observaciones { get; set; }
        /// <summary>
        /// Partida is filled only by InnerLoad from partida_egreso; Persist neither inserts nor
        /// updates it.
        /// </summary>
        public int Partida { get; set; }

        public override bool Load(int id)
        {
            // The id goes to Run as the state value, which InnerLoad converts back with
            // Convert.ToInt32.
            var tr = new TransactionReturner();
            object o = tr.Run(Connection, id, InnerLoad);

            // A null result from Run gives false; otherwise the worker's bool decides, so an id
            // with no row also gives false.
            if (o == null)
            {
                return false;
            }
            return Convert.ToBoolean(o);
        }

        protected Object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // The column order here fixes the ordinals read below, so adding a column means
            // shifting those indexes.
            var cmd = new PgSqlCommand(String.Format(@"SELECT id, 
								codigo, 
								fecha, 
								activo_id,
								tipo_egreso_id, 
								beneficiario,
								precio_venta,
								valor_libros,
								observaciones,
                                partida_egreso
						FROM activos.egresos
						WHERE id = {0}", Convert.ToInt32(state)), cn, trans);
            PgSqlDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                // Fields are set only when a row exists; when there is no row the object keeps its
                // previous values.
                Id = dr.GetInt32(0);
                Codigo = dr.GetString(1);
                Fecha = dr.GetDateTime(2);
                IdActivo = dr.GetInt32(3);
                IdTipoEgreso = dr.GetInt32(4);
                Beneficiario = dr.GetString(5);
                PrecioVenta = dr.GetDecimal(6);
                ValorLibros = dr.GetDecimal(7);
                Observaciones = dr.GetString(8);
                Partida = dr.GetInt32(9);
                dr.Close();
                return true;
            }
            dr.Close();
            return false;
        }

        public override bool Execute()
        {
            var tr = new TransactionReturner();
            object o = tr.Run(Connection, null, InnerExecute);

            if (o == null)
            {
                return false;
            }
            return Convert.ToBoolean(o);
        }

        private object InnerExecute(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // A missing asset returns false and writes nothing, but an asset that exists and fails
            // ValidateActivo throws, so callers see two different kinds of failure.
            var activo = new Activo(cn);
            if (activo.Load(IdActivo))
            {
                if (ValidateActivo(activo))
                {
                    // Insert is requested before Persist, which assigns Id from activos.egreso_id
                    // when inserting. The note below quotes that Id, so Persist must run first.
                    // Persist's bool result is not checked.
                    this.OperacionSql = OperacionSql.Insert;
                    Persist(cn, trans);

                    // The note uses the same connection and transaction as the insert, takes
                    // DateTime.Now as its date rather than Fecha, and names the Egreso Id and the
                    // constructor's user.
                    var na = new NotaActivo(cn)
                    {
                        IdActivo = IdActivo,
                        Fecha = DateTime.Now,
                        Nota = String.Format("Se ha dado egreso al activo, codigo del egreso: {0}, egreso realizado por {1}.", Id, user),
                        OperacionSql = OperacionSql.Insert
                    };
                    na.InnerPersist(cn, trans, null);

                    return true;
                }
                throw new ApplicationException("El activo no puede ser dado de baja. Esto puede deberse a que ya fue dado de baja.");
            }
            return false;
        }

        /// <summary>
        /// Passes the asset id, Fecha's month and year, Fecha as MM/DD/YYYY text, the literal
        /// 'Egreso', the user and this Id; for a Fecha in March the month argument is 3. The scalar
        /// result is discarded, and the caller owns the transaction.
        /// </summary>
        public void GenerarDepreciacion(PgSqlConnection cn, PgSqlTransaction trans)
        {
           var t = new PgSqlCommand(String.Format("SELECT * FROM activos.sp_generar_depreciacion_fecha({0}, {1}, {2}, TO_DATE('{3}', 'MM/DD/YYYY'), '{4}', '{5}', {6})", IdActivo, Fecha.Month, Fecha.Year, Fecha.ToString("MM/dd/yyyy"), "Egreso", this.user, Id), cn, trans);
           t.ExecuteScalar();
        }

        private static bool ValidateActivo(Activo activo)
        {
            // ToLower makes the check case-insensitive, so 'Activo' and 'ACTIVO' pass and any
            // other Estado fails.
            return activo.Estado.ToLower() == "activo";
        }

        public int GenerarTransaccionContable()
        {
            var tr = new TransactionReturner();
            // Run gets an empty state, and its result goes through Convert.ToInt32, so 0 comes
            // back when the asset cannot be loaded.
            return Convert.ToInt32(tr.Run(Connection, "", CrearTransaccionContable));
        }

        private Object CrearTransaccionContable(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            var sql = "select * from activos.sp_generar_contabilidad_egreso({0})";
            sql = String.Format(sql, this.Id);
            var _activo = new Activo(cn);
            // Estado is overwritten with the TipoEgreso's Nombre before the accounting function
            // runs, in the same transaction. Afterwards the asset passes ValidateActivo only if
            // that name is 'activo' in some casing.
            if (_activo.Load(this.IdActivo))
            {
                var egreso = new TipoEgreso(cn);
                egreso.Load(this.IdTipoEgreso);
                _activo.Estado = egreso.Nombre;
                _activo.OperacionSql = OperacionSql.Update;
                _activo.InnerPersist(cn, trans, null);
                return new PgSqlCommand(sql, cn, trans).ExecuteScalar();
            }

            return 0;
        }

        /// <summary>
        /// Builds an INSERT or UPDATE from osOperacionSql and returns true only when exactly one
        /// row is affected.
        /// </summary>
        public override bool Persist(PgSqlConnection cn, PgSqlTransaction trans)
        {
            String sql = "";

            switch (osOperacionSql)
            {   
                case OperacionSql.Insert:
                    // Numbers and the date are formatted into the text, while codigo, beneficiario
                    // and observaciones travel as named parameters. Slots {1}, {5} and {8} are
                    // absent from the template, so String.Format ignores those arguments.
                    sql = @"INSERT INTO activos.egresos 
							(id, 
							codigo, 
							fecha, 
							activo_id, 
							tipo_egreso_id, 
							beneficiario, 
							precio_venta,
							valor_libros,
							observaciones )
					VALUES (
							{0},
							:codigo,
							to_timestamp('{2}', 'YYYY/MM/DD HH24:MI'),
							{3},
							{4},
							:beneficiario,
							{6},
							{7},
							:observaciones)";
                    // The new Id is taken before formatting, so after the insert the object holds
                    // the inserted row's id.
                    Id = GetNextId("activos.egreso_id");
                    // InvariantCulture keeps a decimal point in money values, so PrecioVenta
                    // 1234.5 is written as 1234.5 and not 1234,5. The date text matches the
                    // pattern YYYY/MM/DD HH24:MI.
                    sql = String.Format(CultureInfo.InvariantCulture, sql, Id,
                        Codigo,
                        Fecha.ToString("yyyy/MM/dd HH:mm"),
                        IdActivo,
                        IdTipoEgreso,
                        Beneficiario,
                        PrecioVenta,
                        ValorLibros,
                        Observaciones);
                    break;
                case OperacionSql.Update:

                    // Update leaves codigo, fecha and activo_id as stored and rewrites only the
                    // type, beneficiario, amounts and observaciones of row Id.
                    sql = @"UPDATE activos.egresos SET
								tipo_egreso_id = {1},
								beneficiario = :beneficiario,
								precio_venta = {3},
								valor_libros = {4},
								observaciones = :observaciones
							WHERE id = {0}";

                    sql = String.Format(CultureInfo.InvariantCulture, sql, Id,
                        IdTipoEgreso,
                        Beneficiario,
                        PrecioVenta,
                        ValorLibros,
                        Observaciones);
                    break;
            }

            PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);
            // codigo is bound only for Insert because the UPDATE text has no :codigo; null text
            // values are sent as empty strings.
            if (osOperacionSql == OperacionSql.Insert)
            {
                cmd.Parameters.AddWithValue("codigo", Codigo ?? String.Empty);
            }
            if (osOperacionSql == OperacionSql.Insert || osOperacionSql == OperacionSql.Update)
            {
                cmd.Parameters.AddWithValue("beneficiario", Beneficiario ?? String.Empty);
                cmd.Parameters.AddWithValue("observaciones", Observaciones ?? String.Empty);
            }
            return cmd.ExecuteNonQuery() == 1;
        }

        public static System.Data.DataTable GetAll(PgSqlConnection cn, String where)
        {
            var tr = new TransactionReturner();
            var o = tr.Run(cn, where, InnerGetAll);
            return (o as System.Data.DataTable);
        }

        private static Object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // A non-empty filter is appended after ' AND ', which extends the inner join's ON
            // condition (e.activo_id = i.id), so rows that fail it drop out; an empty string adds
            // nothing. The filter may use the aliases e, te, i, m, ma, c, d, mo and p. Providers
            // are matched on trimmed codes through an outer join, so proveedor_nombre is null when
            // none matches.
            var da = new PgSqlDataAdapter(new PgSqlCommand(String.Format(@"select 
                            e.id,
                            e.fecha,
                            e.activo_id,
                            e.tipo_egreso_id,
                            e.beneficiario,
                            e.precio_venta,
                            e.observaciones,
                            e.partida_egreso,
                            te.nombre as tipo_egreso,
                            i.codigo as codigo_activo,
                            i.descripcion as descripcion_activo,
                            i.serie,
                            i.valor_adquisicion,
                            i.valor_residual,
                            i.moneda_id,
                            i.valor_libros,
                            mo.descripcion as moneda,
                            i.depreciacion_acum_meses + i.depreciacion_acum_anios as depreciacion_acum,
                            m.nombre as nombre_modelo,
                            ma.nombre as nombre_marca,
                            c.nombre as nombre_categoria,
                            d.descripcion as descripcion_departamento,
                            p.nombre as proveedor_nombre
                        from
                            activos.egresos e inner join
                            activos.tipos_egresos te on (e.tipo_egreso_id = te.id) inner join
                            (
                              activos.inventario i inner join
                              activos.modelos m on (i.modelo_id = m.id) inner join
                              activos.marcas ma on (m.marca_id = ma.id) inner join
                              activos.clases c on (i.clase_id = c.id) inner join
                              activos.vw_departamentos d on (i.departamento_id = d.id) inner join
                              contabilidad.monedas mo on (i.moneda_id = mo.codigomoneda) left outer join
                              public.proveedores p on (trim(i.proveedor_id) = trim(p.codigoproveedor))
                            ) on (e.activo_id = i.id)
                         {0}
                        order by fecha", state.ToString() == "" ? "" : " AND " + state.ToString()), cn));
            var dtReturn = new System.Data.DataTable();
            da.Fill(dtReturn);
            return dtReturn;
        }

        /// <summary>
        /// Removing an Egreso is not supported; this overload always throws.
        /// </summary>
        public override bool Remove(PgSqlConnection cn, PgSqlTransaction trans)
        {
            throw new NotImplementedException();
        }
    }
}

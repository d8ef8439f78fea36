/*
 * Maps one row of activos.inventario_compras to an object: the purchase record of an asset, with
 * description, type, invoice, cheque, account and bank code. The object is loaded, inserted or
 * updated, and deleted through TransactionReturner delegates. A missing bank code is held as -1 in
 * memory and written as SQL null. GetAll joins each purchase to the matching cheque and bank rows
 * in the public schema. GetBancos, GetCuentas and GetCheque read those tables directly with
 * parameters, to list banks, the accounts of a bank and the details of one cheque.
 */
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;
using System;
using System.Data;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class ActivoCompra : ActivosFijosBase
    {
        private ActivoCompra cBackup = null;

        public ActivoCompra(string connectionString) : base(connectionString)
        {

        }

        public ActivoCompra(PgSqlConnection connection) : base(connection)
        {

        }

        #region Propiedades

        public int Id { get; set; }

        public int ActivoId { get; set; }

        public string Descripcion { get; set; }

        public string Tipo { get; set; }

        public string NumeroFactura { get; set; }

        public string NumeroCheque { get; set; }
        public string NumeroCuenta { get; set; }

        /// <summary>
        /// -1 means no bank. Load sets it when codigo_banco is NULL, and InnerPersist writes null
        /// for it.
        /// </summary>
        public int CodigoBanco { get; set; }

        #endregion

        #region metodos publicos

        /// <summary>
        /// Returns true only if the purchase row was found. A null result from TransactionReturner
        /// counts as false.
        /// </summary>
        public override bool Load(int iId)
        {

            TransactionReturner oTrans =
                    new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                iId,
                new TransactionReturner.RunTransaction(InnerLoad)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        protected Object InnerLoad(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            // The id comes from Load as state and is converted to int before formatting.
            String sqlSelect = string.Format(@"SELECT 
										id,
										descripcion,
										tipo,
										numero_factura,
                                        numero_cheque,
                                        activo_id,
                                        codigo_banco,
                                        numero_cuenta
										FROM activos.inventario_compras
										WHERE id = {0}",
                                        Convert.ToInt32(state));

            PgSqlCommand cmdSelect =
                new PgSqlCommand(
                sqlSelect,
                this.pscConnection,
                trans
                );

            PgSqlDataReader reader =
                cmdSelect.ExecuteReader();

            if (reader.Read())
            {
                // Indexes follow the SELECT list, not the property order: activo_id is 5 and
                // numero_cuenta is 7. codigo_banco is the only column checked for NULL. A NULL in
                // any text column throws.
                this.Id = reader.GetInt32(0);
                this.Descripcion = reader.GetString(1);
                this.Tipo = reader.GetString(2);
                this.NumeroFactura = reader.GetString(3);
                this.NumeroCheque = reader.GetString(4);
                this.ActivoId = reader.GetInt32(5);
                this.CodigoBanco = reader.IsDBNull(6) ? -1 : reader.GetInt32(6);
                this.NumeroCuenta = reader.GetString(7);
                reader.Close();

                // Shallow snapshot of the loaded values. It holds only value fields and strings.
                this.cBackup = this.Clone();
                return true;
            }
            reader.Close();
            return false;
        }

        /// <summary>
        /// Inserts or updates in a transaction of its own, chosen by osOperacionSql.
        /// </summary>
        public override bool Persist()
        {

            TransactionReturner oTrans =
                            new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                null,
                new TransactionReturner.RunTransaction(InnerPersist)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        public Object InnerPersist(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {

            String sqlPersist = "";

            // ADD inserts under a new id and EDIT updates by Id. Any other operation leaves the
            // command text empty.
            switch (this.osOperacionSql)
            {
                case OperacionSql.ADD:
                    sqlPersist = @"INSERT INTO activos.inventario_compras (id, descripcion, tipo, numero_factura, numero_cheque, activo_id, numero_cuenta, codigo_banco) VALUES ({0}, :descripcion, :tipo, :numero_factura, :numero_cheque, {1}, :numero_cuenta, {2})";
                    // The new id is assigned before formatting, so the INSERT carries it and
                    // this.Id keeps it.
                    this.Id = this.GetNextId("activos.inventario_compra_id");

                    break;
                case OperacionSql.EDIT:
                    sqlPersist = @"UPDATE activos.inventario_compras SET descripcion = :descripcion, tipo = :tipo, numero_factura = :numero_factura, numero_cheque = :numero_cheque, activo_id = {1}, numero_cuenta = :numero_cuenta, codigo_banco = {2} WHERE id = {0}";
                    break;
                default:
                    break;
            }

            // {2} becomes the bare word null when CodigoBanco is -1, so the column is stored as
            // NULL. For example, Id 9, ActivoId 3 and CodigoBanco -1 end the VALUES list with 3,
            // :numero_cuenta, null.
            sqlPersist = string.Format(sqlPersist,
                    this.Id,
                    this.ActivoId,
                    this.CodigoBanco == -1 ? "null" : this.CodigoBanco.ToString()
                );

            PgSqlCommand cmdPersist =
                new PgSqlCommand(sqlPersist, cn, trans);

            // Each text value goes through a named parameter. A null is sent as an empty string,
            // so Load can read it back.
            cmdPersist.Parameters.AddWithValue("descripcion", this.Descripcion ?? "");
            cmdPersist.Parameters.AddWithValue("tipo", this.Tipo ?? "");
            cmdPersist.Parameters.AddWithValue("numero_factura", this.NumeroFactura ?? "");
            cmdPersist.Parameters.AddWithValue("numero_cheque", this.NumeroCheque ?? "");
            cmdPersist.Parameters.AddWithValue("numero_cuenta", this.NumeroCuenta ?? "");

            Int32 iRowsAffected = cmdPersist.ExecuteNonQuery();
            // Success means exactly one row changed.
            return iRowsAffected == 1;
        }

        public override bool Remove()
        {

            TransactionReturner oTrans =
                new TransactionReturner();

            Object oResult = oTrans.Run(
                this.pscConnection,
                null,
                new TransactionReturner.RunTransaction(InnerRemove)
                );

            if (oResult == null)
                return false;
            else
                return Convert.ToBoolean(oResult);
        }

        protected Object InnerRemove(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            Object state
            )
        {
            // Deletes by the current Id, which Load or an ADD Persist must have set.
            String sqlDelete =
                string.Format(@"DELETE FROM activos.inventario_compras WHERE id = {0}", this.Id);

            PgSqlCommand cmdDelete =
                new PgSqlCommand(
                    sqlDelete,
                    cn,
                    trans
                    );

            Int32 iRowsAffected = cmdDelete.ExecuteNonQuery();
            return iRowsAffected == 1;
        }

        /// <summary>
        /// where is raw SQL placed after WHERE, or nothing when it is empty.
        /// </summary>
        public static DataTable GetAll(
            PgSqlConnection cn,
            String where
            )
        {

            TransactionReturner tr = new TransactionReturner();

            return tr.Run(
                cn,
                where,
                new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;

        }

        protected static object InnerGetAll(
            PgSqlConnection cn,
            PgSqlTransaction trans,
            object state
            )
        {

            // The left join keeps every purchase. The cheque columns and bancodescripcion are NULL
            // unless a b_cheques row matches cheque number, bank code and account all together.
            // Cheques are inner-joined to b_banco first, so a cheque whose bank row is missing
            // does not match either. The filter text follows the joins, so columns in it can be
            // qualified with c, ck or b. No ORDER BY is given.
            String sqlReader =

                String.Format(
               @"SELECT 
                                c.id, 
								c.descripcion, 
								c.numero_factura,
								c.numero_cheque,
                                c.codigo_banco,
                                c.numero_cuenta,
                                c.tipo,
                                c.activo_id,
                                ck.numerocuenta,
                                ck.fecha,
                                ck.beneficiario,
                                ck.monto,
                                b.bancodescripcion
					 FROM activos.inventario_compras c left outer join
                                 (
                                    public.b_cheques ck inner join
                                    public.b_banco b on (ck.codigobanco = b.codigobanco)
                                ) on (c.numero_cheque = ck.numerodocumento and c.codigo_banco = ck.codigobanco and c.numero_cuenta = ck.numerocuenta)
						{0}", (state.ToString() == "" ? "" : "WHERE " + state.ToString()));

            PgSqlDataAdapter da = new PgSqlDataAdapter(sqlReader, cn);

            DataTable dt =
                new DataTable();


            da.Fill(dt);

            return dt;

        }

        /// <summary>
        /// Lists every bank sorted by description. The adapter fills a DataSet, and its first table
        /// is returned.
        /// </summary>
        public static DataTable GetBancos(PgSqlConnection cn)
        {
            PgSqlDataAdapter da =
                             new PgSqlDataAdapter(
                             "SELECT codigobanco, bancodescripcion FROM public.b_banco ORDER BY bancodescripcion", cn);

            DataSet ds =
                new DataSet();

            da.Fill(ds);

            return ds.Tables[0];
        }

        /// <summary>
        /// banco arrives as text and is cast to integer in SQL, so a non-numeric value fails in the
        /// database. A null banco is sent as DBNull, and the comparison with NULL matches no rows.
        /// </summary>
        public static DataTable GetCuentas(PgSqlConnection cn, string banco)
        {
            PgSqlDataAdapter da =
                             new PgSqlDataAdapter(
                             "SELECT numerocuenta FROM b_cuentasbancarias WHERE codigobanco = CAST(:banco AS integer)", cn);

            da.SelectCommand.Parameters.AddWithValue("banco", (object)banco ?? DBNull.Value);

            DataTable dt =
                new DataTable();

            da.Fill(dt);

            return dt;
        }

        /// <summary>
        /// Looks up a cheque by bank, account and document number, and returns its date,
        /// beneficiary and amount. A null account or cheque number becomes an empty string. A null
        /// bank becomes DBNull and matches nothing.
        /// </summary>
        public static DataTable GetCheque(PgSqlConnection cn, string banco, string cuenta, string ck)
        {
            PgSqlDataAdapter da =
                            new PgSqlDataAdapter(
                            @"SELECT fecha, beneficiario, monto 
                                        FROM public.b_cheques 
                                        WHERE
                                            codigobanco = CAST(:banco AS integer)
                                            AND numerocuenta = :cuenta
                                            AND numerodocumento = :ck", cn);

            da.SelectCommand.Parameters.AddWithValue("banco", (object)banco ?? DBNull.Value);
            da.SelectCommand.Parameters.AddWithValue("cuenta", cuenta ?? "");
            da.SelectCommand.Parameters.AddWithValue("ck", ck ?? "");

            DataTable dt =
                new DataTable();

            da.Fill(dt);

            return dt;
        }
        /// <summary>
        /// Reports INVENTARIO, as the other classes here do.
        /// </summary>
        public override Clases getType()
        {
            return Clases.INVENTARIO;
        }

        /// <summary>
        /// Shallow copy used by Load for the snapshot.
        /// </summary>
        public ActivoCompra Clone()
        {
            return (ActivoCompra)this.MemberwiseClone();
        }

        public override void Reset()
        {

        }

        #endregion
    }
}

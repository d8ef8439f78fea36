/*
 * Maps one row of activos.tipos_egresos (an id, a name and three account strings) onto this
 * object's properties and back. Load, Persist and Remove each hand an inner method to
 * TransactionReturner.Run along with the connection and a state value, then read the returned
 * object as a bool, with null counting as false. Persist chooses INSERT or UPDATE from the
 * inherited osOperacionSql field. Remove deletes by the current Id, so Id must first be set by
 * Load or by an earlier insert. The static GetAll returns matching rows as a DataTable.
 */
using System;
using System.Data;
using System.Text;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class TipoEgreso : ActivosFijosBase
    {
        public TipoEgreso(string connectionString):
        base(connectionString)
        {}

        public TipoEgreso (PgSqlConnection cn) : base(cn)
        {}
        
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string CuentaDebe { get; set; }
        public string CuentaDebe1 { get; set; }
        public string CuentaHaber { get; set; }
        
        /// <summary>
        /// The id travels as the state argument; InnerLoad reads it back with Convert.ToInt32 and
        /// returns true only when a row was found.
        /// </summary>
        public override bool Load(int iId)
        {
            TransactionReturner myTrans = new TransactionReturner();
            
            object rVal = myTrans.Run(pscConnection, iId, new TransactionReturner.RunTransaction(InnerLoad));
            if (rVal == null)
                return false;
            else 
                return Convert.ToBoolean(rVal);
        }

        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // The command uses the inherited pscConnection rather than the cn argument, together
            // with the transaction passed in; the id is formatted into the text, so 5 gives "WHERE
            // id = 5".
            PgSqlDataReader dr = (PgSqlDataReader)new PgSqlCommand
            (
                string.Format(
                @"SELECT 
												id,
												nombre,
												cuenta_debe,
                                                cuenta_haber,
                                                cuenta_debe1
										FROM activos.tipos_egresos
										WHERE id = {0}",Convert.ToInt32(state)
                             ), pscConnection, trans).ExecuteReader();
            
            // Columns are read by position in SELECT order, where cuenta_haber is index 3 and
            // cuenta_debe1 index 4, so the column list and these indexes must change together.
            if (dr.Read())
            {
                Id = dr.GetInt32(0);
                Nombre = dr.GetString(1);
                CuentaDebe = dr.GetString(2);
                CuentaHaber= dr.GetString(3);
                CuentaDebe1 = dr.GetString(4);
                dr.Close();
                return true;
            }
            dr.Close();
            return false;
        }
        
        public override bool Persist()
        {
            TransactionReturner myTrans = new TransactionReturner();
            object rVal = myTrans.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerPersist));
            if (rVal == null)
                return false;
            else 
                return Convert.ToBoolean(rVal);
        }

        protected object InnerPersist(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            string sql = "";
            switch (osOperacionSql)
            {
                case OperacionSql.Insert:
                    sql = @"INSERT INTO activos.tipos_egresos (id, nombre, cuenta_debe, cuenta_haber, cuenta_debe1) VALUES ({0}, :nombre, :cuenta_debe, :cuenta_haber, :cuenta_debe1 )";
                    // Insert takes a fresh Id through GetNextId before formatting, so the new
                    // value fills {0} and stays on the object for later Update or Remove calls.
                    Id = GetNextId("activos.tipo_activo_id");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.tipos_egresos SET nombre = :nombre, cuenta_debe = :cuenta_debe, cuenta_haber = :cuenta_haber, cuenta_debe1 = :cuenta_debe1  WHERE id = {0}";
                    break;
            }
            
            // Only {0}, the Id, appears in either text; the other arguments are ignored, and the
            // four text values reach the database through the named parameters below, with null
            // sent as an empty string.
            sql = string.Format(sql, Id, Nombre, CuentaDebe, CuentaHaber, CuentaDebe1);
            PgSqlCommand command = new PgSqlCommand(sql, cn, trans);
            command.Parameters.AddWithValue("nombre", Nombre ?? "");
            command.Parameters.AddWithValue("cuenta_debe", CuentaDebe ?? "");
            command.Parameters.AddWithValue("cuenta_haber", CuentaHaber ?? "");
            command.Parameters.AddWithValue("cuenta_debe1", CuentaDebe1 ?? "");
            // Success means exactly one row changed; an Update whose Id matches no row returns
            // false.
            return command.ExecuteNonQuery() == 1;
        }
        
        public override bool Remove()
        {
            TransactionReturner myTrans = new TransactionReturner();
            object rVal = myTrans.Run(pscConnection, null, new TransactionReturner.RunTransaction(InnerRemove));
            if (rVal == null)
                return false;
            else 
                return Convert.ToBoolean(rVal);
        }

        protected object InnerRemove(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Deletes by the Id held on the object, not by a state argument.
            return new PgSqlCommand(string.Format("DELETE FROM activos.tipos_egresos WHERE id = {0}",Id),cn,trans).ExecuteNonQuery() == 1;
        }
        
        //Recupera todos los registros existentes en la clase
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner myTrans = new TransactionReturner();
            // The where text is the state; the result is cast with as, so anything other than a
            // DataTable comes back as null.
            return myTrans.Run(cn, @where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
        }
        
        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // An empty where string gives no WHERE clause and so returns every row; otherwise the
            // text follows "WHERE " as given, e.g. "nombre = 'x'" gives "... FROM
            // activos.tipos_egresos WHERE nombre = 'x'".
            string where = state.ToString();
            
            PgSqlDataAdapter da = new PgSqlDataAdapter
            (
                string.Format(
                   @"SELECT id, 
													nombre,
													cuenta_debe,
                                                    cuenta_haber,
                                                    cuenta_debe1
										FROM activos.tipos_egresos
										{0}",(where != "" ? "WHERE " + where : "")
                ), cn);
            
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public override Clases getType()
        {
            return Clases.Ubicacion;
        }
        public TipoEgreso Clone()
        {
            // MemberwiseClone copies every field, including references, without copying the
            // objects they point to.
            return (TipoEgreso)this.MemberwiseClone();
        }

        public override void Reset()
        {
        }
    }
}

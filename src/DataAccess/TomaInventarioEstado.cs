/*
 * Keeps the list of states a counted asset can be given, each an id and a description in
 * activos.toma_inventario_estados. Load, Persist and Remove pass an inner method to
 * TransactionReturner.Run and read its result as a bool, with null meaning false. Persist inserts
 * under a new sequence Id or updates by Id, according to the inherited osOperacionSql. Detail
 * lines refer to these rows through estado_id.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;

using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    public class TomaInventarioEstado : ActivosFijosBase
    {
        public TomaInventarioEstado(string connectionString) :
        base(connectionString)
        { }

        public TomaInventarioEstado(PgSqlConnection cn) : base(cn)
        { }

        public int Id { get; set; }
        public string Descripcion { get; set; }

        public override bool Load(int iId)
        {
            TransactionReturner myTrans = new TransactionReturner();

            // The id is passed as state and read back with Convert.ToInt32 inside InnerLoad.
            object rVal = myTrans.Run(pscConnection, iId, new TransactionReturner.RunTransaction(InnerLoad));
            if (rVal == null)
                return false;
            else
                return Convert.ToBoolean(rVal);
        }

        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            PgSqlDataReader dr = (PgSqlDataReader)new PgSqlCommand
            (
                string.Format(
                @"SELECT 
												id,
												descripcion
										FROM activos.toma_inventario_estados
										WHERE id = {0}", Convert.ToInt32(state)
                             ), pscConnection, trans).ExecuteReader();

            // When no row matches, the method returns false and leaves the properties as they
            // were.
            if (dr.Read())
            {
                Id = dr.GetInt32(0);
                Descripcion = dr.GetString(1);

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
                    sql = @"INSERT INTO activos.toma_inventario_estados (id, descripcion ) VALUES ({0}, :descripcion)";
                    // Id is set before formatting so that {0} carries the new value, and it stays
                    // on the object for later updates or removal.
                    Id = GetNextId("activos.toma_inventario_esado_id");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.toma_inventario_estados SET descripcion = :descripcion WHERE id = {0}";
                    break;
            }

            // Only {0} is used; the description goes through the :descripcion parameter, with null
            // sent as an empty string.
            sql = string.Format(sql, Id, Descripcion);
            PgSqlCommand command = new PgSqlCommand(sql, cn, trans);
            command.Parameters.AddWithValue("descripcion", Descripcion ?? "");
            // Returns true only when exactly one row changed, so an Update for a missing Id gives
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
            // Deletes by the Id held on the object.
            return new PgSqlCommand(
                string.Format("DELETE FROM activos.toma_inventario_estados WHERE id = {0}", Id), cn, trans).ExecuteNonQuery() == 1;
        }

        //Recupera todos los registros existentes en la clase
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner myTrans = new TransactionReturner();
            // The cast throws on a non-null result that is not a DataTable.
            return (DataTable)myTrans.Run(cn, @where, new TransactionReturner.RunTransaction(InnerGetAll));
        }

        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // An empty where string returns every state, ordered by description descending;
            // otherwise the text follows WHERE, e.g. "id = 3" gives "... toma_inventario_estados
            // WHERE id = 3 order by descripcion DESC".
            PgSqlDataAdapter da = new PgSqlDataAdapter
            (
                string.Format(
                   @"select
                                        id,
                                        descripcion
                                    from
                                           activos.toma_inventario_estados 
                                    {0}
                                    order by descripcion DESC", @state.ToString() != "" ? " WHERE " + @state.ToString() : ""
                ), cn);

            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public override Clases getType()
        {
            return Clases.Ubicacion;
        }
        public TomaInventarioEstado Clone()
        {
            // MemberwiseClone gives a shallow copy of all fields.
            return (TomaInventarioEstado)this.MemberwiseClone();
        }

        public override void Reset()
        {
        }

    }
}

/*
 * Keeps one line of a transfer: the asset and its origin location, responsable and department,
 * plus a status and a depreciation batch id, mapped to activos.transferencias_detalles.
 * Transferencia drives it. While saving, Execute stores the line, moves the asset to the header's
 * destination and adds a note, all on the caller's connection and transaction. While approving,
 * GenerarDepreciacion calls a stored function and keeps the batch id that Persist then writes.
 * Static helpers load the lines of a transfer, find a line by asset and list rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.Data.PostgreSql;
using System.Data;
using Galnelin.Core;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Galnelin.ActivosFijos.Logic.DataAccess;

namespace Galnelin.ActivosFijos.Logic.Process
{
    public class TransferenciaDetalle : AMovimiento
    {

        public int IdTransferencia { get; set; }
        public int IdUbicacion { get; set; }
        public string AsignadoA { get; set; }
        public string Responsable { get; set; }
        public int IdDepartamento { get; set; }
        /// <summary>
        /// Read only in Execute, where it becomes the asset's status. It is not stored in this
        /// table, and Load and LoadAll do not fill it.
        /// </summary>
        public int StatusId { get; set; }
        /// <summary>
        /// Must be set before GenerarDepreciacion, which reads the date and the approver through
        /// it. LoadAll leaves it null.
        /// </summary>
        public Transferencia Transferencia { get; set; }
        /// <summary>
        /// Written to depreciacion_batch_id. It stays zero until GenerarDepreciacion runs, unless
        /// LoadAll filled it.
        /// </summary>
        public int BatchId { get; set; }

        public TransferenciaDetalle(PgSqlConnection cn, string user)
            : base(cn, user)
        { 
        
        }

        #region CRUD

        /// <summary>
        /// Passes the id itself as state, and InnerLoad turns it back into an int with
        /// Convert.ToInt32.
        /// </summary>
        public override bool Load(int _id)
        {
            TransactionReturner transaction = new TransactionReturner();
            object o = transaction.Run(Connection, _id, InnerLoad);
            if (o == null)
                return false;

            return Convert.ToBoolean(o);
        }

        protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            string sql = @"SELECT id, 
								transferencia_id, 
								activo_id, 
								ubicacion_id,
								asignado_a,
								responsable,
								departamento_id
						FROM activos.transferencias_detalles
						WHERE id = {0}";

            sql = String.Format(sql, Convert.ToInt32(state));

            PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);
            PgSqlDataReader dr = cmd.ExecuteReader();
            // depreciacion_batch_id is not read here, so BatchId keeps whatever value it already
            // had.
            if (dr.Read())
            {
                Id = dr.GetInt32(0);
                IdTransferencia = dr.GetInt32(1);
                IdActivo = dr.GetInt32(2);
                IdUbicacion = dr.GetInt32(3);
                AsignadoA = dr.GetString(4);
                Responsable = dr.GetString(5);
                IdDepartamento = dr.GetInt32(6);
                dr.Close();
                return true;
            }
            dr.Close();
            return false;
        }

        public override bool Execute()
        {
            throw new NotImplementedException("Use Execute(PgSqlConnection cn, PgSqlTransaction trans)");
        }

        /// <summary>
        /// Stores the line first, then loads the asset and gives it the header's location,
        /// responsable, assignee, department and branch along with this line's StatusId, then
        /// inserts a note. Each failure throws, including a missing asset, so the only value
        /// returned is true.
        /// </summary>
        public bool Execute(PgSqlConnection cn, PgSqlTransaction trans, Transferencia transfer)
        {

            if (!Persist(cn, trans))
                throw new GalnelinException("Error la intentar guardar el detalle de la transferencia.");

            Activo activo = new Activo(cn);
            if (activo.Load(IdActivo)) { 

                activo.IdUbicacion = transfer.IdUbicacionDestino;
                activo.Responsable = transfer.ResponsableDestino;
                activo.AsignadoA = transfer.AsignadoADestino;
                activo.IdDepartamento = transfer.IdDepartamento;
                // Sucursal is set only by callers of the header, because Transferencia.Load does
                // not read it.
                activo.Sucursal = transfer.Sucursal;
                activo.OperacionSql = OperacionSql.Update;
                activo.IdStatus = StatusId;

                // InnerPersist receives the caller's connection and transaction, so the asset
                // update runs in the same transaction as the line insert.
                bool result = Convert.ToBoolean(activo.InnerPersist(cn, trans, null));
                if (!result)
                    throw new GalnelinException("Error al actualizar el activo.");

                // The note cites the numeric IdTransferencia, not the header's Codigo, and this
                // line's user. For id 12 and user "admin", the text ends "transferencia: 12,
                // transferido por: admin".
                NotaActivo nota = new NotaActivo(cn)
                {
                    IdActivo = IdActivo,
                    Fecha = DateTime.Now,
                    Nota = String.Format("Se ha transferido el activo, Codigo de la transferencia: {0}, transferido por: {1}",
                                IdTransferencia, user),
                    OperacionSql = OperacionSql.Insert
                };

                nota.InnerPersist(cn, trans, null);

                return result;
            }
            else
                throw new GalnelinRecordNotFoundException(String.Format("No se encontro el activo con id: {0}", IdActivo));

        }

        /// <summary>
        /// The same Format arguments and parameters are used for both statements. The INSERT fills
        /// the ids through numbered placeholders and binds only the two text parameters, while the
        /// UPDATE has no placeholders and uses named parameters throughout. Returns true when at
        /// least one row changes.
        /// </summary>
        public override bool Persist(PgSqlConnection cn, PgSqlTransaction trans)
        {

            string sql = "";
            switch (osOperacionSql) { 
                case OperacionSql.Insert:
                    sql = @"INSERT INTO activos.transferencias_detalles
							(id, 
							transferencia_id,
							activo_id, 
							ubicacion_id,
							asignado_a,
							responsable,
							departamento_id, 
                            depreciacion_batch_id)
					VALUES (
							{0},
							{1},
							{2},
							{3},
							:asignado_a,
							:responsable,
							{4},
                            {5})";
                    // Every insert takes a fresh id, so each time PersistDetalle rewrites a line
                    // it gets a new id.
                    Id = GetNextId("activos.transferencia_detalle_id");
                    break;
                case OperacionSql.Update:
                    sql = @"UPDATE activos.transferencias_detalles SET
							transferencia_id = :transferencia_id,
							activo_id = :activo_id,
							ubicacion_id = :ubicacion_id,
							asignado_a = :asignado_a,
							responsable = :responsable,
							departamento_id = :departamento_id,
                            depreciacion_batch_id = :depreciacion_batch_id
					WHERE id = :id";
                    break;
            }

            sql = string.Format(sql, Id, IdTransferencia, IdActivo, IdUbicacion,
                            IdDepartamento, BatchId);

            PgSqlCommand cmd = new PgSqlCommand(sql, cn, trans);
            cmd.Parameters.AddWithValue("asignado_a", AsignadoA ?? "");
            cmd.Parameters.AddWithValue("responsable", Responsable ?? "");
            cmd.Parameters.AddWithValue("id", Id);
            cmd.Parameters.AddWithValue("transferencia_id", IdTransferencia);
            cmd.Parameters.AddWithValue("activo_id", IdActivo);
            cmd.Parameters.AddWithValue("ubicacion_id", IdUbicacion);
            cmd.Parameters.AddWithValue("departamento_id", IdDepartamento);
            cmd.Parameters.AddWithValue("depreciacion_batch_id", BatchId);
            int result = cmd.ExecuteNonQuery();
            return result > 0;

        }


        /// <summary>
        /// Calls sp_generar_depreciacion_fecha with the asset, the header's month and year, the
        /// header date formatted MM/dd/yyyy to match TO_DATE's 'MM/DD/YYYY', the fixed text
        /// Transferencia, the approver and the transfer id. The scalar result is kept as BatchId.
        /// No result row gives 0, and a NULL value makes Convert.ToInt32 throw.
        /// </summary>
        public void GenerarDepreciacion(PgSqlConnection cn, PgSqlTransaction trans)
        {

            PgSqlCommand command = new PgSqlCommand(
            string.Format("SELECT * FROM activos.sp_generar_depreciacion_fecha({0}, {1}, {2}, TO_DATE('{3}', 'MM/DD/YYYY'), '{4}', :usuario_aprobador, {5})",
                            IdActivo, Transferencia.Fecha.Month, Transferencia.Fecha.Year,
                            Transferencia.Fecha.ToString("MM/dd/yyyy"), "Transferencia", IdTransferencia), cn, trans);
            command.Parameters.AddWithValue("usuario_aprobador", Transferencia.UsuarioAprobador ?? "");

            BatchId = Convert.ToInt32(command.ExecuteScalar());


        }

        public override bool Remove(PgSqlConnection cn, PgSqlTransaction trans)
        {
            throw new NotImplementedException("No creo que vaya a utilizar esta funcion");
        }

        #endregion

        /// <summary>
        /// Builds lines with an empty user, Transferencia left null and StatusId left 0, using the
        /// connection only and no transaction. depreciacion_batch_id must not be NULL, because
        /// Convert.ToInt32 throws on DBNull.
        /// </summary>
        public static List<TransferenciaDetalle> LoadAll(PgSqlConnection cn, int transferenciaId) 
        {
            List<TransferenciaDetalle> result = new List<TransferenciaDetalle>();

            PgSqlDataAdapter da = new PgSqlDataAdapter(
                String.Format("SELECT * FROM activos.transferencias_detalles WHERE transferencia_id = {0}",transferenciaId), cn);
            
            DataTable dt = new DataTable();
            da.Fill(dt);

            foreach (DataRow r in dt.Rows)
            {
                TransferenciaDetalle td = new TransferenciaDetalle(cn, "")
                {
                    Id = Convert.ToInt32(r["id"]),
                    IdTransferencia = Convert.ToInt32(r["transferencia_id"]),
                    IdActivo = Convert.ToInt32(r["activo_id"]),
                    IdUbicacion = Convert.ToInt32(r["ubicacion_id"]),
                    AsignadoA = r["asignado_a"].ToString(),
                    Responsable = r["responsable"].ToString(),
                    IdDepartamento = Convert.ToInt32(r["departamento_id"]),
                    BatchId = Convert.ToInt32(r["depreciacion_batch_id"])
                };
                result.Add(td);
            }

            return result;
        }

        /// <summary>
        /// Checks the lines in order and returns the first one for the asset id, or null when there
        /// is none.
        /// </summary>
        public static TransferenciaDetalle FindByActivo(List<TransferenciaDetalle> lista, int id)
        {
            foreach (TransferenciaDetalle td in lista)
            {
                if (td.IdActivo == id)
                    return td;
            }
            return null;
        }

        /// <summary>
        /// Returns every column of the matching lines ordered by id. WHERE is added only for
        /// non-empty text, and the text must not be null.
        /// </summary>
        public static DataTable GetAll(PgSqlConnection cn, string where)
        {
            TransactionReturner transaction = new TransactionReturner();
            return (DataTable)transaction.Run(cn, where, InnerGetAll);
        }

        private static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, Object state)
        {
            PgSqlDataAdapter da = new PgSqlDataAdapter(String.Format("SELECT * FROM activos.transferencias_detalles {0} ORDER BY id",
                            state.ToString() == "" ? "" : "WHERE " + state.ToString()), cn);
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

    }
}

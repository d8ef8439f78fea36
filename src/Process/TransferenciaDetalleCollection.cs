/*
 * Holds the TransferenciaDetalle items of one transfer as a typed list and moves them to and from
 * the activos.transferencias_detalles table. Load reads a transfer's rows into new items appended
 * to the list. Persist deletes the stored rows for the transfer and then has each item execute
 * itself inside the caller's transaction, stopping at the first failure.
 * MarcarParaTransferenciaEntrada resets loaded items for insertion, and the nested enumerator
 * gives foreach typed access.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;
using System.Collections.Generic;
using Galnelin.ActivosFijos.Logic.Process;

namespace Galnelin.ActivosFijos.Logic.Process
{
	[Serializable()]
	public class TransferenciaDetalleCollection : CollectionBase
	{

		public TransferenciaDetalleCollection()
		{
		}

		/// <summary>
		/// Adds the same item references held by the given collection, not clones of them.
		/// </summary>
		public TransferenciaDetalleCollection(TransferenciaDetalleCollection val)
		{
			this.AddRange(val);
		}

		public TransferenciaDetalleCollection(TransferenciaDetalle[] val)
		{
			this.AddRange(val);
		}

		public TransferenciaDetalle this[int index] {
			get { return (TransferenciaDetalle)List[index]; }
			set { List[index] = value; }
		}

		public int Add(TransferenciaDetalle val)
		{
			return List.Add(val);
		}

		public void AddRange(TransferenciaDetalle[] val)
		{
			for (int i = 0; (i < val.Length); i++) {
				this.Add(val[i]);
			}
		}

		public void AddRange(TransferenciaDetalleCollection val)
		{
			for (int i = 0; (i < val.Count); i++) {
				this.Add(val[i]);
			}
		}

		public bool Contains(TransferenciaDetalle val)
		{
			return List.Contains(val);
		}

		public void CopyTo(TransferenciaDetalle[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(TransferenciaDetalle val)
		{
			return List.IndexOf(val);
		}

		public void Insert(int index, TransferenciaDetalle val)
		{
			List.Insert(index, val);
		}

		/// <summary>
		/// Hides CollectionBase.GetEnumerator, so foreach over this type gets the typed enumerator.
		/// </summary>
		public new TransferenciaDetalleEnumerator GetEnumerator()
		{
			return new TransferenciaDetalleEnumerator(this);
		}

		public new void Remove(TransferenciaDetalle val)
		{
			List.Remove(val);
		}

		/// <summary>
		/// Deletes every stored row with the transfer's id, then links each item to the transfer
		/// and executes it on trans. The first item whose Execute returns false ends the loop with
		/// false and leaves the items after it unexecuted. The delete and the earlier items ran on
		/// the same trans, so the caller's transaction decides what remains.
		/// </summary>
		public bool Persist(PgSqlConnection cn, PgSqlTransaction trans, Transferencia transfer)
		{
			DeleteDetalle(cn, trans, transfer.Id);
			foreach (TransferenciaDetalle transdet in this)
			{
				transdet.Transferencia = transfer;
				transdet.IdTransferencia = transfer.Id;
				bool returnvalue = transdet.Execute(cn, trans, transfer);
				if (!returnvalue)
					return returnvalue;
			}
			return true;
		}

		private void DeleteDetalle(PgSqlConnection cn, PgSqlTransaction trans, int id)
		{
			PgSqlCommand cmd = new PgSqlCommand($"DELETE FROM activos.transferencias_detalles WHERE transferencia_id = {id}", cn, trans);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Appends one item per stored row without clearing the list, so a second call duplicates
		/// items, and it returns true even when no rows match. A NULL in any integer column makes
		/// Convert.ToInt32 throw.
		/// </summary>
		public bool Load(PgSqlConnection cn, PgSqlTransaction trans, int id)
		{
			PgSqlCommand cmd = new PgSqlCommand($@"SELECT id, 
									transferencia_id, 
									activo_id, 
									ubicacion_id,
									asignado_a,
									responsable,
									departamento_id,
                                    contabilidad_batch_id,
                                    (SELECT i.codigo FROM activos.inventario i WHERE i.id = transferencias_detalles.activo_id) AS codigo
						FROM activos.transferencias_detalles
						WHERE transferencia_id = {id}", cn);
			DataTable dt = new DataTable();
			PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
			da.Fill(dt);

			foreach (DataRow row in dt.Rows)
			{
				TransferenciaDetalle val = new TransferenciaDetalle(cn, "")
				{
					Id = Convert.ToInt32(row["id"]),
					IdTransferencia = Convert.ToInt32(row["transferencia_id"]),
					IdActivo = Convert.ToInt32(row["activo_id"]),
					IdUbicacion = Convert.ToInt32(row["ubicacion_id"]),
					AsignadoA = row["asignado_a"].ToString(),
					Responsable = row["responsable"].ToString(),
					IdDepartamento = Convert.ToInt32(row["departamento_id"]),
                    BatchId = Convert.ToInt32(row["contabilidad_batch_id"]),
                    Codigo = row["codigo"].ToString()
				};

				Add(val);
			}

			return true;
		}
        /// <summary>
        /// Sets every item's Id to 0 and its operation to INSERT before the items are persisted
        /// again.
        /// </summary>
        public void MarcarParaTransferenciaEntrada()
        {
            foreach (TransferenciaDetalle td in this)
            {
                td.Id = 0;
                td.OperacionSql = OperacionSql.INSERT;
            }
        }
        /// <summary>
        /// Compares Codigo with ordinal string equality and returns the first match, or null when
        /// none matches; when codes repeat, later items are never reached.
        /// </summary>
        public TransferenciaDetalle FindByActivoCode(string codigo)
        {
            foreach (TransferenciaDetalle td in this)
            {
                if (td.Codigo == codigo)
                {
                    return td;
                }
            }
            return null;
        }

		public class TransferenciaDetalleEnumerator : IEnumerator
		{
		
			private IEnumerator baseEnumerator;
		
			private IEnumerable temp;
		
			public TransferenciaDetalleEnumerator(TransferenciaDetalleCollection mappings)
			{
				// The cast to IEnumerable reaches CollectionBase's own enumerator, not the hiding
				// GetEnumerator, so this constructor does not recurse.
				this.temp = ((IEnumerable)(mappings));
				this.baseEnumerator = temp.GetEnumerator();
			}
		
			public TransferenciaDetalle Current {
				get { return (TransferenciaDetalle)(this.baseEnumerator.Current); }
			}
		
			object IEnumerator.Current {
				get { return baseEnumerator.Current; }
			}
		
			public bool MoveNext()
			{
				return baseEnumerator.MoveNext();
			}
		
			public void Reset()
			{
				baseEnumerator.Reset();
			}
		}
	}
}

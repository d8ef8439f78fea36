/*
 * Runs read-only queries over generated depreciation. GetAll joins batches, their depreciation
 * lines, the accounting batch and optional department names. GetResumen sums valor per branch,
 * department and asset. Both take a raw where clause as the transaction state and return the
 * filled DataTable.
 */
using System.Data;
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class DepreciacionGenerada
	{
		#region Estaticos
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
		}
		/// <summary>
		/// The inner joins keep a line only when its batch has an accounting batch. The left outer
		/// join keeps lines with no department and leaves departamento null for them. There is no
		/// ORDER BY, so the database decides the row order.
		/// </summary>
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// An empty where adds nothing; any other text follows WHERE as given, for example
			// "db.id = 12".
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT db.id,
                          db.fecha,
                          DATE_PART('month', db.fecha) as mes,
                          DATE_PART('year', db.fecha) as anio,
                          db.descripcion,
                          db.tipo,
                          d.valor,
                          d.numero,
                          dcb.numero_partida,
                          d.depreciacion_acumulada,
                          d.valor_libros,
                          dep.descripcion as departamento,
                          d.sucursal
                      FROM
                          activos.depreciacion_batch db inner join 
                          activos.depreciaciones d on (db.id = d.batch_id) inner join
                          activos.depreciaciones_contabilidad_batch dcb on (db.contabilidad_batch_id = dcb.id) left outer join
                          activos.vw_departamentos dep on (d.departamento_id = dep.id)
							{0}",
							state.ToString() == "" ? "" : " WHERE " + state.ToString()), cn);

			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}

		public static DataTable GetResumen(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetResumen)) as DataTable;
		}
		/// <summary>
		/// Here the department join is inner, so lines without a matching department are left out
		/// of the sums, unlike in GetAll. The filter applies before grouping, so it restricts which
		/// lines are summed. For example, two lines of 100 and 50 for the same branch, department
		/// and asset give one row with valor 150.
		/// </summary>
		protected static object InnerGetResumen(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"        
                    select 
                          sum(d.valor) as valor,
                          d.sucursal,
                          d.departamento_id,
                          dep.descripcion as departamento,
                          d.activo_id
                    from
                          activos.depreciacion_batch db inner join
                          activos.depreciaciones d on (db.id = d.batch_id) inner join
                          activos.vw_departamentos dep on (d.departamento_id = dep.id)
                    {0}
                    group by d.sucursal,
                          d.departamento_id,
                          dep.descripcion,
                          d.activo_id",
							state.ToString() != "" ? " WHERE " + state.ToString() : ""), cn);

			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;

		}
		#endregion Estaticos
	}
}

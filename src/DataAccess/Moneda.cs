/*
 * Lists currency codes and descriptions from public.monedas through GetAll. Every instance method
 * that loads, saves or removes throws NotImplementedException, so instances serve only to satisfy
 * the base type.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class Moneda : ActivosFijosBase
	{
		public Moneda(string connectionString) : base(connectionString){}
		public Moneda(PgSqlConnection cn) : base(cn) { }

		public override bool Load(int id) { throw new NotImplementedException("Utilizar Load(string codigo) en su lugar"); }
		/// <summary>
		/// Loading a single currency by code is refused here as well as by int.
		/// </summary>
		public bool Load(string code) { throw new NotImplementedException("Utilizar la clase moneda del Core"); }
		public override bool Persist() { throw new NotImplementedException("No necesito hacer updates"); }

		public override bool Remove() { throw new NotImplementedException("No necesito hacer esto."); }
		#region Estaticos
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
		}
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// Unlike the other GetAll methods, the state is inserted as is with no WHERE prefix,
			// so the caller must include the keyword, for example "WHERE codigomoneda = 'USD'". An
			// empty string lists all currencies.
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT codigomoneda, descripcion 
									FROM public.monedas
								{0}",state.ToString()), cn);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}
		#endregion Estaticos
		/// <summary>
		/// Reports the same Activo class value as the other data classes.
		/// </summary>
		public override Galnelin.Core.Tools.Clases getType()	{			return Core.Tools.Clases.Activo;		}

		public override void Reset() { }
	}
}

/*
 * Reads employees from planilla.empleados. Load(string) fills the code, full name, position and
 * branch of one employee. GetAll lists codes with full names, and GetAllPuestos lists distinct
 * positions. The integer Load, Persist and Remove throw NotImplementedException, so an instance
 * only ever reads.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class Empleado : ActivosFijosBase
	{
		private string codigo;
		/// <summary>
		/// Only the name is exposed; codigo, puesto and sucursal are filled by InnerLoad but stay
		/// private.
		/// </summary>
		public string Nombre
		{
			get { return nombre; }
		}
		private string nombre;
		private string puesto;
		private string sucursal; // pertenencia

		public Empleado(string connectionString) : base(connectionString)
		{
		}
		public Empleado(PgSqlConnection cn) : base(cn)
		{
		}
		/// <summary>
		/// Employees are keyed by a string code, so loading by int is refused.
		/// </summary>
		public override bool Load(int id) { throw new NotImplementedException("Utilizar Load(string codigo) en su lugar"); }
		public bool Load(string code)
		{
			TransactionReturner transaction = new TransactionReturner();

			object result = transaction.Run(pscConnection, code, new TransactionReturner.RunTransaction(InnerLoad));

			if (result == null)	return false;

			return Convert.ToBoolean(result);
		}
		protected object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, Object state)
		{
			// The full name is the four name parts joined with single spaces, in the order given.
			PgSqlCommand command = new PgSqlCommand(@"SELECT 
																codigoempleado,
																primernombre || ' ' || segundonombre || ' ' || primerapellido || ' ' || segundoapellido,
																puesto,
																sucursal
														FROM planilla.empleados
														WHERE codigoempleado = :codigo", pscConnection, trans);
			// The code is bound as the named parameter :codigo rather than formatted into the SQL
			// text.
			command.Parameters.AddWithValue("codigo", state.ToString());

			PgSqlDataReader dr = command.ExecuteReader();

			// Only the first row is read. With no match, the method returns false and leaves the
			// fields as they were.
			if (dr.Read())
			{
				codigo = dr.GetString(0);
				nombre = dr.GetString(1);
				puesto = dr.GetString(2);
				sucursal = dr.GetString(3);
				
				dr.Close();
				
				return true;
			}

			dr.Close();
			return false;
		}

		public override bool Persist() { throw new NotImplementedException("No necesito hacer updates"); }

		#region Estaticos
		public static DataTable GetAll(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAll)) as DataTable;
		}
		protected static object InnerGetAll(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// Sorted by the computed nombre alias. An empty where adds no filter.
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT codigoempleado,
								primernombre || ' ' || segundonombre || ' ' || primerapellido || ' ' || segundoapellido as nombre
					FROM planilla.empleados
								{0}
					ORDER BY nombre",state.ToString() == "" ? "" : " WHERE " + state.ToString()), cn);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}
		public static DataTable GetAllPuestos(PgSqlConnection cn, string where)
		{
			TransactionReturner transaction = new TransactionReturner();
			return transaction.Run(cn, where, new TransactionReturner.RunTransaction(InnerGetAllPuestos)) as DataTable;
		}
		protected static object InnerGetAllPuestos(PgSqlConnection cn, PgSqlTransaction trans, object state)
		{
			// DISTINCT returns each position once, in alphabetical order.
			PgSqlDataAdapter da = new PgSqlDataAdapter(
				
				string.Format(@"SELECT DISTINCT puesto
					FROM planilla.empleados
								{0}
					ORDER BY puesto",state.ToString() == "" ? "" : " WHERE " + state.ToString()), cn);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}

		#endregion Estaticos

		/// <summary>
		/// Throws, like Persist, because employees are never written here.
		/// </summary>
		public override bool Remove()	{			throw new NotImplementedException("No necesito hacer updates");		}
		public override Galnelin.Core.Tools.Clases getType()	{			return Core.Tools.Clases.Activo;		}

		public override void Reset() { }
	}
}

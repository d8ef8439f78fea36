/*
 * Holds an employee code, name, position and branch in private fields; only an empty constructor
 * is present.
 */
using Devart.Data.PostgreSql;

using Galnelin.ActivosFijos.Logic.Base;

namespace Galnelin.ActivosFijos.Logic.DataAccess
{
	public class Jefe
	{
		private string codigo;
		private string nombre;
		private string puesto;
		private string sucursal; // pertenencia

		public Jefe() { }
	}
}

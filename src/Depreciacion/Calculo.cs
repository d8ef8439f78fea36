/*
 * Builds monthly depreciation schedules in memory and drives the database procedures that generate
 * and read stored depreciation. ADepreciacion holds the inputs and a three-column table layout,
 * and Lineal fills that table with equal monthly amounts. GenerarDepreciacion sends each query
 * through TransactionReturner.Run, passing a callback and a state object. Execute keeps the batch
 * id returned by the generating procedure in a field, and the parameterless LoadDepreciacion later
 * reads that field, so Execute must run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galnelin.ActivosFijos.Logic.Base;
using Devart.Data.PostgreSql;

namespace Galnelin.ActivosFijos.Logic.Depreciacion
{
    public abstract class ADepreciacion
    {
        private string metodo;
        private decimal precio;
        private decimal residual;
        private decimal acumulada;
        private int meses;
        private DateTime fechaInicio;

        /// <summary>
        /// Implementations return one row per month in the GetTabla layout; Lineal returns null
        /// when Meses is not positive.
        /// </summary>
        public abstract DataTable Calcular();

        /// <summary>
        /// Creates an empty table with Numero (the 1-based month index), Mes (that month's date)
        /// and Valor (that month's amount), the columns Lineal writes by name.
        /// </summary>
        protected DataTable GetTabla()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Numero", typeof(int));
            dt.Columns.Add("Mes", typeof(DateTime));
            dt.Columns.Add("Valor", typeof(Decimal));
            return dt;
        }
        public string Metodo { get => metodo; set => metodo = value; }
        public decimal Precio { get => precio; set => precio = value; }
        public decimal Residual { get => residual; set => residual = value; }
        public decimal Acumulada { get => acumulada; set => acumulada = value; }
        public int Meses { get => meses; set => meses = value; }
        public DateTime FechaInicio { get => fechaInicio; set => fechaInicio = value; }
    }

    public class GenerarDepreciacion
    {
        private PgSqlConnection cn;
        private string user;
        /// <summary>
        /// Batch id from the last Execute on this instance; it stays 0 until then, and InnerLoad
        /// queries with whatever it holds.
        /// </summary>
        private int idBatch;

        public DataAccess.Activo Activo { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFin { get; set; }

        public GenerarDepreciacion(PgSqlConnection _cn, string _user)
        {
            cn = _cn;
            user = _user;
        }

        /// <summary>
        /// Builds the first day of the given month and hands it to Run as state, and InnerExecute
        /// reads month and year back from it; an invalid mes or anio makes the DateTime constructor
        /// throw before any database work.
        /// </summary>
        public int Execute(int mes, int anio)
        {
            DateTime date = new DateTime(anio, mes, 1);
            TransactionReturner tr = new TransactionReturner();
            return (int)tr.Run(cn, date, InnerExecute);
        }

        private object InnerExecute(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            DateTime date = (DateTime)state;
            PgSqlCommand cmd = new PgSqlCommand($"SELECT * FROM activos.sp_generar_depreciacion_mensual({date.Month}, {date.Year}, :usuario)", cn,trans);
            cmd.Parameters.Add(new PgSqlParameter("usuario", user));
            // The procedure's scalar result is kept as the batch id so LoadDepreciacion() can
            // fetch that batch afterwards.
            idBatch = Convert.ToInt32(cmd.ExecuteScalar());
            return idBatch;
        }

        /// <summary>
        /// Loads the asset by code first, and when Load reports failure Activo becomes null and the
        /// procedure receives SQL NULL in its place. The dates travel through properties because
        /// Run's state is null here.
        /// </summary>
        public int Execute(string activo, DateTime fechaInicio, DateTime fechaFin)
        {
            DataAccess.Activo oActivo = new DataAccess.Activo(cn);
            bool ok = oActivo.Load(activo);
            Activo = ok ? oActivo : null;
            FechaInicio = fechaInicio;
            FechaFin = fechaFin;

            TransactionReturner tr = new TransactionReturner();

            return (int)tr.Run(cn, null, InnerExecutePorFecha);
        }

        private object InnerExecutePorFecha(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            // Dates are written as dd/MM/yyyy text and parsed back with the matching DD/MM/YYYY
            // pattern, and the user goes in as the bound parameter :usuario.
            PgSqlCommand cmd = new PgSqlCommand($"SELECT * FROM activos.sp_generar_depreciacion_fechas({(Activo!=null ? Activo.Id.ToString() : "NULL")}, to_date('{FechaInicio.ToString("dd/MM/yyyy")}', 'DD/MM/YYYY'), " +
                $"to_date('{FechaFin.ToString("dd/MM/yyyy")}', 'DD/MM/YYYY'), 'Mensual', :usuario)", cn, trans);
            cmd.Parameters.Add(new PgSqlParameter("usuario", user));
            this.idBatch = Convert.ToInt32(cmd.ExecuteScalar());
            return idBatch;
        }

        public DataTable LoadDepreciacion()
        {
            TransactionReturner tr = new TransactionReturner();
            return (DataTable)tr.Run(cn, null, InnerLoad);
        }

        private object InnerLoad(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand($"SELECT * FROM activos.sp_get_depreciacion_generada_batch({idBatch})",cn));
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public DataTable LoadDepreciacion(int mes, int anio)
        {
            // Month and year reach InnerLoadByDate as a two-item list, with index 0 the month and
            // index 1 the year.
            List<int> cns = new List<int> { mes, anio };
            TransactionReturner tr = new TransactionReturner();
            return (DataTable)tr.Run(cn, cns, InnerLoadByDate);
        }

        private object InnerLoadByDate(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand($"SELECT * FROM activos.sp_get_depreciacion_generada_fecha({(state as List<int>)[0]}, {(state as List<int>)[1]})",cn));
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }
        public string LoadLog(int mes, int anio)
        {
            List<int> cns = new List<int> { mes, anio };
            TransactionReturner tr = new TransactionReturner();
            return (tr.Run(cn, cns, InnerLoadLog)).ToString();
        }
        /// <summary>
        /// Yields the description logged for the period, or an empty string when no row exists or
        /// the column is NULL; LoadLog then calls ToString on that result.
        /// </summary>
        private static object InnerLoadLog(PgSqlConnection cn, PgSqlTransaction trans, object state)
        {
            PgSqlCommand cmd = new PgSqlCommand($"SELECT descripcion FROM activos.depreciaciones_log WHERE mes = {(state as List<int>)[0]} and anio = {(state as List<int>)[1]}", cn);
            object value = cmd.ExecuteScalar();
            if (value != null && !(value is DBNull))
            {
                return value.ToString();
            }
            else
            {
                return "";
            }
        }

}

    public class Lineal : ADepreciacion
    {
        public override DataTable Calcular()
        {
            // With Meses at zero or below no schedule is built and the caller gets null, which
            // also avoids dividing by zero.
            if (Meses > 0)
            {
                // The division is not rounded, so for instance 1000 / 3 gives a repeating decimal
                // each month.
                decimal valor = (Precio - Acumulada - Residual) / Meses;
                DataTable dt = GetTabla();
                // Example: Precio 1200, Acumulada 200, Residual 100 and Meses 9 give (1200 - 200 -
                // 100) / 9 = 100, so rows 1 to 9 each hold 100, dated FechaInicio plus 0 to 8
                // months.
                for (int i = 0; i < Meses; i++)
                {
                    DateTime mes = this.FechaInicio.AddMonths(i);
                    DataRow dr = dt.NewRow();
                    dr["Numero"] = i + 1;
                    dr["Mes"] = mes;
                    dr["Valor"] = valor;
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            return null;
        }
    }

    public abstract class SumaAnios : ADepreciacion
    {
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using Devart.Data.PostgreSql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>
    /// Connections to the database made by scripts/setup-db.sh, closed after each test, and codes that no
    /// other test or run uses.
    /// </summary>
    public abstract class Db : IDisposable
    {
        private readonly List<PgSqlConnection> connections = new List<PgSqlConnection>();

        public static string ConnectionString
        {
            get
            {
                return Environment.GetEnvironmentVariable("ACTIVOS_DB")
                    ?? "Host=localhost;Port=5432;User Id=postgres;Password=postgres;Database=activos";
            }
        }

        protected PgSqlConnection Connect()
        {
            PgSqlConnection cn = new PgSqlConnection(ConnectionString);
            connections.Add(cn);
            return cn;
        }

        protected static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Runs accion under the culture nombre, then puts the thread's culture back.</summary>
        protected static void EnCultura(string nombre, Action accion)
        {
            CultureInfo cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(nombre);
            try
            {
                accion();
            }
            finally
            {
                CultureInfo.CurrentCulture = cultura;
            }
        }

        public void Dispose()
        {
            foreach (PgSqlConnection cn in connections)
                cn.Close();
        }
    }
}

/*
 * Checks that a transaction runner rolls back and rethrows when its callback throws, and that a
 * failed commit surfaces as an exception.
 */
using System;
using Devart.Data.PostgreSql;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.ActivosFijos.Logic.DataAccess;
using Galnelin.Core.Tools;
using Xunit;

namespace Galnelin.ActivosFijos.Logic.Tests
{
    /// <summary>The transaction runners every job rests on: their commit and what an error leaves.</summary>
    public class TransaccionTests : Db
    {
        [Fact]
        public void AnErrorRollsBackAndAFailedCommitIsReported()
        {
            var cn = Connect();
            var marca = new Marca(cn) { Nombre = Unique("Marca"), OperacionSql = OperacionSql.Insert };
            Assert.Throws<InvalidOperationException>(() => new TransactionRunner().Run(cn, null, (c, t, s) =>
            {
                marca.Persist();
                throw new InvalidOperationException();
            }));
            // A fresh connection finds no row, so the insert made inside the failed callback was
            // rolled back.
            Assert.False(new Marca(Connect()).Load(marca.Id));
            Assert.True(marca.Persist());
            Assert.True(new Marca(Connect()).Load(marca.Id));

            // The deferred unique check lets both inserts of 1 pass and fails only at commit, so
            // this exception comes from the commit.
            Assert.Throws<PgSqlException>(() => new TransactionReturner().Run(cn, null, (c, t, s) => new PgSqlCommand(
                "CREATE TEMP TABLE doble (id integer UNIQUE DEFERRABLE INITIALLY DEFERRED) ON COMMIT DROP; INSERT INTO doble VALUES (1), (1)",
                c, t).ExecuteNonQuery()));
        }
    }
}

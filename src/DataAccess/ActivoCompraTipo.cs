/*
 * Lists the two purchase document kinds, Recibo and Factura, with explicit values 0 and 1.
 */
using System;
using Galnelin.Core;
using Galnelin.ActivosFijos.Logic;
using Galnelin.ActivosFijos.Logic.Base;
using Galnelin.Core.Tools;
using Devart.Data.PostgreSql;


namespace Galnelin.ActivosFijos.Logic.DataAccess
{
    /// <summary>
    /// Type of purchase document
    /// </summary>
    public enum ActivoCompraTipo
    {
        Recibo = 0,
        Factura = 1
    }
}

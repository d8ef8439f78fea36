namespace Galnelin.ActivosFijos.Logic.Reportes
{
    /// <summary>
    /// Fields available for reports
    /// </summary>
    public enum ReportFields
    {
        /// <summary>
        /// The numeric values are explicit, so each member keeps its number if members are
        /// reordered.
        /// </summary>
        clase = 0, 
        ciudad = 1, 
        departamento = 2, 
        pais = 3, 
        sucursal = 4, 
        ubicacion = 5
    }
}

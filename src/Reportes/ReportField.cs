/*
 * Maps a report grouping key to the SQL pieces a report query needs: a select expression, a
 * grouping expression, an ORDER BY term and a heading label. An instance holds the key in Field,
 * and its four read-only properties look that key up in the shared static table. The static
 * helpers list the names of the ReportFields enum.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Galnelin.ActivosFijos.Logic.Reportes
{
    public class ReportField
    {
        /// <summary>
        /// The expressions use the aliases c, d, suc, ciu, u and i, so they only work inside a
        /// query that defines those aliases. The 'limite' entry has empty campo, grupo and titulo
        /// and only sorts by i.fechaposteo descending.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> fields =
            new Dictionary<string, Dictionary<string, string>>
            {
                {
                    "clase", new Dictionary<string, string>
                             {{"campo", "c.nombre as categoria_nombre"}, {"grupo", "c.nombre"},
                              {"order", "categoria_nombre"}, {"titulo", "Clase:"}}
                    },
                {
                    "departamento", new Dictionary<string, string>
                                    {{"campo", "d.descripcion as departamento_nombre"}, {"grupo", "d.descripcion"},
                                     {"order", "departamento_nombre"}, {"titulo", "Departamento:"}}
                    },
                {
                    "sucursal", new Dictionary<string, string>
                                {{"campo", "suc.descripcion as sucursal_nombre"}, {"grupo", "suc.descripcion"},
                                 {"order", "sucursal_nombre"}, {"titulo", "Sucursal:"}}
                    },
                {
                    "ciudad", new Dictionary<string, string>
                              {{"campo", "ciu.nombre as ciudad_nombre"}, {"grupo", "ciu.nombre"},
                               {"order", "ciudad_nombre"}, {"titulo", "Ciudad:"}}
                    },
                {
                    "pais", new Dictionary<string, string>
                            {{"campo", "suc.pais"}, {"grupo", "suc.pais"},
                             {"order", "pais"}, {"titulo", "Pais:"}}
                    },
                {
                    "ubicacion", new Dictionary<string, string>
                                 {{"campo", "u.nombre as ubicacion_nombre"}, {"grupo", "u.nombre"},
                                  {"order", "ubicacion_nombre"}, {"titulo", "Ubicación:"}}
                    },
                {
                    "limite", new Dictionary<string, string>
                              {{"campo", ""}, {"grupo", ""},
                               {"order", "i.fechaposteo DESC"}, {"titulo", ""}}
                    }
            };

        public string Field { get; set; }
        public int Cuenta { get; set; }

        public string Campo
        {
            // Lookups use the default case-sensitive comparer, so Field must match a key exactly;
            // 'Clase' or a null Field throws instead of returning an empty value.
            get { return fields[Field]["campo"]; }
        }

        public string Grupo
        {
            get { return fields[Field]["grupo"]; }
        }

        public string Order
        {
            get { return fields[Field]["order"]; }
        }

        public string Titulo
        {
            get { return fields[Field]["titulo"]; }
        }

        public static DataTable ReportFieldsTable()
        {
            // Builds a one-column table named field with one row per ReportFields name, in the
            // order Enum.GetNames returns them.
            DataTable dt = new DataTable();
            dt.Columns.Add("field", typeof(String));
            foreach (string s in Enum.GetNames(typeof(ReportFields)))
            {
                DataRow row = dt.NewRow();
                row["field"] = s;
                dt.Rows.Add(row);
            }
            return dt;
        }

        public static String[] ReportFieldsArray()
        {
            return Enum.GetNames(typeof(ReportFields));
        }
    }
}

// Stand-in for the maker's Galnelin.Core library (its own, not to be had here): the operation and class
// enumerations and the exceptions the library uses. Every insert spelling is one value and every update
// spelling another, since callers set one spelling and the persisting class tests another.
using System;

namespace Galnelin.Core.Tools
{
    public enum OperacionSql
    {
        NONE = 0,
        Insert = 1,
        INSERT = Insert,
        ADD = Insert,
        Insertar = Insert,
        INSERTAR = Insert,
        soInsertar = Insert,
        Update = 2,
        UPDATE = Update,
        EDIT = Update,
        Actualizar = Update,
        MODIFICAR = Update,
        soActualizar = Update
    }

    public enum Clases
    {
        Activo,
        Activos,
        Activos_Fijos,
        INVENTARIO,
        MejorasActivos,
        Ubicacion
    }
}

namespace Galnelin.Core
{
    public class GalnelinException : Exception
    {
        public GalnelinException(string message) : base(message)
        {
        }
    }

    public class GalnelinRecordNotFoundException : GalnelinException
    {
        public GalnelinRecordNotFoundException(string message) : base(message)
        {
        }
    }
}

using System;
using System.Data.Common;

namespace SelroLia.DOCs.Converter
{
    internal static class Extensions
    {
        /// <summary>
        /// The comparison ignores case, so "ObjId" matches a column named "OBJID".
        /// </summary>
        public static bool IsField(this DbDataReader reader, int fieldIndex, string fieldName)
        {
            return String.Compare(reader.GetName(fieldIndex), fieldName, true) == 0;
        }
    }
}

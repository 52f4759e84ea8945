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

        /// <summary>
        /// Marks a group that already exists in the destination, with its parameters, as existing
        /// for the import: their ids are given as negative numbers.
        /// </summary>
        public static void MakeIdsNegative(this Data.ParameterGroup group)
        {
            group.Key.Id = -Math.Abs(group.Key.Id);
            if (group.Parameters != null)
                foreach (var parameter in group.Parameters)
                    parameter.Key.Id = -Math.Abs(parameter.Key.Id);
        }
    }
}

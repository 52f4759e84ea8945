/*
 * Maps a parameter type and a nullability flag to the matching typed column, creating that column
 * on a DynamicDataTable and returning it. Scalar and text types pick a nullable or non-nullable
 * column method by the flag. Binary-content types get a byte array column either way, and any
 * other type is rejected.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Data.Extensions
{
    public static class SpecialDynamicDataTableExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null table before any column is created; a
        /// NotSupportedException names any type that none of the three switches handles.
        /// </summary>
        public static DynamicDataColumn CreateColumn(this DynamicDataTable dataTable, string name, ParameterTypeId type, bool nullable)
        {
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");

            // If the chosen switch has no case for the type, control drops out of the if/else to
            // the binary switch below instead of failing here.
            if (nullable)
                switch (type)
                {
                    case ParameterTypeId.Boolean: return dataTable.AddNullableBooleanColumn(name);
                    case ParameterTypeId.TinyInt: return dataTable.AddNullableByteColumn(name);
                    case ParameterTypeId.SmallInt: return dataTable.AddNullableInt16Column(name);
                    case ParameterTypeId.Int: return dataTable.AddNullableInt32Column(name);
                    case ParameterTypeId.BigInt: return dataTable.AddNullableInt64Column(name);
                    case ParameterTypeId.Real: return dataTable.AddNullableSingleColumn(name);
                    case ParameterTypeId.Float: return dataTable.AddNullableDoubleColumn(name);
                    // Money, SmallMoney and Decimal share a decimal column; Date, Time and
                    // DateTime share a DateTime column, so Time is stored as DateTime.
                    case ParameterTypeId.Money:
                    case ParameterTypeId.SmallMoney:
                    case ParameterTypeId.Decimal: return dataTable.AddNullableDecimalColumn(name);
                    case ParameterTypeId.Date:
                    case ParameterTypeId.Time:
                    case ParameterTypeId.DateTime: return dataTable.AddNullableDateTimeColumn(name);
                    // All text-like kinds, including Html, Rtf and Password, become plain string
                    // columns.
                    case ParameterTypeId.VarChar:
                    case ParameterTypeId.Char:
                    case ParameterTypeId.Text:
                    case ParameterTypeId.NVarChar:
                    case ParameterTypeId.NChar:
                    case ParameterTypeId.NText:
                    case ParameterTypeId.Html:
                    case ParameterTypeId.Rtf:
                    case ParameterTypeId.Password: return dataTable.AddNullableStringColumn(name);
                    case ParameterTypeId.UniqueIdentifier: return dataTable.AddNullableGuidColumn(name);
                }
            else
                switch (type)
                {
                    // Same grouping as the nullable switch, using the non-nullable column methods;
                    // for example, Time with nullable false gives AddDateTimeColumn.
                    case ParameterTypeId.Boolean: return dataTable.AddBooleanColumn(name);
                    case ParameterTypeId.TinyInt: return dataTable.AddByteColumn(name);
                    case ParameterTypeId.SmallInt: return dataTable.AddInt16Column(name);
                    case ParameterTypeId.Int: return dataTable.AddInt32Column(name);
                    case ParameterTypeId.BigInt: return dataTable.AddInt64Column(name);
                    case ParameterTypeId.Real: return dataTable.AddSingleColumn(name);
                    case ParameterTypeId.Float: return dataTable.AddDoubleColumn(name);
                    case ParameterTypeId.Money:
                    case ParameterTypeId.SmallMoney:
                    case ParameterTypeId.Decimal: return dataTable.AddDecimalColumn(name);
                    case ParameterTypeId.Date:
                    case ParameterTypeId.Time:
                    case ParameterTypeId.DateTime: return dataTable.AddDateTimeColumn(name);
                    case ParameterTypeId.VarChar:
                    case ParameterTypeId.Char:
                    case ParameterTypeId.Text:
                    case ParameterTypeId.NVarChar:
                    case ParameterTypeId.NChar:
                    case ParameterTypeId.NText:
                    case ParameterTypeId.Html:
                    case ParameterTypeId.Rtf:
                    case ParameterTypeId.Password: return dataTable.AddStringColumn(name);
                    case ParameterTypeId.UniqueIdentifier: return dataTable.AddGuidColumn(name);
                }

            // Reached for any type the chosen switch did not return on. Document, File, Hyperlink
            // and Image get a byte array column whatever the nullable flag says; for example,
            // Image with nullable true falls past the first switch and lands here.
            switch (type)
            {
                case ParameterTypeId.Document:
                case ParameterTypeId.File:
                case ParameterTypeId.Hyperlink:
                case ParameterTypeId.Image: return dataTable.AddByteArrayColumn(name);
            }

            throw new NotSupportedException(type.EnumToString());
        }
    }
}

/*
 * Maps parameter type ids to the enum value naming the extended value table for that type, and
 * builds the table name from it. Several type ids share one table; for example Date, Time and
 * DateTime all map to the date-time table. The public methods first reject unsupported types with
 * NotSupportedException, then look up the table enum and turn it into text with EnumToString. All
 * the name builders end in the string overload, which appends the storage id only when it is
 * nonzero, so storage 0 gets the bare table name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
    public static class ExtendedParameterTypeTables
    {
        /// <summary>
        /// Keys are exactly the supported types, and the values need not be unique: Percent shares
        /// the float table, and SmallMoney shares the money table.
        /// </summary>
        internal static readonly Dictionary<ParameterTypeId, ExtendedParameters.ValueTables> ExtParameterDataTables = new Dictionary<ParameterTypeId, ExtendedParameters.ValueTables>
        {
            { ParameterTypeId.Date, ExtendedParameters.ValueTables.ExtendedDateTimeValues },
            { ParameterTypeId.Time, ExtendedParameters.ValueTables.ExtendedDateTimeValues },
            { ParameterTypeId.DateTime, ExtendedParameters.ValueTables.ExtendedDateTimeValues },

            { ParameterTypeId.Char, ExtendedParameters.ValueTables.ExtendedTextValues },
            { ParameterTypeId.VarChar, ExtendedParameters.ValueTables.ExtendedTextValues },
            { ParameterTypeId.NChar, ExtendedParameters.ValueTables.ExtendedTextValues },
            { ParameterTypeId.NVarChar, ExtendedParameters.ValueTables.ExtendedTextValues },

            { ParameterTypeId.TinyInt, ExtendedParameters.ValueTables.ExtendedTinyIntValues },
            { ParameterTypeId.SmallInt, ExtendedParameters.ValueTables.ExtendedSmallIntValues },
            { ParameterTypeId.Int, ExtendedParameters.ValueTables.ExtendedIntValues },
            { ParameterTypeId.BigInt, ExtendedParameters.ValueTables.ExtendedBigIntValues },

            { ParameterTypeId.Real, ExtendedParameters.ValueTables.ExtendedRealValues },
            { ParameterTypeId.Float, ExtendedParameters.ValueTables.ExtendedFloatValues },
            { ParameterTypeId.Percent, ExtendedParameters.ValueTables.ExtendedFloatValues },

            { ParameterTypeId.SmallMoney, ExtendedParameters.ValueTables.ExtendedMoneyValues },
            { ParameterTypeId.Money, ExtendedParameters.ValueTables.ExtendedMoneyValues },
            { ParameterTypeId.Decimal, ExtendedParameters.ValueTables.ExtendedDecimalValues },

            { ParameterTypeId.Boolean, ExtendedParameters.ValueTables.ExtendedBooleanValues },
            { ParameterTypeId.UniqueIdentifier, ExtendedParameters.ValueTables.ExtendedGuidValues },
        };

        /// <summary>
        /// Support means only that the type is a key in the dictionary above.
        /// </summary>
        public static bool IsExtendedParametersSupports(ParameterTypeId parameterType) =>
            ExtParameterDataTables.ContainsKey(parameterType);

        public static void CheckExtendedParameterType(ParameterTypeId parameterType)
        {
            if (!IsExtendedParametersSupports(parameterType))
                throw new NotSupportedException($"Extended parameters: `{parameterType}` not supported");
        }

        /// <summary>
        /// The check and the lookup read the same dictionary, so a type that passes the check is
        /// found by TryGetValue.
        /// </summary>
        public static ExtendedParameters.ValueTables GetExtendedParameterTypeTable(ParameterTypeId parameterType)
        {
            CheckExtendedParameterType(parameterType);

            if (ExtParameterDataTables.TryGetValue(parameterType, out var dataTable))
                return dataTable;

            throw new NotSupportedException($"Extended parameters: `{parameterType}` not supported");
        }

        /// <summary>
        /// A negative id is rejected here as well as in the string overload, after the type check,
        /// so an unsupported type throws NotSupportedException even when the id is also negative.
        /// </summary>
        public static string GetExtendedParameterValuesTableName(ParameterTypeId parameterType, int valuesStorageId)
        {
            CheckExtendedParameterType(parameterType);

            if (valuesStorageId < 0)
                throw new ArgumentOutOfRangeException($"storageId ({valuesStorageId}) < 0");

            return GetExtendedParameterValuesTableName(GetExtendedParameterTypeTable(parameterType).EnumToString(), valuesStorageId);
        }

        /// <summary>
        /// The type check runs before the null check, so an unsupported type with a null storage
        /// throws NotSupportedException rather than ArgumentNullException; otherwise the storage's
        /// Key.Id becomes the suffix.
        /// </summary>
        public static string GetExtendedParameterValuesTableName(ParameterTypeId parameterType, ExtendedParametersStorage valuesStorage)
        {
            CheckExtendedParameterType(parameterType);

            if (valuesStorage == null)
                throw new ArgumentNullException(nameof(valuesStorage));

            return GetExtendedParameterValuesTableName(GetExtendedParameterTypeTable(parameterType).EnumToString(), valuesStorage.Key.Id);
        }

        /// <summary>
        /// The default id of 0 produces the unsuffixed name.
        /// </summary>
        public static string GetExtendedParameterValuesTableName(Enum table, int valuesStorageId = 0) =>
            GetExtendedParameterValuesTableName(table.EnumToString(), valuesStorageId);

        /// <summary>
        /// An extension on string and the common end point of the overloads. A null or empty name
        /// throws ArgumentNullException and a negative id throws ArgumentOutOfRangeException; for
        /// example, name "T" with id 5 gives "T5".
        /// </summary>
        public static string GetExtendedParameterValuesTableName(this string tableName, int valuesStorageId = 0)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));

            if (valuesStorageId < 0)
                throw new ArgumentOutOfRangeException($"storageId ({valuesStorageId}) < 0");

            var huge = new StringBuilder(tableName);

            // Id 0 adds no suffix, so the default storage and a caller that omits the id get the
            // same name.
            if (valuesStorageId != 0)
                huge.Append(valuesStorageId);

            return huge.ToString();
        }
    }
}

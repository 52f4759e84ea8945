/*
 * Holds the set of parameter types allowed for generated parameters and offers a test and a
 * throwing check on it. The set lists the same nineteen types as the keys of the extended
 * parameter table mapping.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
    public static class GeneratedParameterTypeValidator
    {
        /// <summary>
        /// Membership alone decides support; a type must be added here before a generated parameter
        /// can use it.
        /// </summary>
        internal static readonly HashSet<ParameterTypeId> SupportedTypes = new HashSet<ParameterTypeId>
        {
            ParameterTypeId.Date,
            ParameterTypeId.Time,
            ParameterTypeId.DateTime,

            ParameterTypeId.Char,
            ParameterTypeId.VarChar,
            ParameterTypeId.NChar,
            ParameterTypeId.NVarChar,

            ParameterTypeId.TinyInt,
            ParameterTypeId.SmallInt,
            ParameterTypeId.Int,
            ParameterTypeId.BigInt,

            ParameterTypeId.Real,
            ParameterTypeId.Float,
            ParameterTypeId.Percent,

            ParameterTypeId.SmallMoney,
            ParameterTypeId.Money,
            ParameterTypeId.Decimal,

            ParameterTypeId.Boolean,
            ParameterTypeId.UniqueIdentifier,
        };

        public static bool IsGeneratedParametersSupports(ParameterTypeId parameterType) =>
            SupportedTypes.Contains(parameterType);

        /// <summary>
        /// Throws NotSupportedException for types not in the set. It is used by the typed
        /// constructor and by Assign of GeneratedParameterInfo.
        /// </summary>
        public static void CheckGeneratedParameterType(ParameterTypeId parameterType)
        {
            if (!IsGeneratedParametersSupports(parameterType))
                throw new NotSupportedException($"Generated parameters: `{parameterType}` not supported");
        }
    }
}

/*
 * Represents extended parameter values read from database rows. ValuedExtendedParameter identifies
 * a stored value by its primary key, or by parameter id when either key is zero, so it can serve
 * as a key in hash-based collections. ParameterValueReadInfo holds a column's type and nullability
 * and turns a reader column into DynamicData. For a NULL in a non-nullable one-to-one column, it
 * substitutes the parameter's default value instead.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Data.Common;

    using SelroLia.DOCs.Data;
    using static SelroLia.DOCs.Data.ExtendedParameters;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

    internal class ValuedExtendedParameter
    {
        public ValuedExtendedParameter(int parameterId, long valuePrimaryKey)
        {
            ValuePrimaryKey = valuePrimaryKey;
            ParameterId = parameterId;
        }

        public long ValuePrimaryKey { get; }
        public int ParameterId { get; }

        public override bool Equals(object obj)
        {
            ValuedExtendedParameter valuedParameter = obj as ValuedExtendedParameter;
            if (valuedParameter != null)
            {
                // A zero key on either side means the value has no stored row yet, so only
                // parameter ids are compared. For example, keys 5 and 0 with parameter id 3 on
                // both sides are equal.
                if (ValuePrimaryKey != 0 && valuedParameter.ValuePrimaryKey != 0)
                {
                    return (valuedParameter.ValuePrimaryKey == ValuePrimaryKey);
                }
                return (valuedParameter.ParameterId == ParameterId);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Both branches hash by parameter id, since a zero key on either side makes Equals
            // match by parameter id.
            if (ValuePrimaryKey != 0)
            {
                return ParameterId.GetHashCode();
            }
            return ParameterId.GetHashCode();
        }
    }

    /// <summary>
    /// Describes how one parameter column is read, and what stands in when the database holds NULL.
    /// </summary>
    internal class ParameterValueReadInfo
    {
        public readonly Type Type;
        public readonly bool Nullable;
        public readonly bool IsInTableOneToOne;
        public readonly ParameterInfo Parameter;

        /// <summary>
        /// Leaves IsInTableOneToOne false and Parameter null, so GetValue checks for NULL only when
        /// the column is nullable, and GetDefaultValue always returns null.
        /// </summary>
        public ParameterValueReadInfo(Type type, bool nullable)
        {
            this.Type = type;
            this.Nullable = nullable;
        }

        public ParameterValueReadInfo(Type type, bool nullable, bool isInTableOneToOne, ParameterInfo parameter)
        {
            this.Type = type;
            this.Nullable = nullable;
            this.IsInTableOneToOne = isInTableOneToOne;
            this.Parameter = parameter;
        }

        public DynamicData GetValue(DbDataReader reader, int ordinal)
        {
            // A NULL check is made only in these cases; otherwise the column is read directly as
            // Type.
            if (this.Nullable || this.IsInTableOneToOne)
            {
                if (reader.IsDBNull(ordinal))
                {
                    // A nullable column keeps NULL as null. A non-nullable one-to-one column gets
                    // the parameter's default, parsed from its string form.
                    if (!this.Nullable && this.IsInTableOneToOne)
                    {
                        if (this.Parameter != null)
                        {
                            return ParameterTypeInfo.GetDynamicDataFromString(
                                this.Parameter.ParameterType, this.Parameter.DefaultValue);
                        }
                        return null;
                    }
                    return null;
                }
            }
            return DynamicDataReader.GetValue(reader, ordinal, Type);
        }

        /// <summary>
        /// Mirrors the NULL handling in GetValue without reading a column.
        /// </summary>
        public DynamicData GetDefaultValue()
        {
            if (!this.Nullable)
            {
                if (this.Parameter != null)
                {
                    return ParameterTypeInfo.GetDynamicDataFromString(
                        this.Parameter.ParameterType, this.Parameter.DefaultValue);
                }
                return null;
            }

            return null;
        }
    }
}

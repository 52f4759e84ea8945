/*
 * Extends the typed parameter to value types read from and written to nullable columns of T?. A T?
 * without a value puts the parameter in the null state, and the null state is written back as a T?
 * without a value. Columns that do not carry T? go to Parameter<T>.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Extensions;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
    public abstract class StructParameter<T> : Parameter<T>
        where T : struct
    {
        protected StructParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        { }

        /// <summary>
        /// A struct value cannot be null, so it is simply converted and the null flag is cleared.
        /// </summary>
        protected override void SetServerValue(T value)
        {
            _value = ConvertNewValue(value);
            _isNull = false;
        }

        /// <summary>
        /// A missing value moves the parameter to the null state only if it is not already null,
        /// which keeps _value at the empty value.
        /// </summary>
        private void SetNullableServerValue(T? value)
        {
            if (value.HasValue)
            {
                SetServerValue(value.Value);
            }
            else if (!_isNull)
            {
                _value = GetEmptyTValue();
                _isNull = true;
            }
        }

        protected internal override void UpdateValue(DynamicData data)
        {
            // Null data puts the parameter in the null state without checking
            // ParameterInfo.Nullable.
            if (data == null)
            {
                if (!_isNull)
                {
                    _value = GetEmptyTValue();
                    _isNull = true;
                }
                return;
            }

            base.UpdateValue(data);
        }

        protected internal override void UpdateValue(FrozenDynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is FrozenDynamicDataColumn<T?> nullableDataColumn)
            {
                SetNullableServerValue(nullableDataColumn.GetValue(ref row));
                return;
            }

            base.UpdateValue(dataColumn, row);
        }

        protected internal override bool UpdateValueIfNotNull(FrozenDynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is FrozenDynamicDataColumn<T?> nullableDataColumn)
            {
                var value = nullableDataColumn.GetValue(ref row);
                // This follows the same contract as the base class. It returns true, with nothing
                // changed, when a non-nullable parameter reads no value.
                if (!value.HasValue && !ParameterInfo.Nullable)
                {
                    return true;
                }

                SetNullableServerValue(value);

                return false;
            }

            return base.UpdateValueIfNotNull(dataColumn, row);
        }

        protected internal override void SetTo(DynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is DynamicDataColumn<T?> nullableColumn)
            {
                // The null state is written as a T? without a value rather than as the empty
                // value.
                var value = _isNull ? default(T?) : _value;
                nullableColumn.SetValue(ref row, value);
                return;
            }
            base.SetTo(dataColumn, row);
        }
    }
}

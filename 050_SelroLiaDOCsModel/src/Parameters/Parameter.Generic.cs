using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
	public abstract class Parameter<T> : Parameter
	{
		/// <summary>
		/// Holds the typed value; while the parameter is null this holds the empty value rather
		/// than a real one.
		/// </summary>
		protected T _value;
        /// <summary>
        /// Null state is tracked separately from _value, so value-type parameters can still be
        /// null; IsNull, GetValue and SetTo all read this flag.
        /// </summary>
        protected bool _isNull;

		protected Parameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
            _value = GetEmptyTValue();
            // A nullable parameter starts out null and a non-nullable one starts with the empty
            // value, so a fresh int parameter reads 0 if GetEmptyTValue is not overridden.
            _isNull = info.Nullable;
        }

        public virtual T Value
        {
            get => _value;
            set
            {
                base.Value = value;
            }
        }

        public static implicit operator T(Parameter<T> parameter)
        {
            // A null parameter reference converts to default(T) instead of throwing.
            return parameter != null ? parameter.Value : default;
        }

        protected override object GetValue()
        {
            return IsNull ? null : (object) _value;
        }

        protected override object GetServerValue()
        {
            return IsNull ? null : (object) _value;
        }

        protected override void SetValue(object value)
        {
            SetValue(value, true);
        }

        protected override void SetServerValue(object value)
        {
            SetValue(value, false);
        }

        /// <summary>
        /// The typed server path calls the ConvertNewValue(T) overload, which returns the value
        /// unchanged by default; it neither compares the old value nor calls SetModified.
        /// </summary>
        protected virtual void SetServerValue(T value)
        {
            if (value == null && ParameterInfo.Nullable)
            {
                if (!_isNull)
                {
                    _value = GetEmptyTValue();
                    _isNull = true;
                }
            }
            else
            {
                _value = ConvertNewValue(value);
                _isNull = false;
            }
        }

        private void SetValue(object value, bool updateModified)
        {
            // The previous value is captured before any change, so SetModified receives what the
            // parameter held, or null if it was null.
            var oldValue = _isNull ? null : (object) _value;
            // Null only makes the parameter null when it is nullable; for a non-nullable one, null
            // falls through to ConvertNewValue and becomes the empty value with _isNull false.
            if (value == null && ParameterInfo.Nullable)
            {
                if (!_isNull)
                {
                    _value = GetEmptyTValue();
                    _isNull = true;

                    if (updateModified)
                    {
                        SetModified(oldValue);
                    }
                }
            }
            else
            {
                var convertedValue = ConvertNewValue(value);
                // Assigning a value equal to the current one changes nothing and marks nothing
                // modified, while assigning anything to a null parameter always counts as a
                // change.
                if (_isNull || !Equals(_value, convertedValue))
                {
                    _value = convertedValue;
                    _isNull = false;

                    if (updateModified)
                    {
                        SetModified(oldValue);
                    }
                }
            }
        }

        protected sealed override object GetEmptyValue()
        {
            return GetEmptyTValue();
        }

        protected virtual T GetEmptyTValue()
        {
            return default;
        }

        public T EmptyValue => GetEmptyTValue();

        /// <summary>
        /// The _value == null test can only be true when T is a reference type or a nullable type.
        /// </summary>
        public override bool IsEmpty => base.IsEmpty || _value == null;

        public override bool IsNull => _isNull;

        protected virtual T ConvertNewValue(object value)
        {
            // An empty string is treated like null, so "" assigned to an int parameter yields the
            // empty value, 0 by default.
            if (value == null
                || (value is string s && string.IsNullOrEmpty(s)))
            {
                return EmptyValue;
            }

            if (value is T tValue)
            {
                return tValue;
            }

            return ChangeTypeOnNewValue(value);
        }

        protected virtual T ConvertNewValue(T value)
        {
            return value;
        }

        private T ChangeTypeOnNewValue(object value)
        {
            var type = typeof(T);

            T result;
            // Conversion is tried only when both the value and T implement IConvertible. For
            // example, "42" becomes 42 for int, "abc" fails inside Convert.ChangeType and is
            // rethrown wrapped, and int? is rejected outright because Nullable<T> does not
            // implement IConvertible.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    result = (T) Convert.ChangeType(value, type);
                }
                catch (Exception ex)
                {
                    throw CreateInvalidCastException(type, value, ex);
                }
            }
            else
            {
                throw CreateInvalidCastException(type, value);
            }

            return result;
        }

        private Exception CreateInvalidCastException(Type type, object value, Exception innerException = null)
        {
            // The message carries the target type, the value text and its type, the parameter name
            // and its reference group name.
            return new InvalidCastException(string.Format(Messages.ParameterCastValueError, type.FullName, value.ToString(), value.GetType().FullName, ParameterInfo.Name, ParameterInfo.Group.ReferenceGroup.Name), innerException);
        }

        protected internal override void UpdateValue(DynamicData data)
        {
            // Data typed as T is applied through SetServerValue(T) without going through object.
            // Any other data is handled by the base class.
            if (data is DynamicData<T> dynamicData)
            {
                SetServerValue(dynamicData.GetValue());
                return;
            }

            base.UpdateValue(data);
        }

        protected internal override void UpdateValue(FrozenDynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is FrozenDynamicDataColumn<T> nullableDataColumn)
            {
                SetServerValue(nullableDataColumn.GetValue(ref row));
                return;
            }

            base.UpdateValue(dataColumn, row);
        }

        protected internal override bool UpdateValueIfNotNull(FrozenDynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is FrozenDynamicDataColumn<T> frozenDataColumn)
            {
                var value = frozenDataColumn.GetValue(ref row);
                // Returns true to signal that a null from the column was skipped for a
                // non-nullable parameter, leaving its value untouched. Otherwise it applies the
                // value and returns false.
                if (value == null && !ParameterInfo.Nullable)
                {
                    return true;
                }

                SetServerValue(value);

                return false;
            }

            return base.UpdateValueIfNotNull(dataColumn, row);
        }

        protected internal override void SetTo(DynamicDataColumn dataColumn, int row)
        {
            if (dataColumn is DynamicDataColumn<T> nullableColumn)
            {
                // This writes _value without checking _isNull, so a null parameter writes its
                // empty value.
                nullableColumn.SetValue(ref row, _value);
                return;
            }
            base.SetTo(dataColumn, row);
        }
	}
}

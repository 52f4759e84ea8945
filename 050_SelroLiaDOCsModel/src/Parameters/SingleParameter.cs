/*
 * A float parameter that refuses NaN and both infinities. Both conversion paths, from object and
 * from float, throw InvalidOperationException naming the parameter, so such values are never
 * stored. GetSingle returns the stored field directly.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Description.Expressions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
	public class SingleParameter : FloatPointParameter<float>
	{
        public SingleParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{ }

		public override float GetSingle()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		protected override float ConvertNewValue(object value)
		{
			// The check runs after the base conversion, so it also catches overflow during
			// conversion. For example, the double 1e300 becomes float infinity in
			// Convert.ChangeType and is rejected here.
			var newValue = base.ConvertNewValue(value);

			if (float.IsNaN(newValue) || float.IsInfinity(newValue))
			{
				throw new InvalidOperationException(string.Format(Messages.SetNaNParameterValueError, ParameterInfo.Name));
			}

            return newValue;
        }

        protected override float ConvertNewValue(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                throw new InvalidOperationException(string.Format(Messages.SetNaNParameterValueError, ParameterInfo.Name));
            }
            return value;
        }
    }
}

/*
 * Holds a DateTimeParameterOffset value that travels to and from the server as text. Outgoing
 * values are formatted with ToString, and incoming strings from direct sets, dynamic data or
 * frozen data columns are parsed by Convert before the base struct handling sees them. Non-string
 * inputs pass to the base class unchanged.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
	public class DurationParameter : StructParameter<DateTimeParameterOffset>
	{
		public DurationParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		protected override object GetServerValue()
		{
			return Value.ToString();
		}

		protected override void SetServerValue(object value)
		{
			if (value is String)
			{
				value = Convert((String)value);
			}

			base.SetServerValue(value);
		}

		protected override void SetValue(object value)
		{
			if (value is String)
			{
				value = Convert((String)value);
			}

			base.SetValue(value);
		}

		protected internal override void UpdateValue(DynamicData data)
		{
			var StringData = data as StringDynamicData;
			if (StringData != null)
			{
				SetServerValue(Convert(StringData.Value));
			}
			else
			{
				base.UpdateValue(data);
			}
		}

		protected internal override void UpdateValue(FrozenDynamicDataColumn dataColumn, int row)
		{
			var typedDataColumn = dataColumn as FrozenDynamicDataColumn<string>;
			if (typedDataColumn != null)
			{
				// The raw string goes to SetServerValue, which does the parsing.
				SetServerValue(typedDataColumn.GetValue(ref row));
			}
			else
			{
				base.UpdateValue(dataColumn, row);
			}
		}

		protected internal override bool UpdateValueIfNotNull(FrozenDynamicDataColumn dataColumn, int row)
		{
			var typedDataColumn = dataColumn as FrozenDynamicDataColumn<string>;
			if (typedDataColumn != null)
			{
				string value = typedDataColumn.GetValue(ref row);
				// A null for a non-nullable parameter returns true and sets nothing; a null for a
				// nullable one fails the string check and reaches the base as null.
				if ((value == null) && !ParameterInfo.Nullable)
				{
					return true;
				}
				SetServerValue(value);
				return false;
			}
			else
			{
				return base.UpdateValueIfNotNull(dataColumn, row);
			}
		}

		private static DateTimeParameterOffset Convert(string value)
		{
			DateTimeParameterOffset result;
			// Unparseable text yields Zero rather than an error.
			if (!DateTimeParameterOffset.TryParse(value, out result))
			{
				return DateTimeParameterOffset.Zero;
			}
			return result;
		}
	}
}

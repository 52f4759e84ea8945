/*
 * Operand that holds one value wrapped in DynamicData, with factory methods and a text form.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class ValueOperand : Operand
    {
		public ValueOperand()
		{ }

		[DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual DynamicData Value { get; set; }

        public override bool IsValue => true;
		public static ValueOperand Create(object value)
        {
            return new ValueOperand { Value = DynamicData.Create(value) };
        }

        public static ValueOperand Create<T>(T value)
        {
            return new ValueOperand { Value = DynamicData.Create<T>(value) };
        }

        public override string ToString()
        {
            // Prints NULL when no value is wrapped.
            return Value != null ? $"{Value}" : $"NULL";
        }

		/// <summary>
		/// Builds a new operand by wrapping the unwrapped value again; Value must be non-null here.
		/// </summary>
		public override object Clone()
		{
			return ValueOperand.Create(Value.GetWrappedValue());
		}
	}
}

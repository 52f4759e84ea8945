/*
 * Operand that holds several values wrapped in DynamicData, for comparing against a set of values.
 * The Create overloads wrap a value in one step.
 */
using System.Collections;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Converters;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
    public class ValueListOperand : Operand
    {
        public ValueListOperand()
        { }

        public override bool IsValueList => true;

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual DynamicData Values { get; set; }

        public static ValueListOperand Create(object value)
        {
            return new ValueListOperand { Values = DynamicData.Create(value) };
        }

        public static ValueListOperand Create<T>(T value)
        {
            return new ValueListOperand { Values = DynamicData.Create<T>(value) };
        }

        public override string ToString()
        {
            // A null Values, or a wrapped value that is not a sequence, gives a fixed message
            // instead of throwing. Otherwise the converter formats the sequence.
            if (!(Values?.GetWrappedValue() is IEnumerable values))
            {
                return "Values are not a sequence";
            }

            return ObjectToStringConverter.Convert(values);
		}
	}
}

/*
 * Rule that carries a count as a plain value operand.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Data.Search.Rules
{
    [DataContract]
    public class QuantitySearchRule : SearchRule
    {
        /// <summary>
        /// Value must be a ValueOperand; otherwise InvalidOperationException is thrown, with the
        /// operand's type name as its message. The wrapped value goes through Convert.ToInt32: "12"
        /// gives 12, 3.6 gives 4, null gives 0, and a value outside the int range throws
        /// OverflowException.
        /// </summary>
        public int GetValue()
        {
            if(!(Value is ValueOperand value))
            {
                throw new InvalidOperationException(Value?.GetType().Name);
            }
            return Convert.ToInt32(value.Value.GetWrappedValue());
        }

        public override string ToString()
        {
            return $"[{Texts.CountText} = {base.ToString()}]";
        }

        public override object Clone()
        {
            return new QuantitySearchRule { Value = (Operand)Value.Clone() };
        }
    }
}

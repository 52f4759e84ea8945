/*
 * Month element giving the current local month number; with ShowLeadingZeros the "D2" format pads
 * it, so month 3 becomes "03", otherwise "3".
 */
using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    public class MonthElementReferenceObject : NumberElementsReferenceObject
    {
        protected override string GetTextValueInternal(ReferenceObject referenceObject)
        {
            string format = (bool)ShowLeadingZeros ? "D2" : string.Empty;
            return DateTime.Now.Month.ToString(format);
        }

        public override string GetTestValue(string parameter)
        {
            return GetTextValue(null);
        }

        internal MonthElementReferenceObject(NumberElementsReference reference) : base(reference)
        {
        }

        public BooleanParameter ShowLeadingZeros
        {
            get { return (BooleanParameter)this[FieldKeys.ShowLeadingZeros]; }
        }
    }
}

/*
 * Date element whose text is the process's local current time formatted with the element's Format
 * string; the test value is the same text because the reference object is not used.
 */
using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    public class CurrentDateElementReferenceObject : NumberElementsReferenceObject
    {
        protected override string GetTextValueInternal(ReferenceObject referenceObject)
        {
            DateTime currentServerDateTime = GetCurrentServerDateTime();
            return currentServerDateTime.ToString(Format.GetString());
        }

        public override string GetTestValue(string parameter)
        {
            return GetTextValue(null);
        }

        /// <summary>
        /// Returns DateTime.Now of the machine running this code.
        /// </summary>
        private DateTime GetCurrentServerDateTime()
        {
            return DateTime.Now;
        }

        internal CurrentDateElementReferenceObject(NumberElementsReference reference) : base(reference)
        {
        }

        public StringParameter Format
        {
            get { return (StringParameter)this[FieldKeys.Format]; }
        }
    }
}

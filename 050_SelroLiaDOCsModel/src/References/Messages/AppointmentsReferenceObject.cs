/*
 * Base object of the appointments reference: it exposes its class as AppointmentsType and its name
 * parameter, read by a fixed Guid key, which also serves as its string form.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Messages
{
    public class AppointmentsReferenceObject : SpecialReferenceObject<AppointmentsReference>
    {
        internal AppointmentsReferenceObject(AppointmentsReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning null when the class is of another
        /// kind.
        /// </summary>
        public new AppointmentsType Class => (base.Class as AppointmentsType ?? throw new InvalidOperationException("base.Class is not AppointmentsType"));

        public static class Fields
        {
            public static readonly Guid Name = new Guid("046e3497-d807-4449-9eb5-94d42819f151");
        }

        protected override string ToStringBase()
        {
            return Name;
        }

        public Parameters.StringParameter Name => (Parameters.StringParameter)ParameterValues[Fields.Name];
    }
}

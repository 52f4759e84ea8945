/*
 * A delay state that waits until a date-and-time parameter; like DelayOfObject, it always creates
 * a task and reports duration support.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class DelayToObject : StateObject
    {
        internal DelayToObject(StateReference reference)
            : base(reference)
        {
        }

        public DateTimeParameter DateAndTime
        {
            get { return (DateTimeParameter)ParameterValues[Fields.DateAndTime]; }
        }

        protected override bool IsAlwaysCreateTask
        {
            get { return true; }
        }

        public override bool SupportDuration
        {
            get { return true; }
        }

        /// <summary>
        /// Guid key into ParameterValues for the DateAndTime parameter.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid DateAndTime = new Guid("42fe76ad-943f-411b-87d0-9ff41b24918b");
        }
    }
}

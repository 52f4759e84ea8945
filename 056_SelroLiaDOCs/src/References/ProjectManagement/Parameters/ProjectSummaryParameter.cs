/*
 * Base for numeric summary parameters of a project element. The constructor captures the owning
 * project element once. The sealed GetValue then hands that element to the subclass's
 * GetValue(ProjectElement), and falls back to zero when there is no element.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ReferenceObjects;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.PlanningTasks;

namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    public abstract class ProjectSummaryParameter : Parameter<double>
    {
        /// <summary>
        /// This property is static on a non-generic class, so a single lock object is shared by
        /// every derived summary parameter.
        /// </summary>
        protected static object SyncRoot { get; } = new object();

        private ProjectElement _ownerElement;

        protected ProjectSummaryParameter(ParameterCollection owner, ParameterInfo info) :
            base(owner, info)
        {
            ReferenceObjectParameters p = owner as ReferenceObjectParameters;
            // Stays null when the owner collection does not belong to a reference object, or when
            // that object is not a ProjectElement.
            _ownerElement = p?.Object as ProjectElement;
        }

        public override bool IsEmpty
        {
            // The parameter always reports itself as not empty, so a zero result still counts as a
            // value.
            get { return false; }
        }

        protected ProjectElement OwnerElement
        {
            get { return _ownerElement; }
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }   

        protected sealed override object GetValue()
        {
            if (_ownerElement == null)
                return 0;
            
            return GetValue(_ownerElement);
        }

        protected abstract double GetValue(ProjectElement ownerElement);
    }
}

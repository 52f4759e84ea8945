/*
 * Base for read-only numeric parameters that measure the resource workload of a project element.
 * It resolves the element from the owning parameter collection and selects the used resources that
 * are either planned or actual. Subclasses can then sum the Number values of those resources. Any
 * attempt to set a value throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
   public abstract class ResourcesWorkLoadParameter : Parameter<double>
    {
        public ResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        public override bool IsReadOnly => true;

        public override bool IsEmpty=> false;

        protected override void SetValue(object value)
        {
            throw new NotSupportedException();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        protected ProjectElement GetProjectElement()
        {
            if (Owner is ReferenceObjectParameters ownerElement)
                return ownerElement.Object as ProjectElement;
            return null;
        }

        protected IEnumerable<ResourcesUsedReferenceObject> GetNonExpendableResources(bool plannedResourses)
        {
            ProjectElement projectElement = GetProjectElement();

            // With no owning project element, the result is an empty sequence, so the sum becomes
            // zero.
            if (projectElement == null)
                return Enumerable.Empty<NonExpendableResourcesUsedReferenceObject>();

            // Planned resources are those whose class is group-used, or non-expendable ones with
            // an empty GroupUsed reference; in both cases they must also be marked planned.
            if (plannedResourses)
                return projectElement.UsedResources.Where(r => (r.Class.IsGroupUsedResourcesUsedReference || (r is NonExpendableResourcesUsedReferenceObject n && n.GroupUsed.Value == Guid.Empty)) && r.IsPlanned);

            // Actual resources are any whose class is not expendable and that are marked actual.
            return projectElement.UsedResources.Where(r => !r.Class.IsExpendableResourcesUsedReference && r.IsActual);
        }

        protected double GetNonExpendableResourcesNumber(bool plannedResourses)
        {
            // For example, two matching resources with Number 1.5 and 2 give 3.5.
            return GetNonExpendableResources(plannedResourses).Sum(r => r.Number);
        }

    }
}

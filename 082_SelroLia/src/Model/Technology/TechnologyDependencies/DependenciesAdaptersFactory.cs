/*
 * Picks an ISupportDependencies adapter for a ReferenceObject. A match on the fixed class GUID
 * gives the workshop-step adapter, a StructuredTechnologicalOperation gives the operation adapter,
 * and anything else throws NotSupportedException.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    public static class DependenciesAdaptersFactory
    {
        public static ISupportDependencies CreateAdapter(ReferenceObject referenceObject)
        {
            // This test runs first, so a GUID match wins even when the object is also a
            // StructuredTechnologicalOperation.
            if (referenceObject.Class.Guid == new System.Guid("25fad9d1-be23-4f4b-9afc-581b6d96b992"))
                return new SupportDependenciesWorkshopStepAdapter(referenceObject);

            if (referenceObject is StructuredTechnologicalOperation)
                return new SupportDependenciesOperationAdapter(referenceObject);

            throw new System.NotSupportedException(Messages.TechnologyAdapterNotExisting);
        }
    }
}

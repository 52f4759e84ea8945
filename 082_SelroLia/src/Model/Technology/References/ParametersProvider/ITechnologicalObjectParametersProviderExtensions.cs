/*
 * Converts a parameters provider to a ReferenceObject with an as-cast, giving null when the
 * provider is not one.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
    public static class ITechnologicalObjectParametersProviderExtensions
    {
        public static ReferenceObject AsReferenceObject(this ITechnologicalObjectParametersProvider parameterProvider) => parameterProvider as ReferenceObject;
    }
}

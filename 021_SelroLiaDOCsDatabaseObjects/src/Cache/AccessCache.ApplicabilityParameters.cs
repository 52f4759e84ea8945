/*
 * Holds applicability parameter names as string constants built with nameof, so each value equals
 * its identifier and renaming a constant also changes the string it carries.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    internal static class ApplicabilityParameters
    {
        public const string StartProductGuid = nameof(StartProductGuid);

        public const string EndProductGuid = nameof(EndProductGuid);

        public const string ApplicabilityConditions = nameof(ApplicabilityConditions);

        public const string ObjectGuid = nameof(ObjectGuid);

        public const string ReferenceGuid = nameof(ReferenceGuid);

        public const string ApplicabilityGroup = nameof(ApplicabilityGroup);
    }
}

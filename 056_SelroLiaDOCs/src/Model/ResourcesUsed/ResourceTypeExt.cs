/*
 * Maps each of the three ResourceType values to its display text, its icon and the class GUID of
 * its resources-used reference. Each mapping is an extension method with one switch.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    using System;
    using SelroLia.DOCs.References.ResourcesUsed;
    using SelroLia.DOCs.Resources.ProjectManagement;

    public static class ResourceTypeExt
    {
        public static string GetText(this ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Expendable:
                    return Texts.ExpandableResource;

                case ResourceType.NonExpendable:
                    return Texts.NonExpandableResource;

                case ResourceType.GroupUsed:
                    return Texts.GroupUsedResourcesUsed;

                // Values outside the three cases throw rather than falling back to a default text.
                default:
                    throw new ArgumentException(nameof(ResourceType));
            }
        }

        public static IconImage GetIcon(this ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Expendable:
                    return IconImage.Get("ExpendableResource");

                case ResourceType.NonExpendable:
                    return IconImage.Get("NonExpendableResource");

                case ResourceType.GroupUsed:
                    // Group-used resources take a list-panel icon rather than one named after
                    // their type.
                    return IconImage.Get("ListPanel_small");

                // Unlike GetText and GetClassGuid, an unhandled value yields a null icon instead
                // of an exception, so callers must allow for null.
                default:
                    return null;
            }
        }

        public static Guid GetClassGuid(this ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Expendable:
                    return ResourcesUsedTypes.Keys.ExpendableResourcesUsedReference;

                case ResourceType.NonExpendable:
                    return ResourcesUsedTypes.Keys.NonExpendableResourcesUsedReference;

                case ResourceType.GroupUsed:
                    return ResourcesUsedTypes.Keys.GroupUsedResourcesUsedReference;

                // An unknown type has no class GUID and throws NotSupportedException.
                default:
                    throw new NotSupportedException(nameof(resourceType));
            }
        }
    }
}

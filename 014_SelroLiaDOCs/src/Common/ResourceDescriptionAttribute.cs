using System;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Names the CustomAttributesResources text that describes an enum or one of its members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class ResourceDescriptionAttribute : Attribute
    {
        public ResourceDescriptionAttribute( string resourceKey )
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        /// <summary>
        /// The text under ResourceKey, or the key itself when the resources have none.
        /// </summary>
        public string Description => CustomAttributesResources.ResourceManager.GetString(ResourceKey, CustomAttributesResources.Culture) ?? ResourceKey;
    }
}

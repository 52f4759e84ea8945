using System;

namespace SelroLia.DOCs.Common.Extensions
{
    public static partial class AdvancedEnumsExtensions
    {
        /// <summary>
        /// The display text of a member: the string ResourceKey of the strongly typed resource
        /// class ResourceType. DescriptionType names the kind of text it is.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum, AllowMultiple = true)]
        public sealed class ResourceKeyDescription : Attribute
        {
            public ResourceKeyDescription(Type resourceType, string resourceKey, string descriptionType = null, bool isDefault = true)
            {
                ResourceType = resourceType;
                ResourceKey = resourceKey;
                DescriptionType = descriptionType;
                IsDefault = isDefault;
            }

            public Type ResourceType { get; }

            public string ResourceKey { get; }

            public string DescriptionType { get; }

            public bool IsDefault { get; }
        }
    }
}

/*
 * Bit flags that choose how access rights are loaded: each option from EditorMode to
 * IncludeDefaultIfAccessRightsEmpty is its own power of two, 1 up to 131072, so options combine
 * with |, as EditorMode | OnlyActual = 65.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
    [DataContract, Flags]
    public enum AccessRightsLoadOptions
    {
        [EnumMember] Default = 0,
        /// <summary>
        /// None has no EnumMember and equals Default, so both names mean no options; HasFlag(None)
        /// is true for every value, so test options by mask instead.
        /// </summary>
        None = Default,
        [EnumMember] EditorMode = 1,
        [EnumMember] InheritedMode = 2,
        [EnumMember] UseCredeintialAccesses = 4,
        [EnumMember] WithoutAllUsers = 8,
        [EnumMember] WithoutStages = 16,
        [EnumMember] CredentialsMode = 32,
        [EnumMember] OnlyActual = 64,
        [EnumMember] IncludePartiallyActive = 128,
        [EnumMember] DirectAccessRightsOnly = 256,
        [EnumMember] NoObjectAccesses = 512,
        [EnumMember] NoOwner = 1024,
        [EnumMember] Objects = 2048,
        [EnumMember] AllowedAccessTypeRights = 4096,
        [EnumMember] IncludeHiddenAccessRights = 8192,
        [EnumMember] UseAccessDirection = 16384,
        [EnumMember] DeleteRestrictionDirection = 32768,
        [EnumMember] ConsiderUserGroupsObjectRestrictionState = 65536,
        /// <summary>
        /// The client's rights editors ask for the default rights when an item has none of its own.
        /// </summary>
        [EnumMember] IncludeDefaultIfAccessRightsEmpty = 131072
    }
}

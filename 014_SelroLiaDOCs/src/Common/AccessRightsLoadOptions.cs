using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Values are distinct powers of two, so options combine with |. Default, zero, sets no option.
    /// </summary>
    [DataContract, Flags]
    public enum AccessRightsLoadOptions
    {
        [EnumMember] Default = 0,
        None = Default,
        [EnumMember] EditorMode = 1,
        [EnumMember] InheritedMode = 2,
        [EnumMember] UseCredeintialAccesses = 4,
        [EnumMember] WithoutAllUsers = 8,
        [EnumMember] WithoutStages = 16,
        [EnumMember] CredentialsMode = 32,
        [EnumMember] OnlyActual = 64
    }
}

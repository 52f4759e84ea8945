/*
 * Bit-flag set whose members combine with bitwise OR; each single area takes one bit, and the
 * members can be serialized as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    [Flags]
    [DataContract]
    public enum AppendModeOverride
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        ParameterGroups = 1 << 0,
        [EnumMember]
        Parameters = 1 << 1,
        [EnumMember]
        Classes = 1 << 2,
        [EnumMember]
        Events = 1 << 3,
        [EnumMember]
        Stages = 1 << 4,
        [EnumMember]
        Signatures = 1 << 5,
        [EnumMember]
        Catalogs = 1 << 6,
        [EnumMember]
        Settings = 1 << 7,
        [EnumMember]
        Dialogs = 1 << 8,
        [EnumMember]
        Objects = 1 << 9,
        [EnumMember]
        DialogPageOrder = 1 << 10,
        [EnumMember]
        ClassesAttributes = 1 << 11,
        /// <summary>
        /// Structure combines the first four bits and equals 15.
        /// </summary>
        [EnumMember]
        Structure = ParameterGroups | Parameters | Classes | Events,
        /// <summary>
        /// All is 4095, which is bits 0 to 11. It covers ParameterGroups through ClassesAttributes
        /// but not ObjectFormat, whose value is 4096.
        /// </summary>
        [EnumMember]
        All = 4095,
        [EnumMember]
        ObjectFormat = 1 << 12
    }
}

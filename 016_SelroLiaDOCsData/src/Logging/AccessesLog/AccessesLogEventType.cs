/*
 * Enumerates access-denied event kinds as a data contract, so each member is exchanged by its
 * member name. The explicit numbers fix each member's integer value, so reordering members changes
 * nothing, while renaming one changes what is serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.AccessesLog
{
    [DataContract]
    public enum AccessesLogEventType
    {
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        CreateReferenceDenied = 1,
        [EnumMember]
        ChangeReferenceDenied = 2,
        [EnumMember]
        DeleteReferenceDenied = 3,
        [EnumMember]
        CreateReferenceObjectDenied = 4,
        [EnumMember]
        ReadReferenceObjectDenied = 5,
        [EnumMember]
        ChangeReferenceObjectDenied = 6,
        [EnumMember]
        DeleteReferenceObjectDenied = 7,
        [EnumMember]
        ChangeReferenceObjectBehalfOfDenied = 8,
        [EnumMember]
        ChangeReferenceObjectSignatureDenied = 9,
        [EnumMember]
        ChangeReferenceAccessDenied = 10,
        [EnumMember]
        ChangeReferenceExtendedParametersDenied = 11,
        [EnumMember]
        ExportReferenceDenied = 12,
        [EnumMember]
        ClearRecycleBinDenied = 13,
        [EnumMember]
        ChangeReferenceObjectAccessDenied = 14,
        [EnumMember]
        DeleteReferenceObjectVersionDenied = 15
    }
}

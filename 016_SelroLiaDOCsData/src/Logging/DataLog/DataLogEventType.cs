/*
 * Enumerates data-log events as a data contract, so each member is serialized by its name.
 * Explicit integers run from -1 to 28 without gaps, grouping object changes, links, the recycle
 * bin, signatures, stages, access, ownership, versions and composition.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
    [DataContract]
    public enum DataLogEventType
    {
        /// <summary>
        /// FakeType, at -1, is the only value below Undefined (0).
        /// </summary>
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Create = 1,
        [EnumMember]
        Update = 2,
        [EnumMember]
        UpdateFromImport = 3,
        [EnumMember]
        CheckinObject = 4,
        [EnumMember]
        CheckoutObject = 5,
        [EnumMember]
        CheckoutUndoObject = 6,
        [EnumMember]
        Delete = 7,
        [EnumMember]
        CreateLink = 8,
        [EnumMember]
        UpdateLink = 9,
        [EnumMember]
        DeleteLink = 10,
        [EnumMember]
        MoveToRecycleBin = 11,
        [EnumMember]
        DeleteFromRecycleBin = 12,
        [EnumMember]
        RestoreFromRecycleBin = 13,
        /// <summary>
        /// Signature events occupy 14 to 19, and AddSignature, SetSignature and UpdateSignatureDate
        /// are separate kinds.
        /// </summary>
        [EnumMember]
        AddSignature = 14,
        [EnumMember]
        UpdateSignature = 15,
        [EnumMember]
        DeleteSignature = 16,
        [EnumMember]
        SetSignature = 17,
        [EnumMember]
        UpdateSignatureDate = 18,
        [EnumMember]
        CreateNewVersionOfSignature = 19,
        [EnumMember]
        UpdateObjectStage = 20,
        [EnumMember]
        SetAccess = 21,
        [EnumMember]
        ClearAccess = 22,
        [EnumMember]
        ChangeOwner = 23,
        [EnumMember]
        DeleteVersion = 24,
        [EnumMember]
        AddToComposition = 25,
        [EnumMember]
        RemoveFromComposition = 26,
        /// <summary>
        /// Creating and deleting a link kept in a link history; logged like CreateLink and
        /// DeleteLink, with the link guid.
        /// </summary>
        [EnumMember]
        CreateHistoryLink = 27,
        /// <summary>
        /// This is the highest value, 28; a new member needs a number not yet used, such as 29, so
        /// existing values keep their meaning.
        /// </summary>
        [EnumMember]
        DeleteHistoryLink = 28
    }
}

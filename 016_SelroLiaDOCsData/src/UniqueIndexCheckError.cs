/*
 * Records one unique index conflict: which index of which group, the clashing object by id and
 * Guid, and flags for deletion and presence in the same batch. Members left at their default value
 * are omitted from data contract output.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
public class UniqueIndexCheckError
{
    public UniqueIndexCheckError()
    {
    }

    public UniqueIndexCheckError(GuidKey sourceKey, int groupId, int indexId, int objectId, Guid objectGuid, int deleted, int addedClientViewId, bool isExistingInBatch = false)
    {
        SourceKey = sourceKey;
        GroupId = groupId;
        IndexId = indexId;
        ObjectId = objectId;
        ObjectGuid = objectGuid;
        // Any nonzero value counts as deleted: 1 or -1 give true, and 0 gives false.
        Deleted = deleted != 0;
        AddedClientViewId = addedClientViewId;
        IsExistingInBatch = isExistingInBatch;
    }

    [DataMember(Order = 1, EmitDefaultValue = false)]
    public virtual GuidKey SourceKey { get; set; }

    [DataMember(Order = 2, EmitDefaultValue = false)]
    public virtual int GroupId { get; set; }

    [DataMember(Order = 3, EmitDefaultValue = false)]
    public virtual int IndexId { get; set; }

    [DataMember(Order = 4, EmitDefaultValue = false)]
    public virtual int ObjectId { get; set; }

    [DataMember(Order = 5, EmitDefaultValue = false)]
    public virtual Guid ObjectGuid { get; set; }

    [DataMember(Order = 6, EmitDefaultValue = false)]
    public virtual bool Deleted { get; set; }

    [DataMember(Order = 7, EmitDefaultValue = false)]
    public virtual int AddedClientViewId { get; set; }

    [DataMember(Order = 8, EmitDefaultValue = false)]
    public virtual bool IsExistingInBatch { get; set; }

    /// <summary>
    /// For group 3, index 7 and object 12, the text starts with the source key, then 'Group: 3
    /// Index: 7 Obj: 12 / ', the Guid, and then the three flags.
    /// </summary>
    public override string ToString() => $"{SourceKey} Group: {GroupId} Index: {IndexId} Obj: {ObjectId} / {ObjectGuid} Deleted: {Deleted} AddedCV: {AddedClientViewId} InBatch: {IsExistingInBatch}";
}

/*
 * Holds the result of a unique-index check: the index, the id of the matching object, whether that
 * object is deleted, and the client view resolved through the reference's connection when the
 * given id is positive. The object itself is looked up on first request and cached.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References;

public class UniqueIndexCheckResult
{
    private readonly Reference _reference;
    private ReferenceObject _object;

    internal UniqueIndexCheckResult(UniqueIndex index, Reference reference, Int32 objectId, Boolean deleted, Int32 clientViewId)
    {
        Index = index;
        _reference = reference;
        ObjectId = objectId;
        IsObjectDeleted = deleted;
        if (clientViewId > 0)
            AddedClientView = reference.Connection.Data.GetClientView(clientViewId);
    }

    public UniqueIndex Index { get; }
    public Int32 ObjectId { get; }
    public Boolean IsObjectDeleted { get; }
    public ClientView AddedClientView { get; }

    /// <summary>
    /// Without a positive ObjectId this returns null and does no lookup; if Find gives null, the
    /// field stays null and the next call searches again.
    /// </summary>
    public ReferenceObject GetObject()
    {
        if (_object == null && ObjectId > 0)
            _object = _reference.Find(ObjectId);

        return _object;
    }
}

/*
 * Carries unique index check failures: each error pairs a ReferenceDataObject with its
 * UniqueIndexCheckError, the collection is a data-contract list of them, and
 * ObjectNotUniqueErrorList wraps one collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
public class ObjectNotUniqueError
{
    public ObjectNotUniqueError()
    {
    }

    public ObjectNotUniqueError(ReferenceDataObject dataObject, UniqueIndexCheckError checkError)
    {
        Object = dataObject;
        CheckError = checkError;
    }

    [DataMember(Order = 1, EmitDefaultValue = false)]
    public virtual ReferenceDataObject Object { get; set; }

    [DataMember(Order = 2, EmitDefaultValue = false)]
    public virtual UniqueIndexCheckError CheckError { get; set; }

    /// <summary>
    /// Gives null when CheckError is null.
    /// </summary>
    public override string ToString() => CheckError?.ToString();
}

[CollectionDataContract]
public class ObjectNotUniqueErrorCollection : List<ObjectNotUniqueError>
{
    public ObjectNotUniqueErrorCollection()
    {
    }

    public ObjectNotUniqueErrorCollection(int capacity) : base(capacity)
    {
    }

    /// <summary>
    /// Joins each error's text with ', ', so an empty collection gives an empty string.
    /// </summary>
    public override string ToString() => string.Join(", ", this.Select(obj => obj.ToString()));
}

[DataContract]
public class ObjectNotUniqueErrorList
{
    public ObjectNotUniqueErrorList()
    {
        // The default constructor starts with an empty collection, whereas the other one stores
        // the given reference as it is, null included.
        Errors = new ObjectNotUniqueErrorCollection();
    }

    public ObjectNotUniqueErrorList(ObjectNotUniqueErrorCollection errors)
    {
        Errors = errors;
    }

    [DataMember(Order = 1, EmitDefaultValue = false)]
    public virtual ObjectNotUniqueErrorCollection Errors { get; set; }
}

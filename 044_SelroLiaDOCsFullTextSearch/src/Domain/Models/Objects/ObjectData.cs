/*
 * Immutable snapshot of an object for indexing: its id, version, the parameters to index, whether
 * it is checked out and an optional class id. The check-in and check-out handlers read
 * IsCheckedOut, ClassId and ObjectVersion from it.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ObjectData
    {
        /// <summary>
        /// Builds data with no parameters and no class id, for calls that need only the object's
        /// identity and flag.
        /// </summary>
        public static ObjectData CreateEmpty (ObjectVersion objectVersion, bool isCheckedOut = false)
        {
            return new ObjectData (objectVersion.Id, objectVersion.Version, System.Array.Empty<ObjectParameter>(), isCheckedOut);
        }

        /// <summary>
        /// The checked-out state is derived: clientViewId 5 with isActualVersion false gives true,
        /// while clientViewId 0, or isActualVersion true, gives false.
        /// </summary>
        public ObjectData(int id, int version, System.Collections.Generic.IReadOnlyCollection<ObjectParameter> indexingParameters, bool isActualVersion, int clientViewId, int? classId = null)
            : this (new ObjectId (id), version, indexingParameters, clientViewId != 0 && !isActualVersion, classId) { }

        public ObjectData(int id, int version, System.Collections.Generic.IReadOnlyCollection<ObjectParameter> indexingParameters, bool isCheckedOut = false, int? classId = null)
            : this (new ObjectId (id), version, indexingParameters, isCheckedOut, classId) { }

        public ObjectData (ObjectId id, int version, System.Collections.Generic.IReadOnlyCollection<ObjectParameter> indexingParameters, bool isCheckedOut = false, int? classId = null)
        {
            Id = id;
            Version = version;
            // An empty collection is allowed; null throws.
            IndexingParameters = indexingParameters ?? throw new System.ArgumentNullException(nameof (indexingParameters));
            IsCheckedOut = isCheckedOut;
            ClassId = classId;
        }

        public ObjectId Id { get; }

        public int Version { get; }

        public System.Collections.Generic.IReadOnlyCollection<ObjectParameter> IndexingParameters { get; }

        public bool IsCheckedOut { get; }

        public int? ClassId { get; }

        /// <summary>
        /// A new ObjectVersion is built from Id and Version on each access.
        /// </summary>
        public ObjectVersion ObjectVersion => new ObjectVersion (Id, Version);
    }
}

/*
 * Pairs an object id with a version number and compares by both. CreateLatestVersion sets version
 * 0 and CreateActualVersion sets -1; the constructors take any other number as given.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ObjectVersion : ValueObject
    {
        public static ObjectVersion CreateLatestVersion(ObjectId id)
            => new ObjectVersion (id, 0);

        public static ObjectVersion CreateActualVersion (ObjectId id)
            => new ObjectVersion (id, -1);

        public ObjectVersion(ObjectId id, int version)
        {
            Id = id;
            Version = version;
        }

        public ObjectVersion(int id, int version)
            : this (new ObjectId (id), version) { }



        public ObjectId Id { get; }

        public int Version { get; }

        /// <summary>
        /// Two versions are equal only when both the id and the number match.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<object> GetEqualityComponents()
        {
            yield return Id;
            yield return Version;
        }
    }
}

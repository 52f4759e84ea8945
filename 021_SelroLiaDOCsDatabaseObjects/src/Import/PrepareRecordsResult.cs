/*
 * Holds the outcome of preparing records: a new, empty data-object collection sized by capacity,
 * the groups passed in, and encryption and partial flags, all fixed at construction.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    internal sealed class PrepareRecordsResult
    {
        public PrepareRecordsResult(
            int capacity,
            ParameterGroupCollection groups,
            bool encrypted,
            bool isPartial )
        {
            Groups = groups;
            IsPartial = isPartial;

            DataObjects = new ReferenceDataObjectCollection(capacity);

            Encrypted = encrypted;
        }

        public ReferenceDataObjectCollection DataObjects { get; }
        public ParameterGroupCollection Groups { get; }
        public bool IsPartial { get; }
        public bool Encrypted { get; }

        /// <summary>
        /// Example: 3 objects, 2 groups and both flags set give "Objects: 3 Groups: 2 Encrypted
        /// IsPartial".
        /// </summary>
        public override string ToString()
        {
            string result = $"Objects: {DataObjects.Count} Groups: {Groups.Count}";

            if (Encrypted)
                result += " Encrypted";
            if (IsPartial)
                result += " IsPartial";

            return result;
        }
    }
}

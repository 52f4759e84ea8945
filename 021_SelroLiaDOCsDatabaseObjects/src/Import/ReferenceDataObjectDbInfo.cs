using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// What the database holds for an imported object: its id, version, lock and state. Made from
    /// the imported object and filled when the import action reads the existing objects; an
    /// object not in the database keeps DatabaseId 0.
    /// </summary>
    public sealed class ReferenceDataObjectDbInfo
    {
        public ReferenceDataObjectDbInfo(ReferenceDataObject importedObject)
        {
            if (importedObject == null)
                throw new ArgumentNullException(nameof(importedObject));

            ObjectGuid = importedObject.Key.Guid;
            SourceId = importedObject.Key.Id;
            SystemType = importedObject.SystemType;
        }

        public Guid ObjectGuid { get; set; }

        public int DatabaseId { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The client view holding the object checked out; 0 when it is not checked out.
        /// </summary>
        public int ClientViewId { get; set; }

        /// <summary>
        /// False when the import leaves the object without a checkout (same version or system
        /// object).
        /// </summary>
        public bool CanCheckOut { get; set; } = true;

        public SystemObjectType SystemType { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// The object's name as stored in the database, for failure messages.
        /// </summary>
        public string NameInDB { get; set; }

        /// <summary>
        /// The object's id in the source of the import.
        /// </summary>
        public int SourceId { get; set; }

        /// <summary>
        /// The file server of an existing file record (read when the import action has a file
        /// server parameter); 0 otherwise.
        /// </summary>
        public int FileStorage { get; set; }
    }
}

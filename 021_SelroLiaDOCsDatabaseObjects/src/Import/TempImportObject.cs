using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// An imported object on its way into the database, with the id of the object it replaces
    /// (0 for a new object) and the client view that holds that object checked out.
    /// </summary>
    internal sealed class TempImportObject
    {
        public TempImportObject(ReferenceDataObject dataObject, int existingDatabaseId, int clientViewId)
        {
            DataObject = dataObject;
            ExistingDatabaseId = existingDatabaseId;
            ClientViewId = clientViewId;
        }

        public ReferenceDataObject DataObject { get; }

        public int ExistingDatabaseId { get; }

        public int ClientViewId { get; }

        /// <summary>
        /// Set when the import action leaves the object out.
        /// </summary>
        public bool Skip { get; set; }
    }
}

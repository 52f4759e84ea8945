/*
 * Collects the objects exported under one file name, grouped by an integer group id. The name
 * falls back to a resource text when it is null or empty. Each AddObjects call stores its list as
 * a separate batch within its group.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging.ExportLog
{
    using System.Collections.Generic;
    using Data;
    using Resources;

    public class ExportLogContext
    {
        #region Constructor

        public ExportLogContext(string fileName)
        {
            FileName = string.IsNullOrEmpty(fileName) ? SelroLia.DOCs.ServerResources.Strings.Texts.ExportToStream : fileName;
            ExportedObjects = new Dictionary<int, List<List<ReferenceDataObject>>>();
        }

        #endregion

        public string FileName { get; private set; }

        public Dictionary<int, List<List<ReferenceDataObject>>> ExportedObjects { get; private set; }

        public void AddObjects(int groupId, List<ReferenceDataObject> exportedObjects)
        {
            // For an existing group the list is added as a new batch, not merged, so adding to
            // group 5 twice yields two inner lists.
            if (ExportedObjects.TryGetValue(groupId, out List<List<ReferenceDataObject>> exportedObjectsInGroup))
            {
                exportedObjectsInGroup.Add(exportedObjects);
                return;
            }
            
            ExportedObjects.Add(groupId, new List<List<ReferenceDataObject>>(1)
            {
                exportedObjects
            });
        }
    }
}

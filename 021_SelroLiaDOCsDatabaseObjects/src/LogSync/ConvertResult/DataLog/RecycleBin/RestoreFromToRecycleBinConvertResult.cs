using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.RecycleBin
{
    /// <summary>
    /// A logged restore from the recycle bin resolved to the local reference and object ids.
    /// </summary>
    internal sealed class RestoreFromToRecycleBinConvertResult
    {
        public RestoreFromToRecycleBinConvertResult(int groupId, int objectId, ObjectRestoreFromRecycleBinXMLDescription xmlDescription)
        {
            GroupId = groupId;
            ObjectId = objectId;
            XmlDescription = xmlDescription;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public ObjectRestoreFromRecycleBinXMLDescription XmlDescription { get; }
    }
}

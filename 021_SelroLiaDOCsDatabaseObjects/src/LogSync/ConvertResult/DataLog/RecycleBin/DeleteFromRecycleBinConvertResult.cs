using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.RecycleBin
{
    /// <summary>
    /// A logged deletion from the recycle bin resolved to the local reference and object ids.
    /// </summary>
    internal sealed class DeleteFromRecycleBinConvertResult
    {
        public DeleteFromRecycleBinConvertResult(int groupId, int objectId, ObjectDeleteFromRecycleBinXMLDescription xmlDescription)
        {
            GroupId = groupId;
            ObjectId = objectId;
            XmlDescription = xmlDescription;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public ObjectDeleteFromRecycleBinXMLDescription XmlDescription { get; }
    }
}

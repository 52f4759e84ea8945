using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged object deletion resolved to the local reference and object ids.
    /// </summary>
    internal sealed class DeleteObjectConvertResult
    {
        public DeleteObjectConvertResult(int groupId, int objectId, ObjectDeleteXMLDescription xmlDescription)
        {
            GroupId = groupId;
            ObjectId = objectId;
            XmlDescription = xmlDescription;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public ObjectDeleteXMLDescription XmlDescription { get; }
    }
}

using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.RecycleBin
{
    /// <summary>
    /// A logged move to the recycle bin resolved to the local reference and object ids.
    /// </summary>
    internal sealed class MoveToRecycleBinConvertResult
    {
        public MoveToRecycleBinConvertResult(int groupId, int objectId, ObjectMoveToRecycleBinXMLDescription xmlDescription)
        {
            GroupId = groupId;
            ObjectId = objectId;
            XmlDescription = xmlDescription;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public ObjectMoveToRecycleBinXMLDescription XmlDescription { get; }
    }
}

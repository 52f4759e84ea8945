using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged check-in resolved to local ids: the object and the check-in options.
    /// </summary>
    internal sealed class CheckinObjectConvertResult
    {
        public CheckinObjectConvertResult(int groupId, int objectId, CheckInParameters checkInParameters)
        {
            GroupId = groupId;
            ObjectId = objectId;
            CheckInParameters = checkInParameters;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public CheckInParameters CheckInParameters { get; }
    }
}

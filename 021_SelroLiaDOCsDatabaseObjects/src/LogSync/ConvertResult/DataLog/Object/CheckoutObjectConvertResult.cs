using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged check-out resolved to local ids: the object and the check-out options.
    /// </summary>
    internal sealed class CheckoutObjectConvertResult
    {
        public CheckoutObjectConvertResult(int groupId, int objectId, CheckOutParameters checkOutParameters)
        {
            GroupId = groupId;
            ObjectId = objectId;
            CheckOutParameters = checkOutParameters;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public CheckOutParameters CheckOutParameters { get; }
    }
}

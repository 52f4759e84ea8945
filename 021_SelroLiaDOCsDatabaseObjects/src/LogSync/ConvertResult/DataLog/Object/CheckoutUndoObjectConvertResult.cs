namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged check-out undo resolved to the local reference and object ids.
    /// </summary>
    internal sealed class CheckoutUndoObjectConvertResult
    {
        public CheckoutUndoObjectConvertResult(int groupId, int objectId)
        {
            GroupId = groupId;
            ObjectId = objectId;
        }

        public int GroupId { get; }

        public int ObjectId { get; }
    }
}

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Stage
{
    /// <summary>
    /// A logged stage change resolved to the local reference, object and stage ids.
    /// </summary>
    internal sealed class UpdateObjectStageConvertResult
    {
        public UpdateObjectStageConvertResult(int groupId, int objectId, int stageId)
        {
            GroupId = groupId;
            ObjectId = objectId;
            StageId = stageId;
        }

        public int GroupId { get; }

        public int ObjectId { get; }

        public int StageId { get; }
    }
}

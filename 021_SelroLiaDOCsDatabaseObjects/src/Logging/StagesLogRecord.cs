/*
 * Data for one stage log entry: the integer event type, user, host, and the stage and scheme ids
 * and names. Every property can be changed after construction.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class StagesLogRecord
    {
        public StagesLogRecord(int eventType, int userId, int hostId, int? stageId, int? schemeId, string stageName, string schemeName)
        {
            EventType = eventType;
            UserId = userId;
            HostId = hostId;
            StageId = stageId;
            SchemeId = schemeId;
            StageName = stageName;
            SchemeName = schemeName;
        }

        public int EventType { get; set; }
        public int HostId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// The stage and scheme ids are nullable, so a record may carry neither.
        /// </summary>
        public int? StageId { get; set; }
        public int? SchemeId { get; set; }
        public string StageName { get; set; }
        public string SchemeName { get; set; }
    }
}

/*
 * Links a stage id to an access group Guid and a user Guid. All three are set in the constructor
 * and have no setters, so an instance cannot change afterwards. ToString joins the three with
 * spaces.
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeStageAccessGroup
    {
        internal DataExchangeStageAccessGroup(int stageId, Guid accessGroupGuid, Guid userGuid)
        {
            this.StageId = stageId;
            this.AccessGroupGuid = accessGroupGuid;
            this.UserGuid = userGuid;
        }

        public int StageId { get; }

        public Guid AccessGroupGuid { get; }

        public Guid UserGuid { get; }

        public override string ToString()
        {
            return $"{StageId} {AccessGroupGuid} {UserGuid}";
        }
    }
}

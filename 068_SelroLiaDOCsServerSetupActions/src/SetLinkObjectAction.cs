/*
 * Inserts link rows into one link group for the slave record whose Guid matches the item Guid. Run
 * loads the link group, then its slave and master groups, and returns quietly if any is missing.
 * It selects distinct pairs of master Id and slave Id from the slave table left-joined to the
 * master table. It keeps pairs whose slave Guid equals the item Guid and whose master Id is not
 * yet a MasterID in the link table, then inserts them with a single insert-select.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class SetLinkObjectAction : SetupAction
    {
        private readonly Guid _linkGuid;
        private readonly Guid _itemGuid;


        public SetLinkObjectAction(Guid linkGuid, Guid itemGuid)
        {
            _linkGuid = linkGuid;
            _itemGuid = itemGuid;
            // Every instance gets the same ActionGuid, whatever link and item it was built for.
            ActionGuid = new Guid("9D4E51F5-1963-4E28-B3FD-A87F19F09A70");
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);

            var link = gateway.GetParameterGroup(_linkGuid, false, false, true, true);
            if (link == null)
            {
                return;
            }

            var slave = gateway.GetParameterGroup(link.SlaveGroupId, false, false, true);
            var master = gateway.GetParameterGroup(link.MasterGroupId, false, false, true);

            if (slave == null || master == null)
            {
                return;
            }

            var sourceMasterTableAlias = Alias(master);
            var sourceSlaveTableAlias = Alias(slave);
            var targetLinkTableAlias = Alias(link);

            var selectQuery = SelectQueryBuilder
                .Create(slave, sourceSlaveTableAlias, Database)
                .Distinct(true)
                .AddField(sourceMasterTableAlias, SystemFields.Id)
                .AddField(sourceSlaveTableAlias, SystemFields.Id);

            selectQuery.AddJoin(master, sourceMasterTableAlias, JoinType.LeftOuter);

            // This subquery has no filter, so a master already linked to any slave, not only to
            // this item, is left out of the insert.
            var linkSelectQuery = SelectQueryBuilder
                .Create(link, targetLinkTableAlias, Database)
                .AddField(link, LinkSystemFields.MasterID);

            var insertQuery = InsertSelectQueryBuilder.Create(link, selectQuery, Database);

            // The insert columns MasterID then SlaveID line up with the select's field order of
            // master Id then slave Id.
            insertQuery
                .AddInsertFields(new[] { LinkSystemFields.MasterID, LinkSystemFields.SlaveID })
                .WithTerm(sourceSlaveTableAlias, SystemFields.Guid, OperationType.Equal, insertQuery.Escape(_itemGuid))
                .WithNotOneOfTerm(master, SystemFields.Id, linkSelectQuery);

            insertQuery.ExecuteNonQuery();
        }

        public override bool Visible
        {
            get { return false; }
        }


        public override string ActionComment
        {
            // The description takes the item Guid first and the link Guid second, in that order of
            // format arguments.
            get { return String.Format( Strings.Texts.SetLinkObjectActionDescription, _itemGuid.ToString(), _linkGuid.ToString() ); }
        }


        public override string Name
        {
            get { return Strings.Texts.SetLinkObjectAction; }
        }
    }
}

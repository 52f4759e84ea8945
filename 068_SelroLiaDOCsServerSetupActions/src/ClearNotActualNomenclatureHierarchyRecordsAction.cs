/*
 * Removes stale records from the hierarchy link group of the Nomenclature reference. It reads
 * every status 0 record and queues a delete of those records by attachment id. It then queues
 * removal of their link ids, leaving out any link id still used by a status 1 record. All deletes
 * are collected in one batch and run together at the end, while the reads of status 0 and status 1
 * records run immediately, before anything is deleted. The action returns early without changes if
 * the Nomenclature group or its hierarchy group is missing.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Очищает записи в связях справочника Иерархии, которые больше не актуальны
    /// </summary>
    public sealed class ClearNotActualNomenclatureHierarchyRecordsAction : SetupAction
    {
        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);

            var nomenclatureGroup = gateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
            if (nomenclatureGroup == null)
            {
                return;
            }

            var nomenclatureHierarchyGroup = gateway.GetHierarchyGroup(nomenclatureGroup.Key.Id, false);
            if (nomenclatureHierarchyGroup == null)
            {
                return;
            }

            Batch batch = new Batch(Database);

            // Maps attachment id to link id for status 0 rows. Dictionary.Add throws if one
            // attachment id appears twice among them.
            var dictionaryAttachmentIdDictionaryLinkId = new Dictionary<int, int>();
            using (var reader = SelectQueryBuilder
                .Create(nomenclatureHierarchyGroup, Database)
                .AddFields(SystemFields.AttachmentId, SystemFields.LinkId)
                .WithTerm(SystemFields.Status, "=", 0)
                .ExecuteReader())
            {
                while (reader.Read())
                    dictionaryAttachmentIdDictionaryLinkId.Add(reader.GetInt32(0), reader.GetInt32(1));
            }

            // Queues, without running yet, a delete of every status 0 row found above, matched by
            // attachment id.
            var query = DeleteQueryBuilder.Create(nomenclatureHierarchyGroup, Database);
            query.Where.AddOneOfTerm(SystemFields.AttachmentId, dictionaryAttachmentIdDictionaryLinkId.Keys);
            batch.AddQuery(query);

            // Runs at once and lists the link ids of status 1 rows; these links are kept.
            var actualLinks = SelectQueryBuilder
                .Create(nomenclatureHierarchyGroup, Database)
                .AddField(SystemFields.LinkId)
                .WithTerm(SystemFields.Status, "=", 1)
                .ExecuteList<int>();

            // Picks link ids that appear only on status 0 rows. For example, if status 0 rows
            // carry links 10 and 11 and a status 1 row carries 11, only 10 is deleted.
            var linkIdsToDelete = dictionaryAttachmentIdDictionaryLinkId.Values.Distinct().Where(id => !actualLinks.Contains(id)).ToArray();

            var groupTree = gateway.GetParameterGroupTree(nomenclatureHierarchyGroup.Key, LoadChildParameterGroupsMode.None, false, true);
            // Adds the link-deletion queries for the chosen ids to the same batch, using the
            // hierarchy group's tree.
            new LinkQueriesBuilder(Database, DefaultSession, nomenclatureHierarchyGroup, 0, false).BuildDeleteLinksQueries(batch, nomenclatureHierarchyGroup.Key.Id, linkIdsToDelete, groupTree, false, true);
            // Runs the queued deletes together, after both reads are done.
            batch.Execute();
        }

        /// <summary>
        /// Следует ли отображать действие
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.ClearNotActualNomenclatureHierarchyRecordsAction;
    }
}

/*
 * Restores remark data from the recycle bin together with objects restored from a given reference.
 * Restore validates its arguments, loads the remark, dependency and link parameter groups, and
 * picks a path by the guid of the reference being restored. Restored remarks bring back their
 * deleted dependency rows, and restored dependency rows bring back their deleted remarks. Objects
 * of any other reference bring back both the deleted dependency rows that point at them and the
 * remarks those rows link to. Each path ends in RestoreRecycleBin, which hands one reference's set
 * of ids to the desktop gateway within the caller's batch.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Restore
{
    /// <summary>
    /// Класс содержит методы для восстановления примечаний из корзины.
    /// </summary>
    internal static class RestoreRemarksFromRecycleBin
    {
        /// <summary>
        /// Алиас для таблицы "Связи для примечаний".
        /// </summary>
        private static readonly string _dependencyRemarkAlias = "dr";

        /// <summary>
        /// Алиас для таблицы связи с примечанием.
        /// </summary>
        private static readonly string _linkToRemarkAlias = "lr";

        /// <summary>
        /// Алиас для таблицы "Примечания".
        /// </summary>
        private static readonly string _remarkAlias = "r";

        /// <summary>
        /// Restores the remark data tied to referenceObjects, the ids of objects from
        /// parameterGroup being restored in restoreBatch. Null arguments and a non-table group
        /// throw, while a missing remark group ends the call without restoring anything.
        /// </summary>
        public static void Restore(
            DesktopGateway desktopGateway,
            ParameterGroupsGateway parameterGroupsGateway,
            ParameterGroup parameterGroup,
            IReadOnlyCollection<int> referenceObjects,
            string comment,
            Batch restoreBatch)
        {
            // The gateway is checked before its Database property is read, so a null gateway fails
            // with the check's own error instead of a null reference.
            desktopGateway.ThrowIfGatewayIsNull();

            var database = desktopGateway.Database;
            database.ThrowIfDatabaseIsNull();

            parameterGroupsGateway.ThrowIfParameterGroupsGatewayIsNull();
            parameterGroup.ThrowIfParameterGroupIsNull();
            referenceObjects.ThrowIfCollectionIsNull(nameof(referenceObjects));

            if (restoreBatch == null)
            {
                throw new System.InvalidOperationException(
                    $"{nameof(restoreBatch)} is null");
            }

            // Only table references are handled; any other group throws InvalidOperationException.
            if (!parameterGroup.IsTable)
            {
                throw new System.InvalidOperationException(
                    $"{nameof(parameterGroup)} is not table");
            }

            var dependencyParameterGroup = parameterGroupsGateway.GetParameterGroup(
                RemarkReferenceGuids.DependencyReference,
                true,
                true,
                true,
                true);
            // If any of the three remark groups is absent, there is no remark structure to
            // restore, so the method returns quietly.
            if (dependencyParameterGroup == null)
            {
                return;
            }

            var linkToRemarkParameterGroup = parameterGroupsGateway.GetParameterGroup(
                RemarkReferenceGuids.LinkToRemark,
                true,
                true,
                true,
                true);
            if (linkToRemarkParameterGroup == null)
            {
                return;
            }

            var remarkParameterGroup = parameterGroupsGateway.GetParameterGroup(
                RemarkReferenceGuids.RemarkReference,
                true,
                true,
                true,
                true);
            if (remarkParameterGroup == null)
            {
                return;
            }

            // Restoring remarks restores the deleted dependency rows linked to them, and then the
            // method stops.
            if (parameterGroup.Key.Guid == RemarkReferenceGuids.RemarkReference)
            {
                RestoreDependencyObjects(
                    desktopGateway,
                    dependencyParameterGroup,
                    linkToRemarkParameterGroup,
                    database,
                    referenceObjects,
                    comment,
                    restoreBatch);
                return;
            }

            // Restoring dependency rows restores the deleted remarks they link to.
            if (parameterGroup.Key.Guid == RemarkReferenceGuids.DependencyReference)
            {
                RestoreRemarkObjects(
                    desktopGateway,
                    remarkParameterGroup,
                    linkToRemarkParameterGroup,
                    database,
                    referenceObjects,
                    comment,
                    restoreBatch);
                return;
            }

            // For any other reference, restores the deleted dependency rows that name the restored
            // objects, together with their remarks.
            RestoreRemarksOfObjects(
              desktopGateway,
              parameterGroup,
              database,
              remarkParameterGroup,
              dependencyParameterGroup,
              linkToRemarkParameterGroup,
              referenceObjects,
              comment,
              restoreBatch);
        }

        /// <summary>
        /// Восстановление примечаний для удаленных объектов справочника.
        /// </summary>
        private static void RestoreRemarksOfObjects(
            DesktopGateway desktopGateway,
            ParameterGroup parameterGroup,
            DatabaseGateway database,
            ParameterGroup remarkParameterGroup,
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            IReadOnlyCollection<int> referenceObjects,
            string comment,
            Batch restoreBatch)
        {
            // Uses the deleted-row search, which skips the single-use filter, so a remark shared
            // with other objects is restored as well.
            List<LinkToRemark> linkToRemarks = RemarksOfObjectReader.GetDeletedObjectLinksToRemarks(
                parameterGroup,
                database,
                dependencyParameterGroup,
                linkToRemarkParameterGroup,
                referenceObjects);
            if (linkToRemarks.Count == 0)
            {
                return;
            }

            // Dependency rows are restored before remarks, and the HashSets drop duplicates; for
            // example, links (3, 7) and (4, 7) give dependency ids {3, 4} and remark ids {7}.
            RestoreRecycleBin(
                desktopGateway,
                dependencyParameterGroup.Key.Id,
                new HashSet<int>(linkToRemarks.Select(l => l.DependencyObjectId)),
                comment,
                restoreBatch);
            RestoreRecycleBin(
                desktopGateway,
                remarkParameterGroup.Key.Id,
                new HashSet<int>(linkToRemarks.Select(l => l.RemarkObjectId)),
                comment,
                restoreBatch);
        }

        /// <summary>
        /// Восстановление связей удаленных примечаний.
        /// </summary>
        private static void RestoreDependencyObjects(
            DesktopGateway desktopGateway,
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            DatabaseGateway database,
            IReadOnlyCollection<int> remarkObjects,
            string comment,
            Batch restoreBatch)
        {
            // Reads the parent object ids of links whose slave id is one of the restored remarks,
            // keeping only those whose dependency row is flagged deleted, so live rows are not
            // passed to the recycle bin restore.
            var selectDependencyObjectsQuery = SelectQueryBuilder
                .Create(linkToRemarkParameterGroup, _linkToRemarkAlias, database)
                .AddField(_linkToRemarkAlias, LinkSystemFields.ParentObjectId)
                .WithOneOfTerm(
                    _linkToRemarkAlias,
                    LinkSystemFields.SlaveID.EnumToString(),
                    remarkObjects,
                    ParameterTypeId.Int)
                .WithTerm(_dependencyRemarkAlias, SystemFields.IsDeleted, OperationType.Equal, 1);

            // The join to the dependency group on the parent object id is what makes the
            // dependency row's deletion flag available to the query.
            selectDependencyObjectsQuery
                .AddJoin(dependencyParameterGroup, _dependencyRemarkAlias)
                .On
                .AddTerm(_linkToRemarkAlias, LinkSystemFields.ParentObjectId, OperationType.Equal, _dependencyRemarkAlias, SystemFields.Id);

            // The result is a set, so a dependency row linked to several restored remarks is
            // restored once; an empty set skips the call.
            var canBeRestored = selectDependencyObjectsQuery.Get<HashSet<int>>();
            if (canBeRestored.Count > 0)
            {
                RestoreRecycleBin(
                    desktopGateway,
                    dependencyParameterGroup.Key.Id,
                    canBeRestored,
                    comment,
                    restoreBatch);
            }
        }

        /// <summary>
        /// Восстановление примечаний у удаленных примечаний.
        /// </summary>
        private static void RestoreRemarkObjects(
            DesktopGateway desktopGateway,
            ParameterGroup remarkParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            DatabaseGateway database,
            IReadOnlyCollection<int> dependencyObjects,
            string comment,
            Batch restoreBatch)
        {
            // Mirrors RestoreDependencyObjects: selects the slave ids of links from the restored
            // dependency rows whose remark row is flagged deleted.
            var selectRemarkObjectsQuery = SelectQueryBuilder
                .Create(linkToRemarkParameterGroup, _linkToRemarkAlias, database)
                .AddField(_linkToRemarkAlias, LinkSystemFields.SlaveID)
                .WithOneOfTerm(
                    _linkToRemarkAlias,
                    LinkSystemFields.ParentObjectId.EnumToString(),
                    dependencyObjects,
                    ParameterTypeId.Int)
                .WithTerm(_remarkAlias, SystemFields.IsDeleted, OperationType.Equal, 1);

            // Joins each link to its remark row so that the remark's deletion flag can be tested.
            selectRemarkObjectsQuery
                .AddJoin(remarkParameterGroup, _remarkAlias)
                .On
                .AddTerm(_linkToRemarkAlias, LinkSystemFields.SlaveID, OperationType.Equal, _remarkAlias, SystemFields.Id);

            // An empty set means there are no links or none of the linked remarks is deleted, so
            // no restore is issued.
            var canBeRestored = selectRemarkObjectsQuery.Get<HashSet<int>>();
            if (canBeRestored.Count > 0)
            {
                RestoreRecycleBin(
                    desktopGateway,
                    remarkParameterGroup.Key.Id,
                    canBeRestored,
                    comment,
                    restoreBatch);
            }
        }

        /// <summary>
        /// Wraps one reference's object ids into a packet and restores them through the desktop
        /// gateway.
        /// </summary>
        private static void RestoreRecycleBin(
            DesktopGateway desktopGateway,
            int groupId,
            HashSet<int> objectIds,
            string comment,
            Batch restoreBatch)
        {
            var packetOperationInfo = new PacketOperationInfo();
            // The packet maps a group id to its object ids, and each call builds a packet for a
            // single reference.
            packetOperationInfo.Objects.Add(groupId, objectIds);
            // Every call passes the caller's comment and batch, so remark restores join the same
            // batch as the objects that triggered them.
            desktopGateway.RestoreRecycleBin(packetOperationInfo, false, comment, RestoreDuplicatesMode.AlwaysCreateNewCopy, restoreBatch);
        }
    }
}

/*
 * Finds the remark links of a set of reference objects, returned as pairs of dependency row id and
 * remark id. The object ids are first turned into guids, which are matched against the object
 * field of the remark dependency rows. The join to the link table then supplies the remark ids.
 * The live-object variant keeps only remarks that have exactly one link in total, while the
 * deleted variant searches rows flagged as deleted and returns every match without that filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks
{
    /// <summary>
    /// Реализует метод для выгрузки примечаний для объектов.
    /// </summary>
    internal static class RemarksOfObjectReader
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
        /// Returns links from dependency rows that are not deleted, reduced to remarks used by
        /// exactly one link.
        /// </summary>
        public static List<LinkToRemark> GetObjectLinksToRemarks(
            ParameterGroup parameterGroup,
            DatabaseGateway database,
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            IReadOnlyCollection<int> referenceObjects)
        {
            return GetObjectLinksToRemarks(
                parameterGroup,
                database,
                dependencyParameterGroup,
                linkToRemarkParameterGroup,
                referenceObjects,
                false);
        }

        /// <summary>
        /// Returns links from dependency rows flagged as deleted, without the single-use filter;
        /// the recycle bin restore of remarks calls it to find what to bring back.
        /// </summary>
        public static List<LinkToRemark> GetDeletedObjectLinksToRemarks(
            ParameterGroup parameterGroup,
            DatabaseGateway database,
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            IReadOnlyCollection<int> referenceObjects)
        {
            return GetObjectLinksToRemarks(
                parameterGroup,
                database,
                dependencyParameterGroup,
                linkToRemarkParameterGroup,
                referenceObjects,
                true);
        }

        /// <summary>
        /// Shared body of both public methods; deleted selects the value that the deletion flag of
        /// the dependency rows must have.
        /// </summary>
        private static List<LinkToRemark> GetObjectLinksToRemarks(
            ParameterGroup parameterGroup,
            DatabaseGateway database,
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            IReadOnlyCollection<int> referenceObjects,
            bool deleted)
        {
            var result = new List<LinkToRemark>();

            // Dependency rows store the target object by guid, so the numeric ids must be
            // converted before they can be matched.
            List<Guid> objectGuids = GetObjectGuids(parameterGroup, database, referenceObjects);
            // The object field is found by its fixed guid; if the dependency group lacks that
            // field, the empty list is kept and returned.
            ParameterInfo referenceObjectParameter =
                dependencyParameterGroup.Parameters.Find(RemarkReferenceGuids.ReferenceObjectField);

            result = referenceObjectParameter != null
                ? FindObjectLinksToRemarks(
                    dependencyParameterGroup,
                    linkToRemarkParameterGroup,
                    referenceObjectParameter,
                    database,
                    objectGuids,
                    deleted)
                : result;

            // Skips the grouping query when no links were found.
            if (result.Count == 0)
            {
                return result;
            }

            // Only live links are narrowed to single-use remarks, so a remark shared with other
            // objects is left out of the result.
            if (!deleted)
            {
                result = FilterUsedRemarks(linkToRemarkParameterGroup, database, result);
            }

            return result;
        }

        /// <summary>
        /// Получает список глобальных уникальных идентификаторов для объектов справочника.
        /// </summary>
        /// <param name="parameterGroup">Справочник.</param>
        /// <param name="database">Шлюз базы.</param>
        /// <param name="referenceObjects">Коллекция идентификаторов объектов.</param>
        private static List<Guid> GetObjectGuids(
            ParameterGroup parameterGroup,
            DatabaseGateway database,
            IReadOnlyCollection<int> referenceObjects)
        {
            // Selects the Guid column of the rows whose Id is in the given collection; ids that
            // match no row add no guid.
            return SelectQueryBuilder
               .Create(parameterGroup, database)
               .AddField(SystemFields.Guid)
               .WithOneOfTerm(
                   SystemFields.Id,
                   referenceObjects)
               .Get<List<Guid>>(false);
        }

        /// <summary>
        /// Queries dependency rows whose object field holds one of the given guids and whose
        /// deletion flag equals deletedRemarks, joined to their link rows.
        /// </summary>
        private static List<LinkToRemark> FindObjectLinksToRemarks(
            ParameterGroup dependencyParameterGroup,
            ParameterGroup linkToRemarkParameterGroup,
            ParameterInfo referenceObjectParameter,
            DatabaseGateway database,
            ICollection<Guid> referenceObjects,
            bool deletedRemarks)
        {
            // Convert.ToInt32 turns the flag into 1 for deleted rows and 0 for live ones; the
            // guids are passed as NVarChar values for comparison with the object field.
            var query = SelectQueryBuilder
                .Create(dependencyParameterGroup, _dependencyRemarkAlias, database)
                .AddField(_linkToRemarkAlias, LinkSystemFields.ParentObjectId)
                .AddField(_linkToRemarkAlias, LinkSystemFields.SlaveID)
                .WithTerm(
                    SystemFields.IsDeleted,
                    OperationType.Equal,
                    Convert.ToInt32(deletedRemarks))
                .WithOneOfTerm(
                    referenceObjectParameter.FieldName,
                    referenceObjects,
                    ParameterTypeId.NVarChar);

            // Each dependency row joins to the link rows whose parent object id is its id, so a
            // dependency row with several links yields several results.
            query.AddJoin(linkToRemarkParameterGroup, _linkToRemarkAlias).On
                .AddTermEquals(
                    _linkToRemarkAlias,
                    LinkSystemFields.ParentObjectId,
                    _dependencyRemarkAlias,
                    SystemFields.Id);

            var result = new List<LinkToRemark>();

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column 0 is the link's parent object id (the dependency row) and column 1 is
                    // its slave id (the remark).
                    var linkToRemark = new LinkToRemark
                    {
                        DependencyObjectId = reader.GetInt32(0),
                        RemarkObjectId = reader.GetInt32(1),
                    };
                    result.Add(linkToRemark);
                }

                return result;
            }
        }

        /// <summary>
        /// Фильтрует примечания, оставляя в коллекции только те, что не ссылаются ни из каких объектов.
        /// </summary>
        /// <param name="linkToRemarkParameterGroup">Справочник "Связь с примечанием".</param>
        /// <param name="database">База данных.</param>
        /// <param name="linkToRemarks">Связи для примечаний.</param>
        /// <returns>Примечания, которые нигде не используются.</returns>
        private static List<LinkToRemark> FilterUsedRemarks(
            ParameterGroup linkToRemarkParameterGroup,
            DatabaseGateway database,
            List<LinkToRemark> linkToRemarks)
        {
            // The slave id field, qualified with the link alias, is used for selection, filtering,
            // grouping and counting alike.
            var remarkIdsFieldName =
                database.Naming.GetFieldName(_linkToRemarkAlias, LinkSystemFields.SlaveID);

            // Groups link rows by remark id over the whole link table, limited to the remarks in
            // the input, so links from other dependency rows count too.
            var query = SelectQueryBuilder
                .Create(linkToRemarkParameterGroup, _linkToRemarkAlias, database)
                .AddField(remarkIdsFieldName)
                .WithOneOfTerm(
                    remarkIdsFieldName,
                    linkToRemarks.Select(x => x.RemarkObjectId))
                .AddGroup(remarkIdsFieldName);

            // HAVING COUNT = 1 keeps remarks with exactly one link. For example, remark 7 linked
            // from dependency rows 3 and 9 counts 2 and is dropped, while remark 8 linked only
            // from row 3 counts 1 and is kept.
            query.Having.AddTerm(database.SystemFunctions.Count(remarkIdsFieldName), OperationType.Equal, 1);

            HashSet<int> canBeDeleted = query.ExecuteHashSet<int>();

            // Input order is preserved; links whose remark is not in the set are removed.
            return linkToRemarks.Where(l => canBeDeleted.Contains(l.RemarkObjectId)).ToList();
        }
    }
}

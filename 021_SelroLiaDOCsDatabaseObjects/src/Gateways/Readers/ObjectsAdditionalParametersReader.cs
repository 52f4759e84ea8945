/*
 * Reads additional parameters for a known set of object versions. It left-joins the main query to
 * an in-memory object table, rendered as a constant select under the alias ObjectVersions and
 * matched on source object id and version number. BuildSegmentedReaders cuts that table into
 * windows no larger than the database's maximum IN-list item count, one reader per window, each
 * with its own skip and take. A non-search query that already has filter terms gets no join at
 * all.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public class ObjectsAdditionalParametersReader : ListReader
    {
        private const string _valuesTableAlias = "ObjectVersions";
        private readonly int _skipPartSize;
        private readonly int _takePartSize;
        private readonly DynamicDataTable _objectTable;

        public ObjectsAdditionalParametersReader(int groupId, DynamicDataTable objectTable, ObjectLoadSettings settings, SessionContext sessionContext, int skipPartSize, int takePartSize) :
            base(groupId, settings, sessionContext)
        {
            _objectTable = objectTable;
            // Renames the table the caller passed in. Every segment reader built from the same
            // table sets it to the same name.
            _objectTable.Name = _valuesTableAlias;
            _skipPartSize = skipPartSize;
            _takePartSize = takePartSize;
        }

        internal override bool IgnoreDesktopTerms => true;

        protected override void OnAddingQueryTerms(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool isSearchQuery = false)
        {
            var notSearchQuery = !isSearchQuery;
            if (HasFilterTerms(mainGroup) && notSearchQuery)
                return;
            // The CTE form is used for every non-search query. Search queries use it only on
            // servers other than SQL Server.
            AddObjectsTerms(query, mainGroup, notSearchQuery || Database.DatabaseServer != Common.DatabaseServerType.SqlServer);
        }

        protected internal override void OnBuildDigitalStructureCteFilterQuery(SelectQueryBuilder filterQuery, ParameterGroup mainGroup)
        {
            // Digital structure CTE filter queries always get the join, and they use the CTE form
            // only on servers other than SQL Server.
            AddObjectsTerms(filterQuery, mainGroup, Database.DatabaseServer != Common.DatabaseServerType.SqlServer);
        }

        private void AddObjectsTerms(SelectQueryBuilder query, ParameterGroup mainGroup, bool useCte = true)
        {
            var objectsQuery = ConstantSelectQueryBuilder.Create(Database, _objectTable, useCte, _skipPartSize, _takePartSize);
            query.AddJoinQuery(objectsQuery, _valuesTableAlias, JoinType.LeftOuter)
                .On
                .AddTerm(mainGroup, SystemFields.VersionSourceObjectId, Data.Search.OperationType.Equal, _valuesTableAlias, SystemFields.VersionSourceObjectId)
                .AddTerm(mainGroup, SystemFields.VersionNumber, Data.Search.OperationType.Equal, _valuesTableAlias, SystemFields.VersionNumber);
        }

        public static List<ObjectsAdditionalParametersReader> BuildSegmentedReaders(int groupId, DynamicDataTable objectTable, ObjectLoadSettings settings, SessionContext sessionContext)
        {
            var partSize = sessionContext.Database.Features.MaxInListItemsCount;
            var r = new List<ObjectsAdditionalParametersReader>();

            // For example, 2500 rows with a limit of 1000 give three readers, at skip 0, 1000 and
            // 2000, each taking 1000. An empty table gives an empty list.
            for (var skip = 0; skip < objectTable.RowCount; skip += partSize)
            {
                r.Add(new ObjectsAdditionalParametersReader(groupId, objectTable, settings, sessionContext, skip, partSize));
            }

            return r;
        }
    }
}

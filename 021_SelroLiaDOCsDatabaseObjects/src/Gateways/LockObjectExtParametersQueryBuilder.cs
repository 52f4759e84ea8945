/*
 * Builds a batch of UPDATE queries that set ClientViewID on a parameter group's extended parameter
 * values. It issues one query per value table that the group's extended parameters use. Optional
 * object ids narrow each update, and an optional callback may adjust every query before it is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class LockObjectExtParametersQueryBuilder
    {
        public static Batch Build(DatabaseGateway database, ParameterGroup parameterGroup, int clientViewId = 0, IEnumerable<int> objectIds = null, Action<UpdateQueryBuilder> modifyUpdateQueryAction = null)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (parameterGroup == null)
            {
                throw new ArgumentNullException(nameof(parameterGroup));
            }

            // Groups without extended-parameter support are rejected outright, not skipped.
            if (!parameterGroup.SupportsExtendedParameters)
            {
                throw new NotSupportedException("Parameter group is not supports extended parameters");
            }

            var extParameters = parameterGroup.Parameters.OfType<ExtendedParameterInfo>();
            // Returns null, not an empty batch, when the group has no extended parameters, so
            // callers must check for null.
            if (!extParameters.Any())
            {
                return null;
            }

            // Grouping by table gives one update per table, however many parameters share it.
            var parametersByTables = extParameters.GroupBy(parameter => parameter.Table);
            // Falls back to the default storage's id when the group has no storage or storage key.
            int valuesStorageId = parameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id;

            var batch = new Batch(database);
            foreach (var parametersBundle in parametersByTables)
            {
                var query = BuildValuesTableUnlockObjectQuery(database, parametersBundle.Key, valuesStorageId, parameterGroup.Key.Id, clientViewId, objectIds, modifyUpdateQueryAction);
                batch.AddQuery(query);
            }

            return batch;
        }

        /// <summary>
        /// Updates every row of the group in one values table. The client view defaults to 0 when
        /// the caller gives none.
        /// </summary>
        private static UpdateQueryBuilder BuildValuesTableUnlockObjectQuery(DatabaseGateway database, ValueTables table, int valuesStorageId, int groupId, int clientViewId = 0, IEnumerable<int> objectIds = null, Action<UpdateQueryBuilder> modifyUpdateQueryAction = null)
        {
            string valuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), valuesStorageId);

            var query = ((UpdateQueryBuilder)UpdateQueryBuilder.Create(database.Naming.GetTableName(valuesTableName), database)
                    .SetQueryName(nameof(LockObjectExtParametersQueryBuilder))
                    .SetFieldValue(Values.ClientViewID, clientViewId))
                .WithTerm(Values.GroupID, "=", groupId)
                .WithOneOfTerm(Values.ObjectID, objectIds);

            // Runs after the standard field and terms have been set, so it can add conditions or
            // extra field values.
            modifyUpdateQueryAction?.Invoke(query);

            return query;
        }
    }
}

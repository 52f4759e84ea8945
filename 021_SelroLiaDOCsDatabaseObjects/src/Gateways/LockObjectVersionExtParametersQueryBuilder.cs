/*
 * Builds UPDATE queries that move the extended parameter values of specific object versions from
 * their current client view id to a new one. LockObjectVersions goes through the collection's
 * keys. In legacy mode it adds a separate WHERE-filtered update per key and value table. Otherwise
 * it feeds each key into one shared per-table template that matches rows on object id, version and
 * current client view. BuildQueryTemplate configures that multi-row matching, and ReferenceId
 * restricts both forms to one group.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class LockObjectVersionExtParametersQueryBuilder : ExtParamValuesModifyQueriesBuilder<UpdateQueryBuilder>
    {
        /// <summary>
        /// Name of the data column that carries the target client view in multi-row mode.
        /// </summary>
        private const string NewClientViewID = "NewClientViewID";
        public LockObjectVersionExtParametersQueryBuilder(DatabaseGateway database, int referenceId, int valuesStorageId = 0)
            : base(database, referenceId, valuesStorageId, false)
        {
        }

        internal void LockObjectVersions(ObjectValuedExtendedParametersCollection lockObjectVersions, int newClientViewId)
        {
            if (lockObjectVersions == null)
            {
                throw new ArgumentNullException(nameof(lockObjectVersions));
            }

            if (lockObjectVersions.Count == 0)
            {
                // An empty collection adds no queries.
                return;
            }

            // Only the keys are used; the parameter id sets stored as values are ignored.
            foreach (var keys in lockObjectVersions.Keys)
            {
                if (LegacyMode)
                {
                    InternalLegacyLockObjectVersion(keys.ObjectId, keys.ObjectVersion, keys.ClientViewId, newClientViewId);
                }
                else
                {
                    InternalLockObjectVersion(keys.ObjectId, keys.ObjectVersion, keys.ClientViewId, newClientViewId);
                }
            }
        }

        internal void InternalLegacyLockObjectVersion(int objectId, int objectVersion, int clientViewID, int newClientViewId)
        {
            foreach (var table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                // A fresh query per key and table, so 3 keys give 3 queries for every value table.
                var query = BuildQueryTemplate(table);
                query.Where.AddTerm(Values.ObjectID, "=", objectId);
                query.Where.AddTerm(Values.ObjectVersion, "=", objectVersion);
                query.Where.AddTerm(Values.ClientViewID, "=", clientViewID);
                // Rows matching the old client view are set to the new one.
                query.SetFieldValue(Values.ClientViewID, newClientViewId);

                GetOrAddQueriesList(table).Add(query);
            }
        }

        internal void InternalLockObjectVersion(int objectId, int objectVersion, int clientViewID, int newClientViewId)
        {
            foreach (var table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                // The same template is reused for every key of a table. The values set below feed
                // the match fields and data field declared in BuildQueryTemplate.
                var query = GetOrAddQueryTemplate(table);
                query.SetFieldValue(Values.ObjectID, objectId);
                query.SetFieldValue(Values.ObjectVersion, objectVersion);
                query.SetFieldValue(Values.ClientViewID, clientViewID);

                // Goes into the NewClientViewID data column, which BuildQueryTemplate maps onto
                // ClientViewID.
                query.SetFieldValue(query.Field(NewClientViewID), newClientViewId);
            }
        }

        protected override UpdateQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            string valuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);

            var updateQueryBuilder = UpdateQueryBuilder.Create(Database.Naming.GetTableName(valuesTableName), Database)
                .SetQueryName(nameof(LockObjectVersionExtParametersQueryBuilder)).GenerateUniqueTableAlias();
            // The group restriction is added only when a reference id was given.
            if (ReferenceId != 0)
            {
                updateQueryBuilder.Where.AddTerm(Values.GroupID, "=", ReferenceId);
            }

            if (LegacyMode)
            {
                // Legacy queries stay plain updates; the caller adds the per-key WHERE terms.
                return updateQueryBuilder;
            }

            // Switches to multi-row mode, sized by the base class's ValuesCapacity.
            updateQueryBuilder.UseMultipleOptions(ValuesCapacity);
            // Separate generated aliases for the updated table and the supplied data set.
            updateQueryBuilder.FromTableAlias = updateQueryBuilder.Field(UniqueNaming.GenerateGlobalUniqueAlias());
            updateQueryBuilder.MultipleOptions.DataTableAlias = updateQueryBuilder.Field(UniqueNaming.GenerateGlobalUniqueAlias());

            // Target rows are matched on object id, version and current client view together.
            updateQueryBuilder.MultipleOptions.AddUpdateOnField(Values.ObjectID);
            updateQueryBuilder.MultipleOptions.AddUpdateOnField(Values.ObjectVersion);
            updateQueryBuilder.MultipleOptions.AddUpdateOnField(Values.ClientViewID);
            // ClientViewID is overwritten from the data row's NewClientViewID column.
            updateQueryBuilder.MultipleOptions.UpdateDataField(Values.ClientViewID, NewClientViewID);

            return updateQueryBuilder;
        }
    }
}

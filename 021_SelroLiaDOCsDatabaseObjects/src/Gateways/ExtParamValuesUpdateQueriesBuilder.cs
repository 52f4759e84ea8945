/*
 * Queues updates that move one extended-parameter value row to a new object version and client
 * view and replace its value. UpdateParameterValue takes a parameter id resolved through the
 * parameter cache, or an ExtendedParameterInfo, and picks a path by LegacyMode. The legacy path
 * builds one WHERE-filtered update for the parameter's table and appends it to that table's list.
 * The other path sets match and new values on the table's template from GetOrAddQueryTemplate.
 * BuildQueryTemplate shapes both and adds, outside legacy mode, the mapping from data fields to
 * matched and changed columns.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class ExtParamValuesUpdateQueriesBuilder : ExtParamValuesModifyQueriesBuilder<SelroLia.DOCs.Database.ChangingData.UpdateQueryBuilder>
    {
        const string prefix = "New";
        /// <summary>
        /// These names must equal both the query.Field names set in InernalUpdateParameterValue and
        /// the UpdateDataField names in BuildQueryTemplate. They carry new values apart from the
        /// match fields of the same columns.
        /// </summary>
        const string _newObjectVersion = "NewObjectVersion";
        const string _newClientViewID = "NewClientViewID";
        const string _newValue = "NewValue";

        /// <summary>
        /// Passes false as the base's legacy-mode argument.
        /// </summary>
        public ExtParamValuesUpdateQueriesBuilder(
            DatabaseGateway database, int referenceId, int valuesStorageId = 0)
            : base(database, referenceId, valuesStorageId, false)
        {
            // nothing to do
        }

        public void UpdateParameterValue(int objectId, int objectVersion, int clientViewId, int parameterId, int newObjectVersion, int newClientViewId, object newValue)
        {
            // A missing cache entry, or one that is not an ExtendedParameterInfo, makes the
            // as-cast yield null. That null is passed on to the validator in the chosen path.
            ParameterInfo parameterInfo = Cache.ParameterInfoCache.Find(parameterId);
            UpdateParameterValue(objectId, objectVersion, clientViewId, parameterInfo as ExtendedParameterInfo, newObjectVersion, newClientViewId, newValue);
        }

        public void UpdateParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo, int newObjectVersion, int newClientViewId, object newValue)
        {
            if (LegacyMode)
            {
                InternalLegacyUpdateParameterValue(objectId, objectVersion, clientViewId, parameterInfo, newObjectVersion, newClientViewId, newValue);
            }
            else
            {
                InernalUpdateParameterValue(objectId, objectVersion, clientViewId, parameterInfo, newObjectVersion, newClientViewId, newValue);
            }
        }

        public void InternalLegacyUpdateParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo, int newObjectVersion, int newClientViewId, object newValue)
        {
            ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter( parameterInfo );

            // Only the parameter's own table gets a query, and each call adds a new one, so two
            // calls for the same row queue two updates.
            UpdateQueryBuilder query = BuildQueryTemplate(parameterInfo.Table);
            query.Where
                .AddTerm(Fields.Values.ObjectId, OperationType.Equal, objectId)
                .AddTerm(Fields.Values.ObjectVersion, OperationType.Equal, objectVersion)
                .AddTerm(Fields.Values.ClientViewId, OperationType.Equal, clientViewId)
                .AddTerm(Fields.Values.ParameterId, OperationType.Equal, parameterInfo.Key.Id);

            query.SetFieldValue(Fields.Values.ObjectVersion, newObjectVersion);
            query.SetFieldValue(Fields.Values.ClientViewId, newClientViewId);

            // The new value is escaped for the parameter's type, and the same type is passed
            // alongside it.
            query.SetFieldValue(Fields.Values.Value, query.Escape(newValue, parameterInfo.ParameterType), parameterInfo.ParameterType);

            GetOrAddQueriesList(parameterInfo.Table).Add(query);
        }

        public void InernalUpdateParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo, int newObjectVersion, int newClientViewId, object newValue)
        {
            ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter( parameterInfo );

            // Match values go under their own column names and new values under the New data
            // fields. All of them are set on the table's template instead of forming a separate
            // query.
            UpdateQueryBuilder query = GetOrAddQueryTemplate(parameterInfo.Table);
            query.SetFieldValue(Fields.Values.ObjectId, objectId);
            query.SetFieldValue(Fields.Values.ObjectVersion, objectVersion);
            query.SetFieldValue(Fields.Values.ClientViewId, clientViewId);
            query.SetFieldValue(Fields.Values.ParameterId, parameterInfo.Key.Id);

            query.SetFieldValue(query.Field(_newObjectVersion), newObjectVersion);
            query.SetFieldValue(query.Field(_newClientViewID), newClientViewId);

            query.SetFieldValue(query.Field(_newValue), query.Escape(newValue, parameterInfo.ParameterType), parameterInfo.ParameterType);
        }

        protected override UpdateQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            string tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);

            UpdateQueryBuilder query = UpdateQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
                .SetQueryName(nameof(ExtParamValuesUpdateQueriesBuilder))
                .GenerateUniqueTableAlias();

            // A ReferenceId of 0 leaves the update unfiltered by reference.
            if (ReferenceId != 0)
            {
                query.Where.AddTerm(Fields.Values.ReferenceId, OperationType.Equal, ReferenceId);
            }
            if (LegacyMode) return query;

            // Rows are matched on the four AddUpdateOnField columns, while ObjectVersion,
            // ClientViewId and Value take their new contents from the New data fields. For
            // example, objectVersion 2 with newObjectVersion 3 supplies 2 to match and 3 to write.
            query.UseMultipleOptions(ValuesCapacity);
            query.FromTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));

            query.MultipleOptions.DataTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ObjectId);
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ObjectVersion);
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ClientViewId);
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ParameterId);

            query.MultipleOptions.UpdateDataField(Fields.Values.ObjectVersion, _newObjectVersion);
            query.MultipleOptions.UpdateDataField(Fields.Values.ClientViewId, _newClientViewID);
            query.MultipleOptions.UpdateDataField(Fields.Values.Value, _newValue);

            return query;
        }
    }
}

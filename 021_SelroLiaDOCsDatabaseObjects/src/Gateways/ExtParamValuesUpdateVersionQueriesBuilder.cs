/*
 * Queues updates that move all extended-parameter values of one object version to a new version
 * and client view, across every value table. UpdateParameterValuesVersion chooses by LegacyMode
 * between two paths. One builds a filtered update per table and appends it to that table's list.
 * The other sets match and new values on each table's template from GetOrAddQueryTemplate.
 * BuildQueryTemplate supplies the table name, an optional reference filter and, outside legacy
 * mode, the multiple-row mapping.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class ExtParamValuesUpdateVersionQueriesBuilder : ExtParamValuesModifyQueriesBuilder<SelroLia.DOCs.Database.ChangingData.UpdateQueryBuilder>
    {
        /// <summary>
        /// These names must equal the data fields set in InternalUpdateParameterValuesVersion and
        /// mapped in BuildQueryTemplate. They keep the new version apart from the ObjectVersion
        /// used for matching.
        /// </summary>
        const string NewObjectVersion = "NewObjectVersion";
        const string NewClientViewID = "NewClientViewID";

        public ExtParamValuesUpdateVersionQueriesBuilder(
            DatabaseGateway database, int referenceId, int valuesStorageId = 0, bool legacyMode = false)
            : base(database, referenceId, valuesStorageId, legacyMode)
        {
            // nothing to do
        }

        public void UpdateParameterValuesVersion(int objectId, int objectVersion, int newObjectVersion, int newClientViewId)
        {
            if (LegacyMode)
            {
                InternalLegacyUpdateParameterValuesVersion(objectId, objectVersion, newObjectVersion, newClientViewId);
            }
            else
            {
                InternalUpdateParameterValuesVersion(objectId, objectVersion, newObjectVersion, newClientViewId);
            }
        }

        void InternalLegacyUpdateParameterValuesVersion(int objectId, int objectVersion, int newObjectVersion, int newClientViewId)
        {
            // Rows match only on ObjectId and ObjectVersion (plus reference), so every client view
            // and parameter of that version moves and all get newClientViewId. With N members in
            // ValueTables, one call queues N queries.
            foreach (ValueTables table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                UpdateQueryBuilder query = BuildQueryTemplate(table);
                query.Where
                    .AddTerm(Fields.Values.ObjectId, "=", objectId)
                    .AddTerm(Fields.Values.ObjectVersion, "=", objectVersion);

                query.SetFieldValue(Fields.Values.ObjectVersion, newObjectVersion);
                query.SetFieldValue(Fields.Values.ClientViewId, newClientViewId);

                GetOrAddQueriesList(table).Add(query);
            }
        }

        void InternalUpdateParameterValuesVersion(int objectId, int objectVersion, int newObjectVersion, int newClientViewId)
        {
            foreach (ValueTables table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                // Match values go under their column names and new values under the New data
                // fields, set on each table's template rather than on a new query.
                UpdateQueryBuilder query = GetOrAddQueryTemplate(table);
                query.SetFieldValue(Fields.Values.ObjectId, objectId);
                query.SetFieldValue(Fields.Values.ObjectVersion, objectVersion);

                query.SetFieldValue(query.Field(NewObjectVersion), newObjectVersion);
                query.SetFieldValue(query.Field(NewClientViewID), newClientViewId);
            }
        }

        protected override UpdateQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            string tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);

            UpdateQueryBuilder query = UpdateQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
                .SetQueryName(nameof(ExtParamValuesUpdateVersionQueriesBuilder))
                .GenerateUniqueTableAlias();

            // A ReferenceId of 0 adds no reference filter.
            if (ReferenceId != 0)
            {
                query.Where.AddTerm(Fields.Values.ReferenceId, "=", ReferenceId);
            }
            if (LegacyMode) return query;

            // Non-legacy rows match on ObjectId and ObjectVersion only. ObjectVersion and
            // ClientViewId are then overwritten from the data fields: values (10, 2) with
            // NewObjectVersion 3 turn version 2 of object 10 into version 3.
            query.UseMultipleOptions(ValuesCapacity);
            query.FromTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));

            query.MultipleOptions.DataTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ObjectId);
            query.MultipleOptions.AddUpdateOnField(Fields.Values.ObjectVersion);

            query.MultipleOptions.UpdateDataField(Fields.Values.ObjectVersion, NewObjectVersion);
            query.MultipleOptions.UpdateDataField(Fields.Values.ClientViewId, NewClientViewID);

            return query;
        }
    }
}

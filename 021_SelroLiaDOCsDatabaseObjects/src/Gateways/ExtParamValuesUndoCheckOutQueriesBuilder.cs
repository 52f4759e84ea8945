/*
 * Builds delete queries that remove extended parameter values for given object versions from every
 * value table. DeleteObjectVersionValues walks the keys of a collection and sends each key down
 * one of two paths, chosen by LegacyMode. The legacy path adds a separate delete query for each
 * table and key, filtered by object, version and client view. The other path sets those same
 * values on one shared template per table, fetched through GetOrAddQueryTemplate.
 * BuildQueryTemplate creates each table's query and, when ReferenceId is nonzero, limits it to
 * that reference.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using static SelroLia.DOCs.Data.ExtendedParameters;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class ExtParamValuesUndoCheckOutQueriesBuilder : ExtParamValuesModifyQueriesBuilder<SelroLia.DOCs.Database.ChangingData.DeleteQueryBuilder>
    {
        public ExtParamValuesUndoCheckOutQueriesBuilder(
            DatabaseGateway database, int referenceId, int valuesStorageId = 0, bool legacyMode = false)
            : base(database, referenceId, valuesStorageId, legacyMode)
        {
        }

        internal void DeleteObjectVersionValues(ObjectValuedExtendedParametersCollection undoObjectVersions)
        {
            if (undoObjectVersions == null)
                throw new ArgumentNullException(nameof(undoObjectVersions));

            // An empty collection returns here without adding any queries, so nothing is deleted.
            if (undoObjectVersions.Count == 0)
                return;

            foreach (ObjectExtendedParametersKey key in undoObjectVersions.Keys)
            {
                if (LegacyMode)
                {
                    InternalLegacyDeleteObjectVersionValues(key.ObjectId, key.ObjectVersion, key.ClientViewId);
                }
                else
                {
                    InternalDeleteObjectVersionValues(key.ObjectId, key.ObjectVersion, key.ClientViewId);
                }
            }
        }

        internal void InternalLegacyDeleteObjectVersionValues(int objectId, int objectVersion, int clientViewId)
        {
            foreach (ValueTables table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                // A fresh template is built for every key, so three keys over the value tables
                // give three delete queries per table in that table's list.
                DeleteQueryBuilder query = BuildQueryTemplate(table);
                query.Where
                    .AddTerm(Fields.Values.ObjectId, "=", objectId)
                    .AddTerm(Fields.Values.ObjectVersion, "=", objectVersion)
                    .AddTerm(Fields.Values.ClientViewId, "=", clientViewId);

                GetOrAddQueriesList(table).Add(query);
            }
        }

        public void InternalDeleteObjectVersionValues(int objectId, int objectVersion, int clientViewId)
        {
            foreach (ValueTables table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                // The cast requires the stored template to be a FieldValuesQueryBuilder; any other
                // type throws InvalidCastException.
                FieldValuesQueryBuilder query = (FieldValuesQueryBuilder)GetOrAddQueryTemplate(table);
                // ReferenceId is set as a field value even when it is 0, although the template
                // only adds a ReferenceId filter term for nonzero values.
                query.SetFieldValue(Fields.Values.ReferenceId, ReferenceId);
                query.SetFieldValue(Fields.Values.ObjectId, objectId);
                query.SetFieldValue(Fields.Values.ObjectVersion, objectVersion);
                query.SetFieldValue(Fields.Values.ClientViewId, clientViewId);
            }
        }

        protected override DeleteQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            string tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);

            DeleteQueryBuilder query = DeleteQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
                .SetQueryName(nameof(ExtParamValuesUndoCheckOutQueriesBuilder))
                .GenerateUniqueTableAlias();

            // A ReferenceId of 0 adds no reference filter, so rows are matched by the object terms
            // or values alone.
            if (ReferenceId != 0)
            {
                query.WithTerm(query.Field(query.TableAlias, Fields.Values.ReferenceId), "=", ReferenceId);
            }
            // Legacy queries are returned here without multiple options and carry only their Where
            // terms.
            if (LegacyMode) return query;

            // Non-legacy templates are sized by ValuesCapacity before field values are set on
            // them.
            query.UseMultipleOptions(ValuesCapacity);

            query.MultipleOptions.DataTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));

            return query;
        }
    }
}

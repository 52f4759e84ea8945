/*
 * Fills an insert query with the column values for new rows of a parameter group, either for one
 * object or for a batch. Each Build creates ids and ordinary field values through
 * QueryFieldValuesManager, then adds columns by group type: a stage id and last write time for
 * reference groups with stages, or a master id for one-to-many tables. Values of extended or
 * aliased parameters go to a separate insert builder, but only when the context holds one for this
 * group. Default stage ids are written back onto the data objects, so callers see them after the
 * build.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class AddRecordsParametersBuilder
    {
        /// <summary>
        /// Single-object path: only the object id is created here, while the batch overload also
        /// creates primary key values.
        /// </summary>
        public static void Build(BatchBuildersContext context, InsertQueryBuilder query, TempDataObject data)
        {
            ParameterGroup parameterGroup = context.ParameterGroup;
            ParameterGroupType groupType = parameterGroup.GroupType;
            ReferenceDataObject dataObject = data.DataObject;

            QueryFieldValuesManager.CreateObjectIdValue(data, context.ReferenceGateway.Database, parameterGroup, query);
            QueryFieldValuesManager.SetFieldValues(context, query, data);
            // An object's row, and a list entry's (the version index is unique), carries its own id as its object id,
            // which a simple hierarchy's parent id names.
            if (groupType is ParameterGroupType.Reference or ParameterGroupType.TableOneToMany)
                query.SetFieldValue(SystemFields.ObjectID, dataObject.Key.Id);

            if (groupType == ParameterGroupType.Reference && parameterGroup.SupportsStages)
            {
                SetStageFieldValue(query, dataObject, context);
            }
            else if (groupType == ParameterGroupType.TableOneToMany)
            {
                // A zero master id means the list entry has no owning object; the throw comes
                // after ids and field values were already written into the query.
                if (dataObject.MasterId == 0)
                {
                    throw new InvalidOperationException("Add list object query build error: master object id = 0");
                }
                query.SetFieldValue(SystemFields.MasterID, dataObject.MasterId);
            }

            // The builder is looked up by the group's id; when the context has none, extended
            // parameter values are skipped entirely.
            ExtParamValuesInsertQueriesBuilder insertExtParamsBuilder = context.TryGetQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(parameterGroup.Key.Id);
            if (insertExtParamsBuilder != null)
                ProcessExtendedParameters(insertExtParamsBuilder, dataObject);
        }

        /// <summary>
        /// Rows follow the order of dataList, and every SetFieldValues call below projects that
        /// same list, so each column's values line up row by row.
        /// </summary>
        public static void Build(BatchBuildersContext context, InsertQueryBuilder query, IReadOnlyList<TempDataObject> dataList)
        {
            ParameterGroup parameterGroup = context.ParameterGroup;
            ParameterGroupType groupType = parameterGroup.GroupType;

            QueryFieldValuesManager.CreatePrimaryKeyValues(context, query, dataList);
            QueryFieldValuesManager.CreateObjectIdValues(context, query, dataList);
            QueryFieldValuesManager.SetFieldValues(context, query, dataList);
            if (groupType is ParameterGroupType.Reference or ParameterGroupType.TableOneToMany)
                query.SetFieldValues(SystemFields.ObjectID, dataList.Select(d => d.DataObject.Key.Id));

            if (groupType == ParameterGroupType.Reference && parameterGroup.SupportsStages)
            {
                SetStageFieldValues(query, dataList, context);
            }
            else if (groupType == ParameterGroupType.TableOneToMany)
            {
                // All master ids are checked before the MasterID column is set, so one zero among,
                // say, three objects throws without setting that column for any of them.
                foreach (ReferenceDataObject dataObject in dataList.Select(d => d.DataObject))
                {
                    if (dataObject.MasterId == 0)
                    {
                        throw new InvalidOperationException("Add list object query build error: master object id = 0");
                    }
                }
                query.SetFieldValues(SystemFields.MasterID, dataList.Select(d => d.DataObject.MasterId));
            }

            ExtParamValuesInsertQueriesBuilder insertExtParamsBuilder = context.TryGetQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(parameterGroup.Key.Id);
            if (insertExtParamsBuilder != null)
                ProcessExtendedParameters(insertExtParamsBuilder, dataList);
        }

        private static void ProcessExtendedParameters(ExtParamValuesInsertQueriesBuilder insertExtParamsBuilder, ReferenceDataObject dataObject)
        {
            foreach (Parameter parameter in dataObject.Parameters)
            {
                if (ParameterInfoCache.IsExtendedOrAliasedParameter(parameter.ParameterId))
                    insertExtParamsBuilder.AddParameterValue(dataObject.Key.Id, dataObject.Version, dataObject.ClientViewId, parameter.ParameterId, parameter.Value);
            }
        }

        private static void ProcessExtendedParameters(ExtParamValuesInsertQueriesBuilder insertExtParamsBuilder, IReadOnlyList<TempDataObject> dataList)
        {
            // Caches the extended-or-aliased answer per parameter id, so 100 objects sharing the
            // same 5 parameters query ParameterInfoCache 5 times rather than 500.
            var parameterExtTable = new Dictionary<int, bool>();
            foreach (ReferenceDataObject dataObject in dataList.Select(d => d.DataObject))
            {
                foreach (Parameter parameter in dataObject.Parameters)
                {
                    int parameterId = parameter.ParameterId;

                    if (!parameterExtTable.TryGetValue(parameterId, out bool isExt))
                    {
                        isExt = ParameterInfoCache.IsExtendedOrAliasedParameter(parameterId);
                        parameterExtTable.Add(parameterId, isExt);
                    }

                    if (isExt)
                        insertExtParamsBuilder.AddParameterValue(dataObject.Key.Id, dataObject.Version, dataObject.ClientViewId, parameterId, parameter.Value);
                }
            }
        }

        /// <summary>
        /// A stage id of 0 counts as unset; it is replaced by the default stage for this group and
        /// the object's class, and stored back on the object.
        /// </summary>
        private static void SetStageFieldValue(InsertQueryBuilder query, ReferenceDataObject dataObject, BatchBuildersContext context)
        {
            if (dataObject.StageId == 0)
            {
                dataObject.StageId = new ObjectStagesGateway(context.ReferenceGateway).GetDefaultObjectStageId(context.ParameterGroup.Key.Id, dataObject.ClassId);
            }

            query.SetFieldValue(SystemFields.StageId, dataObject.StageId);
            // A null import context makes the comparison true, so the stamp is written; it is
            // skipped only when an import explicitly sends its own versions and dates.
            if (context.ImportContext?.SendVersionAndDates != true)
                query.SetFieldValue(SystemFields.LastWriteTime, EscapedValue.Create(DateTime.Now, query.SysFunc.Now()));
        }

        private static void SetStageFieldValues(InsertQueryBuilder query, IReadOnlyList<TempDataObject> dataList, BatchBuildersContext context)
        {
            // Created lazily, so no gateway is built when every object already has a stage.
            ObjectStagesGateway objectStagesGateway = null;
            foreach (ReferenceDataObject dataObject in dataList.Select(d => d.DataObject))
            {
                if (dataObject.StageId == 0)
                {
                    if (objectStagesGateway is null)
                    {
                        objectStagesGateway = new ObjectStagesGateway(context.ReferenceGateway);
                    }
                    dataObject.StageId = objectStagesGateway.GetDefaultObjectStageId(context.ParameterGroup.Key.Id, dataObject.ClassId);
                }
            }

            query.SetFieldValues(SystemFields.StageId, dataList.Select(d => d.DataObject.StageId));
            if (context.ImportContext?.SendVersionAndDates != true)
                query.SetFieldOneValues(SystemFields.LastWriteTime, EscapedValue.Create(DateTime.Now, query.SysFunc.Now()), dataList.Count);
        }
    }
}

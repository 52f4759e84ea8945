/*
 * Builds UPDATE queries that replace one stored value of an extended parameter with another,
 * collecting them per values table through base-class helpers. ReplaceParameterValue looks up the
 * parameter info and branches on LegacyMode. The legacy branch adds a separate query for each
 * call, filtered on parameter id and old value. Otherwise each call adds values to a multi-row
 * update template that BuildQueryTemplate configures and that is fetched per table through
 * GetOrAddQueryTemplate.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
  using ValueTables = ValueTables;

  internal sealed class ExtParamReplaceValuesQueriesBuilder
       : ExtParamValuesModifyQueriesBuilder<UpdateQueryBuilder>
  {
    public ExtParamReplaceValuesQueriesBuilder(DatabaseGateway database, int valuesStorageId = 0, bool legacyMode = false)
         : base(database, 0, valuesStorageId, legacyMode)
    {
    }

    public void ReplaceParameterValue(int parameterId, object value, object newValue)
    {
      // The as cast gives null when the cached entry is not extended parameter info; nothing
      // checks for that here, so both branches get the result unchanged.
      var parameterInfo = ParameterInfoCache.Find(parameterId) as ExtendedParameterInfo;
      if (LegacyMode)
      {
        InternalLegacyReplaceParameterValue(parameterInfo, value, newValue);
      }
      else
      {
        InternalReplaceParameterValue(parameterInfo, value, newValue);
      }
    }

    internal void InternalLegacyReplaceParameterValue(ExtendedParameterInfo parameterInfo, object value, object newValue)
    {
      ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

      // A fresh template for every call means each legacy replacement becomes its own UPDATE in
      // the table's list.
      UpdateQueryBuilder query = BuildQueryTemplate(parameterInfo.Table);
      query.Where
        .AddTerm(Fields.Values.ParameterId, "=", parameterInfo.Key.Id)
        .AddTerm(Fields.Values.Value, "=", query.Escape(value, parameterInfo.ParameterType, false));

      query.SetFieldValue(Fields.Values.Value, query.Escape(newValue, parameterInfo.ParameterType, false), parameterInfo.ParameterType);
      GetOrAddQueriesList(parameterInfo.Table).Add(query);
    }

    internal void InternalReplaceParameterValue(ExtendedParameterInfo parameterInfo, object value, object newValue)
    {
      ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

      // Non-legacy mode adds a data row to one shared multi-row update per table; rows are matched
      // on parameter id and old value, and Value is set from the NewValue column.
      var query = GetOrAddQueryTemplate(parameterInfo.Table);
      query.SetFieldValue(Fields.Values.ParameterId, parameterInfo.Key.Id);
      query.SetFieldValue(Fields.Values.Value, query.Escape(value, parameterInfo.ParameterType, true), parameterInfo.ParameterType);
      query.SetFieldValue(query.Field(NewValue), query.Escape(newValue, parameterInfo.ParameterType, false), parameterInfo.ParameterType);
    }

    /// <summary>
    /// The InternalReplaceParameterValue data-row field and the UpdateDataField mapping in
    /// BuildQueryTemplate must use this same column name.
    /// </summary>
    private const string NewValue = "NewValue";

    protected override UpdateQueryBuilder BuildQueryTemplate(ValueTables table)
    {
      var tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);
      var query = UpdateQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
        .SetQueryName("ExtParamReplaceValuesQueriesBuilder")
        .GenerateUniqueTableAlias();

      // When ReferenceId is 0, no reference filter is added, so the update is not limited to one
      // reference.
      if (ReferenceId != 0)
        query.Where.AddTerm(Fields.Values.ReferenceId, "=", ReferenceId);

      // Legacy templates end here because their filter and SET clause are added on each call.
      if (LegacyMode)
      {
        return query;
      }

      // Multi-row mode gets newly generated aliases for both the target table and the data table.
      query.UseMultipleOptions(ValuesCapacity);
      query.FromTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));
      query.MultipleOptions.DataTableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));
      query.MultipleOptions.AddUpdateOnField(Fields.Values.ParameterId);
      query.MultipleOptions.AddUpdateOnField(Fields.Values.Value);
      query.MultipleOptions.UpdateDataField(Fields.Values.Value, NewValue);
      return query;
    }
  }
}

/*
 * Builds DELETE queries that remove single extended-parameter values, each identified by object
 * id, object version, client view id and parameter id, and limited to one reference when
 * ReferenceId is set. In legacy mode every value gets its own query with four equality terms,
 * appended to its table's query list. Otherwise the values for a table accumulate in one shared
 * multi-row template, and each call supplies the same four fields.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
  using ValueTables = ValueTables;

  internal sealed class ExtParamValuesDeleteQueriesBuilder
       : ExtParamValuesModifyQueriesBuilder<DeleteQueryBuilder>
  {
    public ExtParamValuesDeleteQueriesBuilder(DatabaseGateway database, int referenceId, int valuesStorageId = 0, bool legacyMode = false)
         : base(database, referenceId, valuesStorageId, legacyMode)
    {
    }

    public void DeleteParameterValue(int objectId, int objectVersion, int clientViewId, int parameterId)
    {
      // A parameter that is missing from the cache or is not extended becomes null and reaches the
      // validator in the other overload.
      var parameterInfo = ParameterInfoCache.Find(parameterId);
      DeleteParameterValue(objectId, objectVersion, clientViewId, parameterInfo as ExtendedParameterInfo);
    }

    public void DeleteParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo)
    {
      if (LegacyMode)
      {
        InternalLegacyDeleteParameterValue(objectId, objectVersion, clientViewId, parameterInfo);
      }
      else
      {
        InternalDeleteParameterValue(objectId, objectVersion, clientViewId, parameterInfo);
      }
    }

    internal void InternalLegacyDeleteParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo)
    {
      ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

      var query = BuildQueryTemplate(parameterInfo.Table);
      query.Where
        .AddTerm(Fields.Values.ObjectId, "=", objectId)
        .AddTerm(Fields.Values.ObjectVersion, "=", objectVersion)
        .AddTerm(Fields.Values.ClientViewId, "=", clientViewId)
        .AddTerm(Fields.Values.ParameterId, "=", parameterInfo.Key.Id);

      GetOrAddQueriesList(parameterInfo.Table).Add(query);
    }

    internal void InternalDeleteParameterValue(int objectId, int objectVersion, int clientViewId, ExtendedParameterInfo parameterInfo)
    {
      ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

      // The cast exposes SetFieldValue on the shared template; the four values set here are the
      // same ones the legacy path compares with "=".
      var query = (FieldValuesQueryBuilder)GetOrAddQueryTemplate(parameterInfo.Table);
      query.SetFieldValue(Fields.Values.ObjectId, objectId);
      query.SetFieldValue(Fields.Values.ObjectVersion, objectVersion);
      query.SetFieldValue(Fields.Values.ClientViewId, clientViewId);
      query.SetFieldValue(Fields.Values.ParameterId, parameterInfo.Key.Id);
    }

    protected override DeleteQueryBuilder BuildQueryTemplate(ValueTables table)
    {
      var tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);
      var query = DeleteQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
        .SetQueryName(nameof(ExtParamValuesDeleteQueriesBuilder))
        .GenerateUniqueTableAlias();

      // A zero ReferenceId adds no term, so the deletes are not limited to one reference.
      if (ReferenceId != 0)
        query.WithTerm(Fields.Values.ReferenceId, "=", ReferenceId);

      if (LegacyMode)
        return query;

      // Unlike the replace builder, no match or update fields are declared here; only the capacity
      // and a generated alias for the supplied data are set.
      query.UseMultipleOptions(ValuesCapacity);
      query.MultipleOptions.DataTableAlias = UniqueNaming.GenerateGlobalUniqueAlias("");
      return query;
    }
  }
}

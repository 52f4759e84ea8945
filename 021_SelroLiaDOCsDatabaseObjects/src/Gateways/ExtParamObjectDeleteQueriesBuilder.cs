/*
 * Builds DELETE queries that remove every extended-parameter value of chosen objects within one
 * parameter group. The constructor loads the group, rejects groups without extended parameters,
 * and registers a query template for each distinct value table that the group's extended
 * parameters use. Callers then collect object ids with DeleteObject or DeleteObjects, and
 * BuildQuery turns a table into a delete filtered by reference id and by those ids. Ids are kept
 * in a set, so duplicates collapse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
  using ValueTables = Data.ExtendedParameters.ValueTables;

  internal sealed class ExtParamObjectDeleteQueriesBuilder
       : ExtParamValuesModifyQueriesBuilder<DeleteQueryBuilder>
  {
    private readonly ParameterGroupsGateway _groupsGateway;
    private readonly ParameterGroup _group;
    private readonly HashSet<int> _objects;
    private List<ValueTables> _tables;

    public ExtParamObjectDeleteQueriesBuilder(DatabaseGateway database, int referenceId, int valuesStorageId = 0)
         : base(database, referenceId, valuesStorageId, false)
    {
      _groupsGateway = new ParameterGroupsGateway(database, (ClientSessionData)null);
      _group = _groupsGateway.GetParameterGroup(referenceId, true, false, true);
      if (!_group.SupportsExtendedParameters)
        throw new NotSupportedException();

      _objects = new HashSet<int>();

      PrepareQueryTemplates();
    }

    private void PrepareQueryTemplates()
    {
      // This query is lazy and is enumerated twice, once for the list and once by the loop;
      // Distinct gives one template per table even when several parameters share a table.
      var tables = _group.Parameters
        .Where(parameter => parameter.IsExtended)
        .Select(parameter => ((ExtendedParameterInfo)parameter).Table)
        .Distinct();

      _tables = new List<ValueTables>(tables);

      foreach (var table in tables)
      {
        GetOrAddQueryTemplate(table);
      }
    }

    public void DeleteObject(int objectId)
    {
      if (objectId == 0)
        throw new InvalidOperationException("objectId = 0");

      _objects.Add(objectId);
    }

    public void DeleteObjects(IEnumerable<int> objectIds)
    {
      if (objectIds == null)
        throw new ArgumentNullException(nameof(objectIds));

      _objects.AddRange(objectIds);
    }

    protected internal override DeleteQueryBuilder BuildQuery(ValueTables table, DeleteQueryBuilder query)
    {
      var queryTemplate = BuildQueryTemplate(table);
      // Without registered ids the template would match every row of the reference, or of the
      // whole table when ReferenceId is 0, so null is returned and no query is built for that
      // table.
      if (_objects.Count > 0)
      {
        queryTemplate.WithOneOfTerm(Fields.Values.ObjectId, _objects);
        return queryTemplate;
      }

      return null;
    }

    protected override DeleteQueryBuilder BuildQueryTemplate(ValueTables table)
    {
      // The physical table name comes from the value table's enum name and ValuesStorageId, then
      // passes through the database naming rules.
      var tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);

      return DeleteQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database)
        .SetQueryName(nameof(ExtParamObjectDeleteQueriesBuilder))
        .WithTermIf(ReferenceId != 0,
          Fields.Values.ReferenceId, "=", ReferenceId)
        .GenerateUniqueTableAlias();
    }
  }
}

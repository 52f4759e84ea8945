/*
 * Base for the extended-parameter value query builders: it keeps the database gateway, reference
 * id and values storage id, checked at construction, and requires each subclass to build a Batch
 * and enumerate its queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
  using ValueTables = Data.ExtendedParameters.ValueTables;

  internal abstract class ExtParamValuesBaseQueriesBuilder : IEnumerable
  {
    public ExtParamValuesBaseQueriesBuilder(DatabaseGateway database, int referenceId, int valuesStorageId = 0)
    {
      Database = database ?? throw new ArgumentNullException(nameof(database));
      ReferenceId = referenceId;

      // Zero, the default, is accepted; only negative storage ids are rejected.
      if (valuesStorageId < 0)
        throw new ArgumentOutOfRangeException($"{nameof(valuesStorageId)} = {valuesStorageId} < {0}");

      ValuesStorageId = valuesStorageId;
    }

    public DatabaseGateway Database { get; }

    public int ReferenceId { get; }

    public int ValuesStorageId { get; }

    public abstract Batch BuildBatch();

    public abstract IEnumerator GetEnumerator();
  }
}

/*
 * Reads the top-level, non-deleted objects of the products-classifier parameter group and groups
 * them by class id. One query selects number, class id, id and guid where ParentId and Deleted are
 * 0, and each row becomes a ProductData in its class's list. The SortedDictionary returns class
 * ids in ascending order, while each list keeps the reader's row order. A missing classifier group
 * throws the exception built by Fault.Build with ParameterGroupNotFound before any query runs.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    internal static class ProductDbReader
    {
        internal static SortedDictionary<int, List<ProductData>> ReadProducts()
        {
            SortedDictionary<int, List<ProductData>> classesWObjects = new SortedDictionary<int, List<ProductData>>();

            // The nested using blocks dispose the reader, session and gateway before the result is
            // returned, so the caller gets only in-memory data.
            using (DatabaseGateway gateway = DatabaseGateway.CreateDefaultGateway(false))
            using (DatabaseSession session = new DatabaseSession(gateway))
            {
                ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(session.Database);
                ParameterGroup productsClassifierGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifier, true);

                if (productsClassifierGroup == null)
                    throw Fault.Build(FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ProductsClassifier}");

                // Column ordinals follow the AddField order: 0 number, 1 class id, 2 id, 3 guid.
                // Reordering the fields means changing the Get calls below.
                using (DbDataReader dataReader = SelectQueryBuilder.Create(productsClassifierGroup, gateway).AddField(SystemFields.Number)
                                                                                                  .AddField(SystemFields.ClassId)
                                                                                                  .AddField(SystemFields.Id)
                                                                                                  .AddField(SystemFields.Guid)
                                                                                                  .WithTerm(SystemFields.ParentId, OperationType.Equal.GetOperation(), 0)
                                                                                                  .WithTerm(SystemFields.Deleted, OperationType.Equal.GetOperation(), 0)
                                                                                                  .ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        int number = dataReader.GetInt32(0);
                        int subClassId = dataReader.GetInt32(1);
                        int objectId = dataReader.GetInt32(2);
                        Guid objectGuid = dataReader.GetGuid(3);

                        // The first row with a given class id creates its list through the
                        // factory; later rows with that class id append to the same list.
                        List<ProductData> classValues = classesWObjects.GetOrAdd(subClassId, () => new List<ProductData>());
                        classValues.Add(new ProductData(objectGuid, objectId, subClassId, number));
                    }
                }
            }

            return classesWObjects;
        }
    }
}

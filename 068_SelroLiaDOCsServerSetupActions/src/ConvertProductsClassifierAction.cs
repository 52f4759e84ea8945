/*
 * Restructures the products classifier in place during server setup. Run first gives each root
 * flagged as a specification a new unflagged copy that takes its root position. It then clears the
 * flag on flagged products that have children and assigns classes by flag and depth. Next it gives
 * every root a further copy, turning the product class into project, and finally deletes
 * option-action rows under all created copies. Clearing the flags reads the whole tree through
 * FillProductsChildren, which fills the shared static _sortedProducts. The set store gathers every
 * created copy id so the final delete can target them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sql.Schema;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Common.Comparers;

namespace SelroLia.DOCs.ServerSetup.Actions
{
  internal class ConvertProductsClassifierAction : SetupAction
  {
    /// <summary>
    /// Products from ProductDbReader keyed by parent id, with 0 for roots, as FillProductsChildren
    /// reads it; it is replaced on each Run that finds flagged objects.
    /// </summary>
    private static SortedDictionary<int, List<ProductData>> _allProducts;

    public override string ActionComment => Texts.ConvertProductsClassifierObjects;

    /// <summary>
    /// Each stage runs its own queries or batch in turn, and later selects see earlier updates. The
    /// class updates rely on the first-stage copies already being unflagged roots and the moved
    /// originals being flagged children.
    /// </summary>
    protected override void Run(DatabaseSession session)
    {
      var database = Database;
      var parameterGroupsGateway = new ParameterGroupsGateway(database, DefaultSession);
      var productParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifier, true, true, true, true);

      // Without the classifier group there is nothing to convert.
      if (productParameterGroup == null)
        return;

      // Counts roots only (ParentId 0); with no roots the step ends without changes.
      var objectCountQuery = SelectQueryBuilder.Create(productParameterGroup, database)
        .AddField(SystemFields.ObjectId)
        .WithTerm(SystemFields.ParentId, 0);
      objectCountQuery.SelectMode = SelectMode.CountOnly;

      int objectCount = objectCountQuery.ExecuteInt();

      if (objectCount == 0)
        return;

      var referenceGateway = new ReferenceGateway(database, DefaultSession, productParameterGroup.Key.Id);
      var specificStructureParameter = productParameterGroup.Parameters.Find(Guids.SpecificStructureParameter);
      // Flagged roots as id to ObjectOrder; these are the objects that get a new parent in the
      // first stage.
      var rootObjects = SelectQueryBuilder.Create(productParameterGroup, database)
                                                                     .AddField(SystemFields.ObjectId)
                                                                     .AddField(SystemFields.ObjectOrder)
                                                                     .WithTerm(specificStructureParameter, OperationType.Equal, database.Escape(true))
                                                                     .WithTerm(SystemFields.ParentId, 0)
                                                                     .AddOrder(SystemFields.ObjectOrder)
                                                                     .ExecuteDictionary<int, int>(0, 1, true);

      // The first stage adds one id per flagged root. The second adds one per root, and the root
      // count stays objectCount because each flagged root is replaced at root level by its copy.
      var store = new HashSet<int>(objectCount + rootObjects.Count);

      if (rootObjects.Count != 0)
      {
        // Copies only the flagged roots themselves; their children stay under the originals, which
        // are moved below the copies.
        var copyObjectsParameters = new CopyObjectsParameters()
        {
          Mode = CopyObjectsMode.Copy,
          CopyChildren = false,
          CopyLinkedObjects = false,
          ReferenceId = productParameterGroup.Key.Id,
          Objects = rootObjects.Keys.ToList(),
        };
        var copyResult = referenceGateway.CreateCopy(copyObjectsParameters);
        var updateRoot = new Batch(database);
        var rootNewAndOldIds = new Dictionary<int, int>();

        foreach (var pair in copyResult.CopiedObjectsByReference)
        {
          // Only copies inside the classifier reference are handled.
          if (pair.Key == productParameterGroup.Key.Id)
          {
            foreach (var data in   pair.Value)
            {
              var objectId = data.Key.Id;
              var objectGuid = data.Key.Guid;

              // Looks up the original by the copy's guid; a copy with no entry is skipped.
              if (copyResult.NewToOldObjectMap.TryGetValue(objectGuid, out var copyObjectId))
              {
                // The original moves under its copy as first child: with original 10 and copy 50,
                // row 10 gets ParentId 50 and ObjectOrder 1.
                var updateRootCopyQuery =
                  UpdateQueryBuilder.Create(productParameterGroup, database)
                                    .SetFieldValue(SystemFields.ParentId, objectId, null)
                                    .SetFieldValue(SystemFields.ObjectOrder, 1, null)
                                    .WithTerm(SystemFields.ObjectId, copyObjectId);

                updateRoot.AddQuery(updateRootCopyQuery);

                // The copy takes the original's root order so the root sequence is unchanged;
                // data.Order is used when the original is not in rootObjects.
                if (!rootObjects.TryGetValue(copyObjectId, out var order))
                {
                  order = data.Order;
                }

                rootNewAndOldIds.Add(objectId, order);
              }
            }
          }
        }

        // First-stage copies are recorded for the final delete.
        store.AddRange(rootNewAndOldIds.Keys);

        foreach (var pair in rootNewAndOldIds)
        {
          // Each copy becomes an unflagged root at level 0 with the saved order, e.g. copy 50
          // takes order 3 from original 10.
          var updateRootQuery = UpdateQueryBuilder.Create(productParameterGroup, database)
                                                  .SetFieldValue(specificStructureParameter, database.Escape(false))
                                                  .SetFieldValue(SystemFields.ObjectOrder, pair.Value)
                                                  .SetFieldValue(SystemFields.ParentLinkId, 0)
                                                  .SetFieldValue(SystemFields.Level, 0)
                                                  .WithTerm(SystemFields.ObjectId, pair.Key);
          updateRoot.AddQuery(updateRootQuery);
        }

        // The moves and the copy updates are sent together in one batch.
        updateRoot.Execute("UpdateRootSpecificStructuresBatch");
      }

      // Flagged objects at any level, read after the first stage so the moved originals are
      // included.
      var specificStructureUpdatableObjects = SelectQueryBuilder.Create(productParameterGroup, database)
                                                                                           .AddField(SystemFields.ObjectId)
                                                                                           .WithTerm(specificStructureParameter, OperationType.Equal, database.Escape(true))
                                                                                           .ExecuteList<int>();

      if (specificStructureUpdatableObjects.Count > 0)
      {
        // Reloads and renumbers the whole product tree; _sortedProducts is shared static state, so
        // it is cleared before each fill.
        _allProducts = ProductDbReader.ReadProducts();
        _sortedProducts.Clear();
        FillProductsChildren(null, null);

        // Groups the numbered products by top-level number, e.g. "2", "2.1" and "2.1.3" fall in
        // group "2"; the nested loop below still visits each product once.
        var sortedOnlyConfigurationProducts =
        _sortedProducts
          .GroupBy(sp => sp.Key.Split('.')[0])
          .Select(
            group => group
                    .Select(sp => sp.Value)
          );


        var updatableProductsIds = new HashSet<int>(specificStructureUpdatableObjects.Count);

        foreach (var project in sortedOnlyConfigurationProducts)
        {
          foreach (var product in project.ToList())
          {
            // Children comes from FillProductsChildren; a flagged product with children loses its
            // flag below, while flagged leaves keep it.
            if (specificStructureUpdatableObjects.Contains(product.Id) && !product.Children.IsNullOrEmpty())
            {
              updatableProductsIds.Add(product.Id);
            }
          }
        }

        if (updatableProductsIds.Count > 0)
        {
          UpdateQueryBuilder
            .Create(productParameterGroup, database)
            .SetFieldValue(specificStructureParameter, database.Escape(false))
            .WithOneOfTerm(SystemFields.ObjectId, updatableProductsIds)
            .ExecuteNonQuery();
        }
      }

      var classesGateway = new ClassesGateway(database, DefaultSession);
      var referenceClasses = classesGateway.GetReferenceClasses(productParameterGroup.Key.Id, false, false).Classes;

      // Unflagged non-root objects become the modification class; roots are excluded, so the
      // first-stage copies are not changed here.
      var modificationClass = referenceClasses.FirstOrDefault(cl => cl.Key.Guid == Guids.ModificationType);
      UpdateQueryBuilder.Create(productParameterGroup, database)
                        .SetFieldValue(SystemFields.ClassId, modificationClass.Key.Id)
                        .WithTerm(SystemFields.ParentId, OperationType.NotEqual.GetOperation(), 0, LogicalOperatorType.And)
                        .WithTerm(specificStructureParameter, OperationType.Equal, database.Escape(false))
                        .ExecuteNonQuery();

      // Every object still flagged, at any level, becomes the configuration class.
      var configurationClass = referenceClasses.FirstOrDefault(cl => cl.Key.Guid == Guids.ConfigurationType);
      UpdateQueryBuilder.Create(productParameterGroup, database)
                        .SetFieldValue(SystemFields.ClassId, configurationClass.Key.Id)
                        .WithTerm(specificStructureParameter, OperationType.Equal, database.Escape(true))
                        .ExecuteNonQuery();

      var projectClass = referenceClasses.FirstOrDefault(cl => cl.Key.Guid == Guids.ProjectType);
      var productClass = referenceClasses.FirstOrDefault(cl => cl.Key.Guid == Guids.ProductType);
      // All current roots, including the first-stage copies that now stand in for the flagged
      // roots.
      var rootProducts = SelectQueryBuilder.Create(productParameterGroup, database)
                                               .AddField(SystemFields.ObjectId)
                                               .AddField(SystemFields.ObjectOrder)
                                               .WithTerm(SystemFields.ParentId, 0)
                                               .AddOrder(SystemFields.ObjectOrder)
                                               .ExecuteDictionary<int, int>(0, 1, true);

      var rootObjectsToCopy = rootProducts.Keys.ToList();

      // Each root gets a copy; ChangeClassMap gives a copy whose source has the product class the
      // project class instead.
      var rootCopyObjectsParameters = new CopyObjectsParameters()
      {
        Mode = CopyObjectsMode.Copy,
        CopyChildren = false,
        CopyLinkedObjects = false,
        ReferenceId = productParameterGroup.Key.Id,
        Objects = rootObjectsToCopy,
        ChangeClassMap = new Dictionary<int, int>
        {
          { productClass.Key.Id, projectClass.Key.Id }
        }
      };

      var copyProductResult = referenceGateway.CreateCopy(rootCopyObjectsParameters);
      var updateQueries  = new Batch(database);

      foreach (var pair in copyProductResult.CopiedObjectsByReference)
      {
        if (pair.Key == productParameterGroup.Key.Id)
        {
          foreach (var data in pair.Value)
          {
            var objectId = data.Key.Id;
            // Add returns false for an id already present; that result is not needed.
            _ = store.Add(objectId);
            // Matches a copy to its original through the copy map; no match gives id 0.
            copyProductResult.NewToOldObjectMap.TryGetValue(data.Key.Guid, out var newObjectId);

            // The original root moves under its copy as first child, as in the first stage.
            var updateCopyProductsQuery =
              UpdateQueryBuilder.Create(productParameterGroup, database)
                                .SetFieldValue(SystemFields.ParentId, objectId, null)
                                .SetFieldValue(SystemFields.ObjectOrder, 1, null)
                                .WithTerm(SystemFields.ObjectId, newObjectId);

            // The copy becomes a root at level 0 with no parent link.
            var updateParentsQuery =
            UpdateQueryBuilder.Create(productParameterGroup, database)
                              .SetFieldValue(SystemFields.ParentLinkId, 0)
                              .SetFieldValue(SystemFields.Level, 0)
                              .WithTerm(SystemFields.ObjectId, objectId);

            updateQueries.AddQuery(updateCopyProductsQuery);
            updateQueries.AddQuery(updateParentsQuery);
          }
        }
      }

      // Queues a delete of rows in the given group whose Parent is one of objectIds; a null group
      // adds nothing.
      void DeleteObjectsListForCreatedObjects(
        HashSet<int> objectIds,
        ParameterGroup parameterGroup,
        DatabaseGateway database,
        Batch batch
      )
      {
        if (parameterGroup is null)
        {
          return;
        }

        var deleteQuery = DeleteQueryBuilder.Create(parameterGroup, database).WithOneOfTerm(SystemFields.Parent, objectIds);

        batch.AddQuery(deleteQuery);
      }

      // Runs the second-stage moves once the loop has queued two updates per copy.
      updateQueries.Execute("UpdateObjects");

      // store holds the copies from both stages; rows in the two option-action groups whose Parent
      // is one of them are deleted in one batch.
      if (store.Count > 0)
      {
        var deleteQueries = new Batch(database);

        var productsClassifierOptionActions = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifierOptions, true);

        var productActions = parameterGroupsGateway.GetParameterGroup(Guids.OptionActions, true);

        DeleteObjectsListForCreatedObjects(store, productsClassifierOptionActions, database, deleteQueries);
        DeleteObjectsListForCreatedObjects(store, productActions, database, deleteQueries);

        deleteQueries.Execute("DeleteListObjects");
      }
    }

    /// <summary>
    /// Walks _allProducts depth first from parent id 0, giving each product a dotted number built
    /// from its Order path and linking Children and Parents both ways. A root of Order 2 with a
    /// child of Order 1 gives "2" and "2.1".
    /// </summary>
    private static void FillProductsChildren(string parentNumber, ProductData parent)
    {
      var parentId = parent?.Id ?? 0;

      if (!_allProducts.TryGetValue(parentId, out var children))
      {
        return;
      }

      foreach (var child in children)
      {
        var childNumber = parent == null ? child.Order.ToString() : $"{parentNumber}.{child.Order}";
        // Siblings need distinct Order values, because equal numbers make SortedList.Add throw
        // ArgumentException.
        _sortedProducts.Add(childNumber, child);

        // Roots are not linked; only nested products get Children and Parents entries.
        if (parent != null)
        {
          parent.Children.Add(child);
          child.Parents.Add(parent);
        }

        FillProductsChildren(childNumber, child);
      }
    }

    /// <summary>
    /// A natural comparer sorts "10" after "9" and "1.10" after "1.9". The list is static and is
    /// cleared before each fill.
    /// </summary>
    private static readonly SortedList<string, ProductData> _sortedProducts = new SortedList<string, ProductData>(new NaturalStringComparer());

    /// <summary>
    /// Fixed ids that Run looks up: the flag parameter, the project, product, modification and
    /// configuration classes, and the option-actions group.
    /// </summary>
    static internal class Guids
    {
      /// <summary> Спецификация </summary>
      public static readonly Guid SpecificStructureParameter = new Guid("e8b5ddc7-6be6-4152-b928-fdb1add872cf");
      /// <summary> Проект </summary>
      public static readonly Guid ProjectType = new Guid("86fb19c8-7275-4cf6-a428-971b4cb29d18");
      /// <summary> Изделие</summary>
      public static readonly Guid ProductType = new Guid("de2ada6b-5567-41cd-831b-101642190f39");
      /// <summary> Модификация </summary>
      public static readonly Guid ModificationType = new Guid("93c1aabb-e78e-4c79-af1c-ad40fdc673df");
      /// <summary> Конфигурация </summary>
      public static readonly Guid ConfigurationType = new Guid("ebf5ffe2-cf41-4d22-8a36-3378e1f604f1");
      /// <summary> Группа параметров для действий</summary>
      public static readonly Guid OptionActions = new Guid("68596009-075c-4674-99ef-5554443e0086");
    }
  }
}

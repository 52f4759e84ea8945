/*
 * Builds the select query that reports, for each parent id of a hierarchical group, a flag derived
 * from whether the classes of its child objects have child classes, and returns the answer as
 * compact id ranges. BuildHasChildsQuery picks the simple or complex form. Each form shapes a
 * grouped template, adds the class join and filter terms, and wraps it in a recursive CTE that
 * collapses runs of ids. The template carries an empty named term block in its where clause.
 * AddOrReplaceObjectIdTerms later finds that block in the first query of the recursive union and
 * fills it with a ParentId filter, so the query must be built before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
  static class ChildObjectsCacheQueryBuilder
  {
    #region Query Terms

    /// <summary>
    /// Operator text for equality, resolved once and reused in every join condition below.
    /// </summary>
    private static readonly string _equal = OperationType.Equal.GetOperation();

    #endregion Query Terms

    #region Aliases

    private const string _aliasCc = "cc";

    private const string _aliasCl = "cl";

    /// <summary>
    /// Alias of the class subquery: the template aggregates its HasChildren column, and the join
    /// matches its ClassId against the children table.
    /// </summary>
    private const string _aliasClassFolders = "ClassFolders";

    #endregion Aliases

    #region Query casing members

    /// <summary>
    /// The complex form reads from the hierarchy link group and joins the main group to it, while
    /// the simple form reads the main group directly; both end in the same recursive range query.
    /// </summary>
    internal static SelectQueryBuilder BuildHasChildsQuery(ReferenceChildObjectsInfo childObjectsInfo, ParameterGroup mainGroup)
    {
      ArgumentsValidator.ThrowIfParameterGroupIsNull(mainGroup);

      if (childObjectsInfo == null)
        throw new ArgumentNullException(nameof(childObjectsInfo));

      // A group without hierarchy has no parents to report, so null is returned and no tags are
      // set.
      if (mainGroup.HierarchyType == ParameterGroupHierarchyType.None)
        return null;

      SelectQueryBuilder queryHasChildren = mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex ?
        BuildComplexHasChildsQuery(childObjectsInfo, mainGroup) :
        BuildSimpleHasChildsQuery(childObjectsInfo, mainGroup);

      // Tags go on the outer recursive query, not on the inner template.
      SetHasChildsQueryTags(queryHasChildren, mainGroup);

      return queryHasChildren;
    }

    /// <summary>
    /// Добавляет или заменяет условие where для TermBlockItem если он уже существует,
    /// чтобы проверить только ID указанных объектов, если не keepTerms(по объектам в настоящий момент
    /// удаляется всё из TermBlock терминалы с объектами)
    /// </summary>
    internal static void AddOrReplaceObjectIdTerms(ParameterGroup parameterGroup, SelectQueryBuilder query, IReadOnlyCollection<int> objectIDs, bool keepTerms = false)
    {
      ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
      ArgumentsValidator.ThrowIfQueryIsNull(query);

      // Precondition: the query must come from BuildHasChildsQuery, because the block is looked up
      // in the first query of its recursive union, which is the template where the named block was
      // added.
      var objectIdsBlock = ((SelectQueryBuilder)query.RecursiveQuery.RecursiveUnion.First()).Where.Find(ChildObjectsCacheDbReader.TermBlockObjects) as TermBlock;
      if (objectIdsBlock != null)
      {
        // Without keepTerms the previous segment's ids are cleared and the block reverts to AND;
        // with keepTerms the old terms stay and the new one is ORed with them, widening the
        // filter.
        if (!keepTerms)
        {
          objectIdsBlock.LogicalOperator = LogicalOperatorType.And;
          objectIdsBlock.Clear();
        }
        else
        {
          objectIdsBlock.LogicalOperator = LogicalOperatorType.Or;
        }
      }
      else
      {
        // When the union holds no such block, a fresh inversed block is added to the outer query's
        // where instead.
        objectIdsBlock = query.Where.AddBlockInversed(ChildObjectsCacheDbReader.TermBlockObjects);
      }

      // With null or empty ids the block is left as it is (cleared unless keepTerms), and no id
      // term is added.
      if (objectIDs.IsNullOrEmpty())
        return;

      // Simple hierarchies filter on the children alias and the others on the childlinks alias,
      // matching the table each template reads from.
      var objectIDField = parameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple ? "children" : "childlinks";
      // Ids of zero or less are dropped; for example 0, 12, 15 produces a one-of term on ParentId
      // with 12 and 15.
      objectIdsBlock.AddOneOfTerm(query.Field(objectIDField, SystemFields.ParentId), objectIDs.Where(id =>  id > 0));
    }

    #endregion Query casing members

    #region Query casing help members

    /// <summary>
    /// Добавление термов в деревянную структуру.
    /// </summary>
    private static void AddComplexHierarchyChildTerms(ReferenceChildObjectsInfo childObjectsInfo, ParameterGroup mainGroup, SelectQueryBuilder query)
    {
      if (childObjectsInfo == null)
        throw new ArgumentNullException(nameof(childObjectsInfo));

      ArgumentsValidator.ThrowIfParameterGroupIsNull(mainGroup);
      ArgumentsValidator.ThrowIfQueryIsNull(query);

      // loadDeleted stays true only when the group has no recycle bin and DeletedLoadSettings is
      // NotLoad; either other condition turns it off.
      var loadDeleted = true;

      if (mainGroup.SupportsRecycleBin)
        loadDeleted = false;

      if (childObjectsInfo.DeletedLoadSettings != DeletedLoadSettings.NotLoad) //как-то явно задано, что загружать
        loadDeleted = false;

      // Desktop terms always get a deleted flag of true here, whatever loadDeleted is, and
      // loadDeleted is passed only to the hierarchy terms on childlinks.
      ReferenceTermsBuilder.AddDesktopTerms(childObjectsInfo.ParameterGroups, mainGroup, "children", query.Where, childObjectsInfo.ClientViewId, childObjectsInfo.LoadSettings, false, false, true);
      ReferenceTermsBuilder.AddHierarchyTerms(childObjectsInfo.ParameterGroups, mainGroup, query.Where, childObjectsInfo.LoadSettings, childObjectsInfo.ClientViewId, "childlinks", loadDeleted);
    }

    /// <summary>
    /// Добавление термов в плоской структуре.
    /// </summary>
    private static void AddSimlpeHierarchyChildTerms(ReferenceChildObjectsInfo childObjectsInfo, ParameterGroup mainGroup, SelectQueryBuilder query)
    {
      if (childObjectsInfo == null)
        throw new ArgumentNullException(nameof(childObjectsInfo));

      ArgumentsValidator.ThrowIfParameterGroupIsNull(mainGroup);
      ArgumentsValidator.ThrowIfQueryIsNull(query);

      bool loadDeleted = false;

      if (mainGroup.SupportsRecycleBin)
      {
        // loadDeleted becomes true only when the group supports a recycle bin and
        // DeletedLoadSettings is anything other than NotLoad.
        loadDeleted = childObjectsInfo.DeletedLoadSettings != DeletedLoadSettings.NotLoad;
      }

      ReferenceTermsBuilder.AddDesktopTerms(childObjectsInfo.ParameterGroups, mainGroup, "children", query.Where, childObjectsInfo.ClientViewId, childObjectsInfo.LoadSettings, false, false, loadDeleted);
      // Owner terms apply to the same children alias as the desktop terms, since the simple query
      // has no separate link table.
      ReferenceTermsBuilder.AddOwnerTerms(mainGroup, "children", query.Where, childObjectsInfo.LoadSettings);
    }

    /// <summary>
    /// Сборка запроса для загрузки hasChild с учетом деревянной структуры справочника
    /// </summary>
    private static SelectQueryBuilder BuildComplexHasChildsQuery(ReferenceChildObjectsInfo childObjectsInfo, ParameterGroup mainGroup)
    {
      // The main group's hierarchy link group is required; without one the complex query cannot be
      // built and an exception is thrown.
      var hierarchyGroup = childObjectsInfo.ParameterGroups.GetHierarchyGroup(mainGroup.Key.Id, false) ?? throw new InvalidOperationException("GetHierarchyGroup");

      var queryHasChildren = CreateHasChildrenQueryTemplate(childObjectsInfo.Database, hierarchyGroup, "childlinks");

      // The hierarchy join must come before the class join, because the class join matches on the
      // children alias that this join introduces.
      AddHierarchyJoin(queryHasChildren, mainGroup);
      AddHasChildrenJoin(queryHasChildren, mainGroup);
      AddComplexHierarchyChildTerms(childObjectsInfo, mainGroup, queryHasChildren);

      return BuildRecursiveHasChildsQuery(childObjectsInfo.Database, queryHasChildren);
    }

    /// <summary>
    /// Сборка запроса для загрузки hasChild без учёта деревянной структуры
    /// </summary>
    private static SelectQueryBuilder BuildSimpleHasChildsQuery(ReferenceChildObjectsInfo childObjectsInfo, ParameterGroup mainGroup)
    {
      // Here the main group itself is aliased children, so the class join can use it directly
      // without a hierarchy join.
      var queryHasChildren = CreateHasChildrenQueryTemplate(childObjectsInfo.Database, mainGroup, "children");

      AddHasChildrenJoin(queryHasChildren, mainGroup);
      AddSimlpeHierarchyChildTerms(childObjectsInfo, mainGroup, queryHasChildren);

      return BuildRecursiveHasChildsQuery(childObjectsInfo.Database, queryHasChildren);
    }

    /// <summary>
    /// Collapses per-parent rows into ranges by subtracting each ParentId's row number, which stays
    /// constant along a run of consecutive ids. If the row number follows ParentId order, ids 5, 6,
    /// 7, 10 numbered 1 to 4 give 4, 4, 4, 6, so the grouped query returns ranges 5–7 and 10–10,
    /// each with its HasChildren value.
    /// </summary>
    private static SelectQueryBuilder BuildRecursiveHasChildsQuery(DatabaseGateway database, SelectQueryBuilder hasChildrenQuery)
    {
      var systemFunctions = database.SystemFunctions;
      var naming = database.Naming;
      string recursiveTableName = naming.GetFieldName(ChildObjectsCacheDbReader.AllChildInfoCteName);
      string idField = naming.GetFieldName(SystemFields.ParentId);
      string idFieldAlias = "(" + idField + " - " + systemFunctions.RowNumber(idField) + ")";

      // The middle query reads the CTE and adds the difference column that identifies each run.
      var queryHasChildrenGroups = SelectQueryBuilder.Create(recursiveTableName, database)
        .AddField(SystemFields.ParentId)
        .AddField(ChildObjectsCacheDbReader.HasChildrenColumnName)
        .AddValueField(idFieldAlias, ChildObjectsCacheDbReader.ParentIdGroupColumnName, false);

      // The outer query groups by run and HasChildren and returns min id, max id and HasChildren
      // in that column order, sorted by range start, which is the shape the cache reader consumes
      // by ordinal.
      var queryHasChildrenRecursive = SelectQueryBuilder.Create(queryHasChildrenGroups, recursiveTableName, database, false)
        .AddValueField(systemFunctions.Min(idField), ChildObjectsCacheDbReader.ParentIdMinColumnName, false)
        .AddValueField(systemFunctions.Max(idField), ChildObjectsCacheDbReader.ParentIdMaxColumnName, false)
        .AddField(ChildObjectsCacheDbReader.HasChildrenColumnName)
        .AddGroup(naming.GetFieldName(ChildObjectsCacheDbReader.ParentIdGroupColumnName))
        .AddGroup(naming.GetFieldName(ChildObjectsCacheDbReader.HasChildrenColumnName))
        .AddOrder(ChildObjectsCacheDbReader.ParentIdMinColumnName);
      // The CTE exposes ParentId and HasChildren, and the template is the one union member added
      // here, which is why AddOrReplaceObjectIdTerms looks it up with First.
      queryHasChildrenRecursive.CreateRecursiveQuery(recursiveTableName)
        .AddField(idField)
        .AddField(naming.GetFieldName(ChildObjectsCacheDbReader.HasChildrenColumnName))
        .RecursiveUnion.AddSelectQuery(hasChildrenQuery, true);

      return queryHasChildrenRecursive;
    }

    /// <summary>
    /// The template groups by ParentId and takes the maximum HasChildren over the joined class
    /// rows, so a parent gets the higher flag value when any of its rows has it.
    /// </summary>
    private static SelectQueryBuilder CreateHasChildrenQueryTemplate(DatabaseGateway database, ParameterGroup group, string tableAlias)
    {
      var queryHasChildren = SelectQueryBuilder.Create(group, tableAlias, database).WithNoLock();
      queryHasChildren
        .AddField(queryHasChildren.Field(tableAlias, SystemFields.ParentId))
        .AddField(string.Empty, database.SystemFunctions.Max(queryHasChildren.Field(_aliasClassFolders, ChildObjectsCacheDbReader.HasChildrenColumnName)), ChildObjectsCacheDbReader.HasChildrenColumnName)
        .AddGroup(queryHasChildren.Field(tableAlias, SystemFields.ParentId));

      // This empty named block is the placeholder that AddOrReplaceObjectIdTerms later fills with
      // id filters.
      queryHasChildren.Where.AddBlock(LogicalOperatorType.And, ChildObjectsCacheDbReader.TermBlockObjects);
      return queryHasChildren;
    }

    /// <summary>
    /// Добавление Join для связок отношений "Материнские узлы - дочерние узлы"
    /// </summary>
    private static void AddHierarchyJoin(SelectQueryBuilder queryHasChildren, ParameterGroup mainGroup)
    {
      // Joins each hierarchy link to its child object by Id; the left outer join keeps links whose
      // child row is missing.
      queryHasChildren
        .AddJoin(mainGroup, "children", JoinType.LeftOuter)
        .On.AddTerm("children", SystemFields.Id, _equal, "childlinks", SystemFields.Id);
    }

    /// <summary>
    /// Добавление Join для связок классов
    /// </summary>
    private static void AddHasChildrenJoin(SelectQueryBuilder queryHasChildren, ParameterGroup mainGroup)
    {
      // A class with no ClassChildren row gets 1 and a class with at least one gets 2, so the
      // template's maximum is 2 whenever any child's class has subclasses.
      string hasChildrenCondition = "(CASE WHEN (" + queryHasChildren.Database.Naming.GetFieldName(_aliasCc, Fields.ClassChildren.ClassID.EnumToString()) + " IS NULL) THEN 1 ELSE 2 END)";

      var queryClassHasChildren = SelectQueryBuilder.Create<SystemTables>(SystemTables.Classes, _aliasCl, queryHasChildren.Database)
        .AddField(_aliasCl, Fields.Classes.PK, SystemFields.ClassId.EnumToString())
        .AddField(queryHasChildren.Database.Naming.GetFieldName(string.Empty, hasChildrenCondition, ChildObjectsCacheDbReader.HasChildrenColumnName))
        .WithTerm(queryHasChildren.Field(_aliasCl, Fields.Classes.GroupID), _equal, mainGroup.Key.Id, LogicalOperatorType.And);
      // Distinct collapses the repeated rows the ClassChildren join yields for a class with
      // several subclasses, leaving one row per class and flag.
      queryClassHasChildren.Distinct = true;
      // The left join keeps every class of the group, with no ClassChildren row for a class that
      // has no child classes.
      queryClassHasChildren.AddJoin(SystemTables.ClassChildren, _aliasCc, JoinType.LeftOuter)
        .On.AddTerm(queryHasChildren.Field(_aliasCc, Fields.ClassChildren.ClassID), _equal, queryHasChildren.Field(_aliasCl, Fields.Classes.PK));

      // The right outer join keeps every class row of the group even when no child object matches
      // its ClassId; such rows carry a null ParentId.
      queryHasChildren
        .AddJoinQuery(queryClassHasChildren, _aliasClassFolders, JoinType.RightOuter)
        .On.AddTerm(queryHasChildren.Field(_aliasClassFolders, SystemFields.ClassId), _equal, queryHasChildren.Field("children", SystemFields.ClassId));
    }

    /// <summary>
    /// Stores the main group's class, desktop and hierarchy settings as context items on the
    /// finished query.
    /// </summary>
    private static void SetHasChildsQueryTags(SelectQueryBuilder queryHasChildren, ParameterGroup mainGroup)
    {
      queryHasChildren
        .SetContextItem("SupportsClasses", mainGroup.SupportsClasses)
        .SetContextItem("SupportsDesktop", mainGroup.SupportsDesktop)
        .SetContextItem("HierarchyType", mainGroup.HierarchyType);
    }

    #endregion Query casing help members
  }
}

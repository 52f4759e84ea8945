/*
 * Builds shared parts of SQL select queries for reference data readers. These parts are joins from
 * a parameter group to its digital structure hierarchy table, joins to reference and hierarchy
 * groups, and filter terms for null, default-value and mask searches. Digital structure links go
 * through CreateDigitalStructureHierarchyJoin, which first offers the link to
 * TryAddDigitalStructureHierarchyAsTerm and adds a real join only when that declines. Callers
 * check the query's JoinsMapping by alias before adding, so an existing join is reused rather than
 * repeated. Appendix terms for digital structure joins collect in one dictionary kept in the query
 * context, so all calls sharing that context add to it.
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

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Holds no state of its own. All shared state lives in the query builder's joins mapping and
    /// in the search context passed in.
    /// </summary>
    internal static class CommonQueriesBuilder
    {
        #region AddDigitalStructureHierarchyJoin
        /// <summary>
        /// Returns the digital structure join for the master group, or null when the group has no
        /// digital structure name. It also returns null when the link was written as a term instead
        /// of a join. An existing join registered under the computed alias is returned as is.
        /// </summary>
        public static Join AddDigitalStructureHierarchyJoin(this SelectQueryBuilder query, SearchFieldParameterContext context,
            ParameterGroup masterGroup, string joinToAlias, bool addAppendixTerm = true, string joinToField = null)
        {
            var term = context.Term;
            // Only terms whose first operand is a search field are supported. Any other operand
            // type throws with that type's name.
            if (!(term.First is SearchField))
            {
                throw new NotSupportedException(term.First.GetType().ToString());
            }

            var ids = masterGroup.Key.Id;
            var reader = context.Owner;
            var dsName = reader.GetDigitalStructureName(ids);
            if (string.IsNullOrEmpty(dsName))
            {
                return null;
            }

            // For reference groups with a complex hierarchy, the alias is built from the hierarchy
            // group looked up by the same id. Otherwise it is built from the master group itself.
            // The context's OutAlias is prefixed in both cases.
            var hierGroup = masterGroup.GroupType == ParameterGroupType.Reference && masterGroup.HierarchyType == ParameterGroupHierarchyType.Complex
                ? reader.GroupsGateway.GetHierarchyGroup(ids)
                : masterGroup;
            var dsJoinAlias = context.OutAlias + AliasBuilder.BuildForDigitalStructure(hierGroup);
            var dsJoin = query.JoinsMapping.FindJoin(dsJoinAlias)?.Join;
            if (dsJoin == null)
            {
                // joinToAlias becomes the source alias of the new link and joinToField its source
                // field name. The target field name is left to the callee's defaults. The join is
                // recorded in JoinsMapping so the lookup above finds it next time.
                dsJoin = CreateDigitalStructureHierarchyJoin(query, masterGroup, joinToAlias, context, dsName, dsJoinAlias, joinToField, addAppendixTerm: addAppendixTerm, addToJoinsMapping: true);
            }
            // The alias is recorded even when dsJoin is null because the link was added as a term,
            // so later steps can still refer to it.
            context.JoinedDigitalStructureHierarchyAlias = dsJoinAlias;
            return dsJoin;
        }
        /// <summary>
        /// Returns null in three cases: no digital structure name can be resolved (none given and
        /// no context, or the reader has none), or the link was added as a term. Otherwise it adds
        /// a join of the given type whose ON clause equates the source field with the digital
        /// structure field.
        /// </summary>
        public static Join CreateDigitalStructureHierarchyJoin(this SelectQueryBuilder query, ParameterGroup parameterGroup, string joinFromAlias,
            SearchFieldParameterContext context = null, string digitalStructureName = null, string digitalStructureAlias = null,
            string joinFromFieldName = null, string joinToFieldName = null, bool addAppendixTerm = true, bool addToJoinsMapping = false,
            RecursiveSearchType? recursiveSearchType = null, JoinType joinType = JoinType.LeftOuter)
        {
            var gateway = query.Database;
            var reader = context?.Owner;
            var ids = parameterGroup.Key.Id;
            if (string.IsNullOrEmpty(digitalStructureName))
            {
                if (context == null)
                {
                    return null;
                }
                digitalStructureName = reader?.GetDigitalStructureName(ids);
                if (string.IsNullOrEmpty(digitalStructureName))
                {
                    return null;
                }
            }
            // Without an explicit alias, the table name itself is used as the alias.
            digitalStructureAlias ??= digitalStructureName;
            // Hierarchy references link on the hierarchy link id: the source
            // Hier_s_HierarchyLinkID goes to the target Ref_s_HierarchyLinkID. All other groups
            // link source Ref_s_ObjectID to target Ref_s_ObjectID. Explicit field names override
            // both defaults.
            var isHierarchyReference = parameterGroup.HierarchyType == ParameterGroupHierarchyType.Complex ||
                                       parameterGroup.GroupType == ParameterGroupType.HierarchyTable;
            var fromFieldName = joinFromFieldName ?? (isHierarchyReference ? SystemFields.Hier_s_HierarchyLinkID : SystemFields.Ref_s_ObjectID).EnumToString();
            var toFieldName = joinToFieldName ?? (isHierarchyReference ? "Ref_s_HierarchyLinkID" : "Ref_s_ObjectID");
            // For groups that are not complex, not hierarchy tables and not object instances, the
            // link becomes a subquery term and no join is created. This is why callers must accept
            // a null result.
            var handled = TryAddDigitalStructureHierarchyAsTerm(query, parameterGroup, digitalStructureName!, digitalStructureAlias, toFieldName, joinFromAlias, fromFieldName);
            if (handled)
            {
                return null;
            }

            var join = query.AddJoin(digitalStructureName, digitalStructureAlias, joinType);
            join.On.AddTermEquals(joinFromAlias, fromFieldName, digitalStructureAlias, toFieldName);
            if (addToJoinsMapping)
            {
                query.TryAddJoinMapping(join, digitalStructureName!, joinFromAlias);
            }
            // Appendix terms need the search context, so a call without context, or with
            // addAppendixTerm false, stops once the join is in place.
            if (context == null || !addAppendixTerm)
            {
                return join;
            }

            var sqlQueryContext = context.Args;
            // The dictionary is created on first use and stored back into the context. Later calls
            // with the same Args then add to the same collection instead of replacing it.
            var tempDsTerms = sqlQueryContext.GetFromContext(QueryContextKeys.DigitalStructureAppendixTerms) as Dictionary<ulong, TermBlock>;
            if (tempDsTerms == null)
            {
                tempDsTerms = new Dictionary<ulong, TermBlock>();
                sqlQueryContext.PutToContext(QueryContextKeys.DigitalStructureAppendixTerms, tempDsTerms);
            }

            // Each appendix entry is an OR block that starts with the condition that the joined
            // digital structure row has a Ref_s_ObjectID other than 0.
            var tempDsTerm = new TermBlock(query, LogicalOperatorType.Or);
            var term = tempDsTerm.AddTerm(query.Field(digitalStructureAlias, "Ref_s_ObjectID"), OperationType.NotEqual, 0);
            ulong key;
            // Without a recursive search type, the key is a hash of the parameter path from index
            // 0 up to the current group index. Dictionary.Add throws on a repeated key, so each
            // path may be added only once per context.
            if (!recursiveSearchType.HasValue)
            {
                key = context.Field.GetHashOfPathToParameter(0, context.CurrentGroupIndex);
            }
            else
            {
                // With a recursive search type, the key is the current entry count. For example,
                // with two entries already stored the key is 2 and the block is named "<type>_2".
                // Each added entry raises the count for the next call.
                key = (ulong)tempDsTerms.Count;
                term.BlockName = $"{recursiveSearchType.EnumToString()}_{key}";
            }

            var lastLinkAlias = context.LastLinkAlias;
            // This applies to a negative filter without the all quantifier whose previous alias is
            // the last link alias. The block then also accepts a null Ref_s_ObjectID, so rows with
            // no digital structure match through this left-outer join still pass.
            if (!string.IsNullOrEmpty(lastLinkAlias) && string.Equals(context.PrevAlias, lastLinkAlias) && context.IsFilterNegativeOperation && !context.UseAllQuantifier)
            {
                tempDsTerm.AddTerm(query.Field(digitalStructureAlias, "Ref_s_ObjectID"), OperationType.Is, gateway.ValuesManager.NullValueString);
            }
            tempDsTerms.Add(key, tempDsTerm);
            return join;
        }
        #endregion AddDigitalStructureHierarchyJoin

        /// <summary>
        /// Adds the digital structure and hierarchy group joins a reader needs for its main group.
        /// It reports the hierarchy group and aliases through the out parameters. These stay null
        /// (hierarchyGroup is null!) when the matching joins do not apply.
        /// </summary>
        public static void AddBasicJoins(this SelectQueryBuilder query, BaseReferenceDataReader reader, ParameterGroup mainGroup, string mainGroupAlias, bool withDigitalStructure,
            string? digitalStructureCteCopyName,
            out ParameterGroup hierarchyGroup, out string? hierarchyGroupAlias, out string? digitalStructureAlias)
        {
            hierarchyGroup = null!;
            hierarchyGroupAlias = null;
            digitalStructureAlias = null;

            var ids = mainGroup.Key.Id;
            var dsName = reader.GetDigitalStructureName(ids);
            var isHierarchyParameterGroup = mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex ||
                                 mainGroup.GroupType == ParameterGroupType.HierarchyTable;
            var isHierarchyReference = isHierarchyParameterGroup;
            string objectIdField;
            if (withDigitalStructure && !string.IsNullOrEmpty(dsName))
            {
                // The hierarchy reference flag stays true only if the group's digital structure
                // CTE context contains Ref_s_HierarchyLinkID. A missing CTE query compares as not
                // true, so the flag becomes false.
                isHierarchyReference &= reader.GetDigitalStructureCteQuery(ids)?.Context.ContainsKey(SystemFields.Ref_s_HierarchyLinkID.EnumToString()) == true;
                // With a copy name, the table becomes "DSH_" plus the copy name, and a copy of the
                // CTE is added to the parent query. The parent must be a SelectQueryBuilder,
                // otherwise this throws. The alias then comes from the copy name instead of the
                // main group alias.
                if (!string.IsNullOrEmpty(digitalStructureCteCopyName))
                {
                    dsName = "DSH_" + digitalStructureCteCopyName;
                    if (query.ParentQuery is not SelectQueryBuilder mainQuery)
                        throw new InvalidOperationException(nameof(query.ParentQuery));

                    AddDigitalStructureCteQueryWithCopy(reader, dsName, ids, mainQuery);

                    digitalStructureAlias = AliasBuilder.BuildForDigitalStructure(digitalStructureCteCopyName);
                }
                else
                {
                    digitalStructureAlias = AliasBuilder.BuildForDigitalStructure(mainGroupAlias);
                }

                if (query.JoinsMapping.FindJoin(digitalStructureAlias) == null)
                {
                    // The context is null here, so no appendix term is added and the given dsName
                    // is used as is. Hierarchy groups get a left outer join; others would get an
                    // inner join, which would drop main rows with no digital structure row.
                    query.CreateDigitalStructureHierarchyJoin(mainGroup, mainGroupAlias, null, dsName, digitalStructureAlias, reader.Field(SystemFields.Ref_s_ObjectID), reader.Field("Ref_s_ObjectID"), addToJoinsMapping: true, 
                        joinType: isHierarchyParameterGroup ? JoinType.LeftOuter : JoinType.Inner);
                }

                // Rows are later matched on the digital structure's hierarchy link id only for a
                // hierarchy group whose CTE carries that column. Otherwise they are matched on its
                // Ref_s_ObjectID, or on the main group's Id when there is no digital structure.
                objectIdField = reader.Field(digitalStructureAlias, isHierarchyParameterGroup && isHierarchyReference ? "Ref_s_HierarchyLinkID" : "Ref_s_ObjectID");
            }
            else
            {
                objectIdField = reader.Field(mainGroupAlias, SystemFields.Id);
            }

            if (isHierarchyParameterGroup)
            {
                hierarchyGroup = reader.GroupsGateway.GetHierarchyGroup(ids);
                hierarchyGroupAlias = BuildHierarchyGroupBasicAlias(reader, mainGroup, mainGroupAlias);
                if (query.JoinsMapping.FindJoin(hierarchyGroupAlias) == null)
                {
                    // The hierarchy group is joined on Hier_s_HierarchyLinkID when the object id
                    // field above is a hierarchy link id, and otherwise on ObjectId. The two sides
                    // of the ON clause therefore compare the same kind of key.
                    var field = withDigitalStructure && !string.IsNullOrEmpty(dsName) && isHierarchyReference
                        ? SystemFields.Hier_s_HierarchyLinkID
                        : SystemFields.ObjectId;
                    AddJoinWithHierarchyGroup(mainGroup, hierarchyGroupAlias, query, reader, mainGroupAlias,
                        hierarchyGroup, objectIdField, reader.Field(hierarchyGroupAlias, field), true);
                }
            }
        }

        /// <summary>
        /// Returns the main group alias, or the reader's alias for the main group, followed by the
        /// hierarchy group's alias. Groups whose hierarchy type is not Complex get an empty string,
        /// including hierarchy-table groups that AddBasicJoins also treats as hierarchies.
        /// </summary>
        public static string BuildHierarchyGroupBasicAlias(BaseReferenceDataReader reader, ParameterGroup mainGroup, string? mainGroupAlias = null)
        {
            if (mainGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
            {
                return string.Empty;
            }

            var hierGroup = reader.GroupsGateway.GetHierarchyGroup(mainGroup.Key.Id);
            return (mainGroupAlias ?? reader.Alias(mainGroup)) + reader.Alias(hierGroup);
        }


        #region AddJoinWith****

        /// <summary>
        /// Context overload that uses the context's owning reader for the join and its terms.
        /// </summary>
        public static Join AddJoinWithReference(ParameterGroup referenceGroup, string joinAlias,
            SelectQueryBuilder query, SearchFieldParameterContext context, string? referenceGroupAlias = null,
            string? joinFromFieldFullName = null,
            string? joinToFieldFullName = null, bool addTerms = true, JoinType joinType = JoinType.Inner)
        {
            return AddJoinWithReference(referenceGroup, joinAlias, query, context.Owner, referenceGroupAlias,
                joinFromFieldFullName,
                joinToFieldFullName, addTerms, joinType);
        }

        /// <summary>
        /// Joins the reference group, then by default puts the reader's terms for that group into
        /// the join's ON block rather than the WHERE clause.
        /// </summary>
        private static Join AddJoinWithReference(ParameterGroup referenceGroup, string joinAlias, SelectQueryBuilder query,
            BaseReferenceDataReader reader, string? referenceGroupAlias, string? joinFromFieldFullName,
            string? joinToFieldFullName, bool addTerms, JoinType joinType = JoinType.Inner)
        {
            var join = AddJoinWithParameterGroup(referenceGroup, joinAlias, query, referenceGroupAlias, joinFromFieldFullName,
                joinToFieldFullName, joinType);

            if (addTerms)
            {
                reader.AddTerms(referenceGroup, joinAlias, null, join.On);
            }

            return join;
        }

        /// <summary>
        /// Adds the hierarchy group join through the reader overload. When withDigitalStructure is
        /// set, it also adds the reference group's digital structure join if the group has one and
        /// its alias is not already mapped.
        /// </summary>
        public static Join AddJoinWithHierarchyGroup(ParameterGroup referenceGroup, string joinAlias,
            SelectQueryBuilder query, SearchFieldParameterContext context, string? referenceGroupAlias = null,
            ParameterGroup? hierarchyGroup = null, string? joinFromFieldFullName = null, string? joinToFieldFullName = null,
            bool addTerms = true, bool withDigitalStructure = false, JoinType joinType = JoinType.LeftOuter)
        {
            var reader = context.Owner;
            var join = AddJoinWithHierarchyGroup(referenceGroup, joinAlias, query, reader, referenceGroupAlias, hierarchyGroup,
                joinFromFieldFullName, joinToFieldFullName, addTerms, joinType);
            if (!withDigitalStructure)
                return join;

            var hierarchyGroupDsName = reader.GetDigitalStructureName(referenceGroup.Key.Id);
            if (!string.IsNullOrEmpty(hierarchyGroupDsName))
            {
                var dsAlias = AliasBuilder.BuildForDigitalStructure(referenceGroup);
                if (query.JoinsMapping.FindJoin(dsAlias) == null)
                {
                    query.AddDigitalStructureHierarchyJoin(context, referenceGroup, joinAlias);
                }
            }
            return join;
        }

        /// <summary>
        /// A hierarchy group not supplied is looked up from the reference group's id. Extra ON
        /// terms come from ComplexHierarchyReferenceGateway, using the reader's LoadDeleted and
        /// ProductStructureId settings.
        /// </summary>
        public static Join AddJoinWithHierarchyGroup(ParameterGroup referenceGroup, string joinAlias, SelectQueryBuilder query,
            BaseReferenceDataReader reader, string? referenceGroupAlias = null, ParameterGroup? hierarchyGroup = null,
            string? joinFromFieldFullName = null, string? joinToFieldFullName = null, bool addTerms = true, JoinType joinType = JoinType.LeftOuter)
        {
            var settings = reader.Settings;
            hierarchyGroup ??= reader.GroupsGateway.GetHierarchyGroup(referenceGroup.Key.Id);

            var join = AddJoinWithParameterGroup(hierarchyGroup, joinAlias, query, referenceGroupAlias, joinFromFieldFullName,
                joinToFieldFullName,
                joinType);
            if (addTerms)
            {
                var complexGateway = new ComplexHierarchyReferenceGateway(reader, referenceGroup, hierarchyGroup);
                complexGateway.AddAdditionalTerms(join.On, joinAlias,
                    settings.LoadDeleted, settings.ProductStructureId);
            }

            return join;
        }

        /// <summary>
        /// Either an alias or a full source field name is required. The ON clause equates the
        /// target field, by default joinAlias.Ref_s_ObjectID, with the source field, by default
        /// parameterGroupAlias.Ref_s_ObjectID.
        /// </summary>
        private static Join AddJoinWithParameterGroup(ParameterGroup parameterGroup, string joinAlias,
            SelectQueryBuilder query,
            string? parameterGroupAlias, string? joinFromFieldFullName, string? joinToFieldFullName,
            JoinType joinType = JoinType.LeftOuter)
        {
            if (parameterGroupAlias == null && string.IsNullOrEmpty(joinFromFieldFullName))
            {
                throw new ArgumentNullException($"{nameof(parameterGroupAlias)}, {nameof(joinFromFieldFullName)}");
            }

            var join = query.AddJoin(parameterGroup, joinAlias, joinType).JoinWithNoLock();
            join.On.AddTerm(joinToFieldFullName ?? query.Field(joinAlias, SystemFields.Ref_s_ObjectID), OperationType.Equal,
                joinFromFieldFullName ?? query.Field(parameterGroupAlias, SystemFields.Ref_s_ObjectID));

            // Joins mapping is switched on with the query's table alias before recording.
            // Afterwards, every join added here can be found by the callers' FindJoin checks.
            if (query.JoinsMapping == null)
            {
                query.EnableJoinsMapping(query.TableAlias);
            }
            query.TryAddJoinMapping(join, parameterGroup, parameterGroupAlias);

            return join;
        }
        #endregion AddJoinWith****

        /// <summary>
        /// Sets the selected columns of the filtered-objects query and its optional CTE. The CTE
        /// names Ref_s_PK and Ref_s_ObjectID in the same order as the select's fields, and
        /// Hier_s_PK is added as a third when filtering by hierarchy group.
        /// </summary>
        public static void SetFieldsForQuery(CTEQueryBuilder? filteredObjectsCteQuery,
            SelectQueryBuilder filteredObjectQuery, string? mainGroupAlias,
            string? hierarchyGroupAlias = null,
            bool isFilterByHierarchyGroup = false)
        {
            filteredObjectsCteQuery?.AddField("Ref_s_PK")
                .AddField("Ref_s_ObjectID");

            filteredObjectQuery.AddField(mainGroupAlias, SystemFields.Ref_s_PK)
                .AddField(mainGroupAlias, SystemFields.Ref_s_ObjectID);

            if (isFilterByHierarchyGroup)
            {
                filteredObjectsCteQuery?.AddField("Hier_s_PK");

                if (hierarchyGroupAlias != null)
                {
                    filteredObjectQuery.AddField(hierarchyGroupAlias, SystemFields.Ref_s_PK);
                }
                else
                {
                    // Without a hierarchy alias, a NULL literal named Ref_s_PK is selected. The
                    // select keeps as many fields as the CTE names columns.
                    filteredObjectQuery.AddValueField(filteredObjectQuery.Database.ValuesManager.NullValueString,
                        SystemFields.Ref_s_PK.EnumToString(), false);
                }
            }
        }

        /// <summary>
        /// With a digital structure, it selects Ref_s_ObjectID from that table aliased by its own
        /// name. Otherwise it selects from the hierarchy group with NOLOCK, restricted by the
        /// reader's hierarchy terms for the main group.
        /// </summary>
        public static SelectQueryBuilder CreateAllHierarchyObjectIdsQuery(BaseReferenceDataReader reader,
            ParameterGroup mainGroup,
            ParameterGroup hierarchyGroup, string mainGroupAlias, string hierarchyGroupAlias)
        {
            var gateway = reader.Database;
            var digitalStructureName = reader.GetDigitalStructureName(mainGroup.Key.Id);
            SelectQueryBuilder allHierarchyObjectIdsQuery;
            if (!string.IsNullOrEmpty(digitalStructureName))
            {
                allHierarchyObjectIdsQuery = SelectQueryBuilder.Create(digitalStructureName, digitalStructureName, gateway)
                    .AddField("Ref_s_ObjectID");
            }
            else
            {
                allHierarchyObjectIdsQuery = SelectQueryBuilder.Create(hierarchyGroup, hierarchyGroupAlias, gateway)
                                                               .WithNoLock()
                                                               .AddField(hierarchyGroupAlias, SystemFields.Ref_s_ObjectID,
                                                                    "Ref_s_ObjectID");

                reader.AddHierarchyTerms(mainGroup, allHierarchyObjectIdsQuery.Where, hierarchyGroupAlias);
            }
            return allHierarchyObjectIdsQuery;
        }

        #region AddDigitalStructureHierarchyAsInTerm
        /// <summary>
        /// Returns true, after ensuring the subquery term exists, for groups not needing a real
        /// join (see AddDistinctForDigitalStructureHierarchy). Returns false for complex hierarchy,
        /// hierarchy table and object instance groups, so the caller builds a join.
        /// </summary>
        private static bool TryAddDigitalStructureHierarchyAsTerm(SelectQueryBuilder query, ParameterGroup parameterGroup, string digitalStructureName, string digitalStructureAlias, string digitalStructureField, string sourceAlias, string sourceField)
        {
            var handled = !AddDistinctForDigitalStructureHierarchy(parameterGroup);
            if (handled)
            {
                var gateway = query.Database;
                TermBlock sourceBlock;
                // The source alias is compared without parentheses and ignoring case. The query's
                // own table places the term in WHERE; any other alias places it in that join's ON
                // block. An unknown alias throws.
                var sourceTableName = sourceAlias.RemoveParentheses();
                if (string.Equals(query.TableAlias, sourceTableName, StringComparison.OrdinalIgnoreCase))
                {
                    sourceBlock = query.Where;
                }
                else
                {
                    var sourceJoin = query.GetJoin(sourceTableName);
                    if (sourceJoin == null) throw new InvalidOperationException(sourceTableName);
                    sourceBlock = sourceJoin.On;
                }

                // The block is named after the digital structure alias, so a second call for the
                // same alias finds it and adds nothing.
                if (sourceBlock.Find(digitalStructureAlias) == null)
                {
                    // The subquery selects the constant 1 from the digital structure table where
                    // the source field equals the digital structure field, so it correlates with
                    // the outer row.
                    var termQuery = SelectQueryBuilder.Create(digitalStructureName, digitalStructureAlias, gateway).AddValueField(1).WithTerm(sourceAlias, sourceField,
                        OperationType.Equal, digitalStructureAlias, digitalStructureField);
                    sourceBlock.AddBlock(LogicalOperatorType.And, digitalStructureAlias).AddOneOfExistsTerm(termQuery);
                }
            }
            return handled;
        }

        /// <summary>
        /// True for groups that are complex hierarchies, hierarchy tables or object instances.
        /// These are the groups linked by a real join rather than a subquery term.
        /// </summary>
        public static bool AddDistinctForDigitalStructureHierarchy(ParameterGroup parameterGroup) =>
            parameterGroup.HierarchyType == ParameterGroupHierarchyType.Complex
            || parameterGroup.GroupType == ParameterGroupType.HierarchyTable
            || parameterGroup.IsObjectsInstancesImpl;
        #endregion AddDigitalStructureHierarchyAsInTerm

        /// <summary>
        /// Applies only to a data-is-null filter whose parameter path ends at the current group.
        /// The last path element is read only after the operation check passes, so the path must
        /// then be non-empty.
        /// </summary>
        public static bool TryAddFilterDataIsNullTermForTableOneTo(SearchFieldParameterContext context, string tableOneToJoinAlias)
        {
            var field = context.Field;
            var pathToParameter = field.PathToParameter;
            if (!context.IsFilterDataIsNullOperation || pathToParameter[pathToParameter.Count - 1] != context.CurrentGroupId)
            {
                return false;
            }

            var query = context.Args.Query;
            var gateway = query.Database;
            var valuesManager = gateway.ValuesManager;
            var value = valuesManager.NullValueString;
            // The appendix OR block accepts a null object id for system fields, or a null
            // parameter value otherwise. String parameters also accept an empty string, so empty
            // text counts as no data.
            var dataIsNullTerm = context.AppendixTerms.AddBlock(LogicalOperatorType.Or);
            if (field.IsSystem)
            {
                dataIsNullTerm.AddTerm(tableOneToJoinAlias, SystemFields.Ref_s_ObjectID, OperationType.Is, value);
            }
            else
            {
                var parameterInfo = context.SearchFieldResult.ParameterInfo;
                var parameterType = parameterInfo.ParameterType;
                var parameterName = query.Field(parameterInfo.FieldName);
                dataIsNullTerm.AddTerm(tableOneToJoinAlias, parameterName, OperationType.Is, value);
                if (ParameterTypeInfo.IsString(parameterType))
                {
                    dataIsNullTerm.AddTerm(tableOneToJoinAlias, parameterName, gateway.GetOperation(OperationType.Equal, parameterType), valuesManager.EmptyStringValue);
                }
            }

            // The appendix block replaces the ordinary filter term, so the search query is told
            // not to add it. Class terms may then widen the same OR block.
            context.AvoidAddingFilterTermToSearchQuery = true;
            TryAddClassTermsForTableOneToOne(context, dataIsNullTerm);
            return true;
        }

        /// <summary>
        /// Adds nothing for operations other than Is or for nullable parameters. A missing
        /// parameter info or parameter group throws.
        /// </summary>
        public static bool TryAddClassTermsForTableOneToOne(SearchFieldParameterContext context, TermBlock targetBlock)
        {
            if (context.Term.Operation != OperationType.Is)
            {
                return false;
            }

            var parameterInfo = context.SearchFieldResult.ParameterInfo ?? throw new InvalidOperationException(nameof(context.SearchFieldResult.ParameterInfo));
            if (parameterInfo.Nullable)
            {
                return false;
            }

            var reader = context.Owner;
            var classesGateway = new ClassesGateway(reader);
            var searchParameterGroup = reader.GroupsGateway.GetParameterGroup(parameterInfo.GroupId, true) ?? throw new InvalidOperationException(nameof(reader.GroupsGateway.GetParameterGroup));
            var classes = classesGateway.GetGroupClasses(searchParameterGroup.Key.Guid);
            // Each class of the group is expanded to its class tree under the master group, and
            // the trees are merged into a set, so shared classes appear once.
            var classIds = classesGateway.GetClassesKeys(classes).Select(x => classesGateway.GetClassTree(x, searchParameterGroup.MasterGroupId))
                .SelectMany(x => x.ToList()).ToHashSet();
            // Adds, as an OR branch named ClassGroups, a negated membership test on the previous
            // alias's Ref_O_ClassID. Objects whose class lies outside these trees also satisfy the
            // block.
            targetBlock.AddBlock(LogicalOperatorType.Or, "ClassGroups")
                .AddOneOfTerm(context.PrevAlias, SystemFields.Ref_O_ClassID, classIds).Not = true;

            return true;
        }

        /// <summary>
        /// Only Like and NotLike on SQL Server are handled; any other case returns false for the
        /// caller to handle. A null term block throws only after the operation check.
        /// </summary>
        public static bool TryAddMaskOperation(TermBlock termBlock, string parameterName, OperationType maskOperation, string value, ParameterTypeId parameterTypeId, bool? caseInsensitive, bool isCaseInsensitive)
        {
            if (maskOperation != OperationType.Like && maskOperation != OperationType.NotLike)
            {
                return false;
            }

            if (termBlock == null!) throw new ArgumentNullException(nameof(termBlock));

            var gateway = termBlock.DatabaseGateway;
            var databaseServer = gateway.DatabaseServer;
            if (databaseServer != DatabaseServerType.SqlServer)
            {
                return false;
            }

            // String parameters must state case sensitivity, even though only isCaseInsensitive
            // decides whether the 'i' argument is added.
            ThrowIfCaseInsensitiveForStringIsNull(parameterTypeId, caseInsensitive);

            var statement = gateway.GetOperation(maskOperation, parameterTypeId);
            // The mask value is escaped for the parameter type before it becomes the function's
            // pattern argument.
            var pattern = (string)termBlock.Query.Escape(value, parameterTypeId);
            var parameters = new List<string>(3)
            {
                parameterName, pattern
            };

            if (isCaseInsensitive)
            {
                parameters.Add("\'i\'");
            }

            // The call becomes statement(parameterName, pattern) or statement(parameterName,
            // pattern, 'i').
            termBlock.AddOneOfFunction(statement, parameters.ToArray());

            return true;
        }

        public static void ThrowIfCaseInsensitiveForStringIsNull(ParameterTypeId parameterType, bool? caseInsensitive)
        {
            if (ParameterTypeInfo.IsString(parameterType) && !caseInsensitive.HasValue)
            {
                throw new InvalidOperationException("CaseInsensitive");
            }
        }

        /// <summary>
        /// A null parameter info returns false. If the search text equals the default value
        /// ignoring case, or forceAddIsNull is set, it adds an IS NULL check together with a term
        /// built from the escaped default, the operator and the search value. For example, default
        /// "0" and search "0" take that branch.
        /// </summary>
        public static bool TryAddDefaultValueTerm(TermBlock termBlock, object searchValue, string stringSearchValue, QueryBuilder query, ParameterTypeId parameterType, ParameterInfo parameterInfo, string parameterName, string logicalOperator, out TermBlock? resultTermBlock, bool isFilterNegativeOperation = false, bool forceAddIsNull = false)
        {
            resultTermBlock = null;

            if (parameterInfo == null!)
            {
                return false;
            }

            var defaultValueString = parameterInfo.DefaultValue;
            TermBlock? addedTermBlock = null;
            if (string.Equals(stringSearchValue, defaultValueString, StringComparison.OrdinalIgnoreCase) || forceAddIsNull)
            {
                addedTermBlock = CreateTableOneToTermBlock(query, parameterName);
                addedTermBlock.Add(new Term((string)query.Escape(defaultValueString, parameterType), logicalOperator, searchValue));
            }
            else if (isFilterNegativeOperation)
            {
                addedTermBlock = CreateTableOneToTermBlock(query, parameterName);
            }

            if (addedTermBlock != null)
            {
                // The added block goes into a new OR block appended to termBlock. That OR block is
                // returned so the caller can add the ordinary comparison beside it.
                resultTermBlock = termBlock.AddBlock(LogicalOperatorType.Or);
                resultTermBlock.Add(addedTermBlock);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates an AND block holding parameterName IS NULL, to which callers may add further
        /// conditions.
        /// </summary>
        private static TermBlock CreateTableOneToTermBlock(QueryBuilder query, string parameterName)
        {
            var addedTermBlock = new TermBlock(query, LogicalOperatorType.And);
            addedTermBlock.AddTerm(parameterName, OperationType.Is, query.Database.ValuesManager.NullValueString);
            return addedTermBlock;
        }

        /// <summary>
        /// The copy name goes through reader.Field before use. The group's digital structure CTE is
        /// then copied into the main query's recursive queries under that name.
        /// </summary>
        public static CTEQueryBuilder AddDigitalStructureCteQueryWithCopy(this BaseReferenceDataReader reader, string digitalStructureCteQueryCopyName,
            int mainGroupId, SelectQueryBuilder mainQuery)
        {
            digitalStructureCteQueryCopyName = reader.Field(digitalStructureCteQueryCopyName);
            var digitalStructureCteQuery = reader.GetDigitalStructureCteQuery(mainGroupId);
            return mainQuery.RecursiveQueries.AddCteQueryWithCopy(digitalStructureCteQuery, digitalStructureCteQueryCopyName);
        }
    }
}

/*
 * Builds the part of a reference-data read that marks each returned row as having child rows or
 * not, and the terms that limit a read to one level of a complex hierarchy. AddHasChildrenTerms
 * picks one of three routes: a fixed value for every row, a correlated TOP 1 sub-query added as a
 * field of the main query through AddHasChildrenQuery, or an empty byte column that
 * ChildObjectsInfo fills after the rows are read. The sub-query route sets
 * HasChildrenCheckIsSubQuery, which makes LoadChildObjectsCache skip the cache load.
 * TryAddComplexHierarchyLevelObjectsTerm adds either a NOT EXISTS term for the root level or a
 * join to the hierarchy group, with the ObjectIds filter built by AddObjectIdsTerm.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
	/// <summary>
	/// Базовый класс для чтения объектов из таблиц, ссылающихся на объекты из группы Classes.
	/// </summary>
	public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet> {
		/// <summary>
		/// Decides how the HasChildren value reaches the read result and registers the matching
		/// read action or column on readAction.
		/// </summary>
		internal void AddHasChildrenTerms(SelectQueryBuilder mainQuery, ParameterGroup mainGroup, string mainGroupAlias, ReadActionGroup readAction) {
			// No HasChildren column is added at all in count-only mode or for groups without a
			// hierarchy. Because flat groups stop here, the else branch below is reached only when
			// the OmitHasChildrenCheck flag is set.
			if(CountOnlyMode || mainGroup.HierarchyType == ParameterGroupHierarchyType.None) {
				return;
			}

			var actions = readAction.Actions;
			var table = readAction.Table;

			if(NeedHasChildrenCheck(mainGroup)) {
				// When the cache route is unusable, the value is computed in SQL. The read action
				// takes index mainQuery.FieldCount, which is the position the sub-query field gets
				// once AddHasChildrenQuery appends it, so the action must be created before that
				// call. The (byte)0 argument is passed as the action's default value.
				if(SkipBuildChildObjectsCache(mainGroup)) {
					HasChildrenCheckIsSubQuery = true;
					actions.Add(new SafeNullableInt32AsByteFieldReadAction(mainQuery.FieldCount, "HasChildren", (byte)0, table));
					AddHasChildrenQuery(mainGroup, mainQuery, mainGroupAlias);
				}
				else {
					// The column stays empty here and is filled later by FillHasChildrenColumn
					// from the cached child information.
					table.AddByteColumn("HasChildren");
				}
			}
			else {
				// With the check turned off, every row gets the same value: Classes if the group
				// supports classes, otherwise Objects.
				readAction.Actions.Add(new ReadFixedValueAction<byte>((byte)(mainGroup.SupportsClasses ? HasChildrenValue.Classes : HasChildrenValue.Objects), readAction.Table, "HasChildren"));
			}
		}

		/// <summary>
		/// ChildObjectsInfo is created once and then reused, while BuildHasChildrenSelect runs for
		/// each reference passed in. When the cache route is skipped, the object may stay null,
		/// which the null-conditional calls in this file allow for.
		/// </summary>
		protected void TryInitChildObjectsInfo(ParameterGroup reference) {
			if(SkipBuildChildObjectsCache(reference)) {
				return;
			}

			if(ChildObjectsInfo == null) {
				ChildObjectsInfo = BuildReferenceChildObjectsInfo(this, NeedHasChildrenCheck(reference));
			}
			ChildObjectsInfo?.BuildHasChildrenSelect(reference);
		}

		/// <summary>
		/// Returns true when the child-objects cache cannot be used: the cache is disabled, only
		/// counts are read, deleted rows are loaded, or the group has a digital structure name. In
		/// those cases the SQL sub-query supplies HasChildren instead.
		/// </summary>
		private bool SkipBuildChildObjectsCache(ParameterGroup mainGroup) {
			var digitalStructureName = GetDigitalStructureName(mainGroup.Key.Id);
			return !ChildObjectsCache.Enabled 
				|| CountOnlyMode
				|| Settings.LoadDeleted == DeletedLoadSettings.Load
				|| !string.IsNullOrEmpty(digitalStructureName);
		}

		private bool NeedHasChildrenCheck(ParameterGroup mainGroup) {
			return !Settings.Flags.HasFlag(AdditionalFlags.OmitHasChildrenCheck) && !(mainGroup.HierarchyType == ParameterGroupHierarchyType.None);
		}

		private void LoadChildObjectsCache() {
			// When the sub-query already returns HasChildren in each row, loading the cache would
			// only repeat that work.
			if(!HasChildrenCheckIsSubQuery) {
				ChildObjectsInfo?.LoadReferenceChildsCache();
			}
		}

		private void FillHasChildrenColumn(DynamicDataSet dataSet) {
			ChildObjectsInfo?.FillHasChildrenColumn(dataSet);
		}

		/// <summary>
		/// Builds a correlated sub-query aliased "hc" plus the main alias (for example, main alias
		/// "g1" gives "hcg1"). TOP 1 is enough because only the existence of one child row matters.
		/// The sub-query may add parameters only if the main query can, and its parameters are
		/// copied to the main query at the end.
		/// </summary>
		public void AddHasChildrenQuery(ParameterGroup mainGroup, SelectQueryBuilder mainQuery, string mainGroupAlias) {
			var classChildrenAlias = AliasBuilder.BuildForEnumTable(SystemTables.ClassChildren);

			var database = mainQuery.Database;
			var hasChildrenAlias = "hc" + mainGroupAlias;
			var hasChildrenQuery = SelectQueryBuilder.Create(mainGroup, hasChildrenAlias, database).SetQueryName("HasChildrenQuery").SetTop(1).WithContext();
			hasChildrenQuery.DisabledToAddParameters = !mainQuery.CanAddParameter;
			
			// Stores the outer query under the "ParentQuery" key in the sub-query's context.
			hasChildrenQuery.Context["ParentQuery"] = mainQuery;

			var hasChildrenQueryMainConditionBlock = hasChildrenQuery.Where.AddBlock();
			
			// In a complex hierarchy, children are rows of a separate hierarchy group whose
			// ParentID equals the main row's ID. These are joined back to the child rows by ID,
			// and desktop terms are also applied to the hierarchy rows.
			if(mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex) {
				var hierarchyGroup = GroupsGateway.GetHierarchyGroup(mainGroup.Key.Id);
				var hierarchyAlias = hasChildrenAlias + Alias(hierarchyGroup);
				hasChildrenQuery.WithTerm(mainGroupAlias, SystemFields.ID, OperationType.Equal, hierarchyAlias, SystemFields.ParentID).AddJoin(hierarchyGroup, hierarchyAlias, JoinType.Inner).On
					.AddTermEquals(hierarchyAlias, SystemFields.ID, hasChildrenAlias, SystemFields.ID);

				ReferenceTermsBuilder.AddDesktopTerms(this, hierarchyGroup, hierarchyAlias, hasChildrenQueryMainConditionBlock);
			}
			else {
				// In a simple hierarchy, children are rows of the same group whose ParentID equals
				// the main ID. The ParentID > 0 term keeps rows with a zero ParentID from counting
				// as children.
				hasChildrenQuery.WithTerm(mainGroupAlias, SystemFields.ID, OperationType.Equal, hasChildrenAlias, SystemFields.ParentID);
				hasChildrenQuery.WithTerm(hasChildrenAlias, SystemFields.ParentID, OperationType.GreaterThan, 0);
			}

			// Configuration filters apply only when Settings holds a digital-structure term group.
			// Instance mode joins through the instance link groups; otherwise simple filter terms
			// go into a separate WHERE block.
			if(mainGroup.SupportsConfigurationSettings) {
				var digitalStructureTermGroup = DigitalStructureQueryInitializer.FindDigitalStructureTermGroup(Settings);
				if(digitalStructureTermGroup != null) {
					if(UseInstanceConfigurationTermsSettings) {
						AddInstanceHasChildrenTerms(mainGroup, mainQuery, database, hasChildrenAlias, hasChildrenQuery, digitalStructureTermGroup);
					}
					else {
						var subQueryTermBlock = hasChildrenQuery.Where.AddBlock();
						AddSimpleFilterTerms(mainGroup, mainQuery, hasChildrenQuery, digitalStructureTermGroup, subQueryTermBlock, JoinType.LeftOuter, true, hasChildrenAlias);
					}
				}
			}

			// Desktop and owner terms are applied to the child alias, so child rows excluded by
			// them do not count.
			ReferenceTermsBuilder.AddDesktopTerms(this, mainGroup, hasChildrenAlias, hasChildrenQueryMainConditionBlock);
			ReferenceTermsBuilder.AddOwnerTerms(mainGroup, hasChildrenAlias, hasChildrenQueryMainConditionBlock, Settings);
			
			// Correlated EXISTS source: ClassChildren rows for the child row's ClassID, each
			// selecting the constant 1.
			var classChildrenQuery = SelectQueryBuilder.Create(SystemTables.ClassChildren, classChildrenAlias, database).AddValueField(1).WithTerm(classChildrenAlias, Fields.ClassChildren.ClassID, OperationType.Equal, hasChildrenAlias, SystemFields.ClassID);
			var digitalClassesValue = SysFunc.CastToInt32(String.Format("{0}", (byte)HasChildrenValue.Classes));
			// When no child row matches, the sub-query returns no row and the outer field is NULL,
			// which the read action reads with its 0 default.
			if(Settings.CheckOnlyHasSubfolders) {
				// Только классы, КЦИ.
				hasChildrenQuery.AddValueField(digitalClassesValue, "HasChildren", false).Where.AddOneOfExistsTerm(classChildrenQuery);
			}
			else {
				// Returns Classes when the child's class has ClassChildren rows, and Objects
				// otherwise.
				hasChildrenQuery.AddCaseField(hasChildrenQuery.BuildTemplate("HasChildren").When(new OneOfTerm(classChildrenQuery) { ExistsInSelect = true }, true).Then(digitalClassesValue, false).Else(SysFunc.CastToInt32(String.Format("{0}", (byte)HasChildrenValue.Objects)), false));
			}

			// The sub-query becomes the main query's HasChildren field, which is the field index
			// reserved by the read action in AddHasChildrenTerms.
			mainQuery.AddFieldQuery(hasChildrenQuery, "HasChildren").AddParametersFromQuery(hasChildrenQuery);
		}

		/// <summary>
		/// Restricts the children to those linked, through the object and hierarchy link groups, to
		/// rows of the digital structure group that pass its desktop and filter terms. The inner
		/// query returns ID and HierarchyLink from its first hierarchy join, and the outer join
		/// matches both.
		/// </summary>
		private void AddInstanceHasChildrenTerms(ParameterGroup mainGroup, SelectQueryBuilder mainQuery, DatabaseGateway database, string hasChildrenAlias, SelectQueryBuilder hasChildrenQuery, TermGroup digitalStructureTermGroup) {
			var groupsGateway = new ParameterGroupsGateway(this);
			var digitalStructureGroup = groupsGateway.GetParameterGroup(mainGroup.ObjectsInstancesData.MasterReferenceID);
			var digitalStructureAlias = AliasBuilder.BuildForGroup(digitalStructureGroup);
			var digitalStructureQueryAlias = "DSH_" + digitalStructureAlias;

			var digitalStructureQuery = SelectQueryBuilder.Create(digitalStructureGroup, digitalStructureAlias, database).WithNoLock();
			var subQueryConditionBlock = digitalStructureQuery.Where.AddBlock();
			ReferenceTermsBuilder.AddDesktopTerms(groupsGateway, digitalStructureGroup, digitalStructureAlias, subQueryConditionBlock, ClientViewId, Settings);
			var digitalStructureMainConditionBlock = digitalStructureQuery.Where.AddBlock();
			AddSimpleFilterTerms(digitalStructureGroup, mainQuery, digitalStructureQuery, digitalStructureTermGroup, digitalStructureMainConditionBlock, JoinType.LeftOuter, true, digitalStructureAlias);

			var digitalStructureJoinsMap = digitalStructureQuery.JoinsMapping;
			// The inner query depends on AddSimpleFilterTerms having joined a hierarchy group,
			// because the ID and HierarchyLink fields are taken from that join. Without it, the
			// method throws.
			if(digitalStructureJoinsMap.FirstHierarchyGroupJoin == null) {
				throw new InvalidOperationException();
			}

			var firstHierarchyGroupOnTermBlock = digitalStructureJoinsMap.FirstHierarchyGroupJoin.Join.On;
			var firstHierarchyGroupJoinAlias = digitalStructureJoinsMap.FirstHierarchyGroupJoinAlias;
			// Ties the hierarchy join to the digital structure row by ID before that join's fields
			// are selected.
			firstHierarchyGroupOnTermBlock.AddTermEquals(firstHierarchyGroupJoinAlias, SystemFields.ID, digitalStructureAlias, SystemFields.ID);
			digitalStructureQuery.AddField(firstHierarchyGroupJoinAlias, SystemFields.ID).AddField(firstHierarchyGroupJoinAlias, SystemFields.HierarchyLink);
			
			var instanceLinksGroup = groupsGateway.GetParameterGroup(digitalStructureGroup.ObjectsInstancesData.LinkToObjectID);
			// Both link groups must resolve. A missing group throws with the name of the setting
			// that pointed to it.
			if(instanceLinksGroup == null) {
				throw new InvalidOperationException("LinkToObjectID");
			}
			var instanceLinksHierarchyGroup = groupsGateway.GetParameterGroup(digitalStructureGroup.ObjectsInstancesData.LinkToHierarchyID);
			if(instanceLinksHierarchyGroup == null) {
				throw new InvalidOperationException("LinkToHierarchyID");
			}

			var instanceLinksHierarchyAlias = AliasBuilder.BuildForGroup(instanceLinksHierarchyGroup);
			var instanceLinksAlias = AliasBuilder.BuildForGroup(instanceLinksGroup);
			// Both link groups are inner-joined to the child rows. Their ReversedLink fields are
			// then compared with the inner query's ID and HierarchyLink.
			var objectIdLinkFields = InstancesGateway.AddJoinToInstanceLink(instanceLinksGroup, instanceLinksAlias, mainGroup, hasChildrenQuery, hasChildrenAlias, JoinType.Inner).ReversedLink;
			var activeStateLinkFields = InstancesGateway.AddJoinToInstanceLink(instanceLinksHierarchyGroup, instanceLinksHierarchyAlias, mainGroup, hasChildrenQuery, hasChildrenAlias, JoinType.Inner).ReversedLink;
			var digitalStructureQueryJoin = hasChildrenQuery.AddJoinQuery(digitalStructureQuery, digitalStructureQueryAlias, JoinType.Inner).On;
			digitalStructureQueryJoin.AddTerm(instanceLinksAlias, objectIdLinkFields, OperationType.Equal, digitalStructureQueryAlias, SystemFields.ID);
			digitalStructureQueryJoin.AddTerm(instanceLinksHierarchyAlias, activeStateLinkFields, OperationType.Equal, digitalStructureQueryAlias, SystemFields.HierarchyLink);
		}

		private void DisposeChildObjectsInfo() {
			ChildObjectsInfo?.Dispose();
		}

		/// <inheritdoc cref="ComplexHierarchyLevelObjectsType"/>
		protected internal virtual ComplexHierarchyLevelObjectsType ComplexHierarchyLevelObjectsType {
			get => GetComplexHierarchyLevelObjectsCoreType();
		}

		/// <inheritdoc cref="ComplexHierarchyLevelObjectsType"/>
		protected internal virtual bool AllowLevelObjectsQuery {
			get => false;
		}

		/// <summary>
		/// Hook with an empty base body. TryAddComplexHierarchyLevelObjectsTerm calls it only when
		/// _readActions is not null.
		/// </summary>
		protected virtual void AddHierarchyFields(SelectQueryBuilder query, ParameterGroup hierarchyGroup) { }

		/// <inheritdoc cref="AliasesMapper.TryRemapAlias(string)"/>
		public static string CreateAliasForHierarchyJoin(BaseReferenceDataReader reader, ParameterGroup hierarchyGroup, string mainGroupAlias) {
			var aliases = reader.Aliases;
			var mapAlias = aliases.TryRemapAlias(mainGroupAlias);

			var hierarchyAlias = AliasBuilder.BuildForGroup(hierarchyGroup);

			return aliases.TryRemapAlias(mapAlias + hierarchyAlias);
		}

		/// <summary>
		/// Returns false and adds nothing when the level type is None; otherwise it adds terms or
		/// joins and returns true. Root keeps main rows with no matching digital structure or
		/// hierarchy row. Level types join the hierarchy and filter by ObjectIds.
		/// </summary>
		private bool TryAddComplexHierarchyLevelObjectsTerm(BuildSearchQueryArgs searchQueryArgs, BuildSearchQueryResult searchQueryResult, SelectQueryBuilder mainQuery, SelectQueryBuilder targetQuery, ParameterGroup mainGroup, string mainGroupAlias, ParameterGroup hierarchyGroup, string hierarchyGroupAlias = null, string digitalStructureAlias = null) {
			if(ComplexHierarchyLevelObjectsType == SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.None) {
				return false;
			}

			var termBlock = targetQuery.Where;
			var mainGroupId = mainGroup.Key.Id;
			var digitalStructureName = GetDigitalStructureName(mainGroupId);
			var hasDigitalstrcture = !String.IsNullOrEmpty(digitalStructureName);

			string hierarchyAlias = Alias(hierarchyGroup);

			// The NOT EXISTS sub-query matches Ref_s_ObjectID in the digital structure, or
			// ObjectId in the hierarchy group plus DesktopID = 0 on the main row when instances
			// are supported. A main row is kept only when no such row exists.
			if(ComplexHierarchyLevelObjectsType == SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.Root) {
				var digitalStructureQueryAlias = AliasBuilder.BuildForSubQuery(AliasBuilder.BuildForDigitalStructure(mainGroup));
				var hierarchyQueryAlias = AliasBuilder.BuildForSubQuery(hierarchyAlias);
				SelectQueryBuilder query;
				if(hasDigitalstrcture) {
					query = SelectQueryBuilder.Create(digitalStructureName, digitalStructureQueryAlias, Database).WithTerm(mainGroupAlias, SystemFields.ID, OperationType.Equal, digitalStructureQueryAlias, "Ref_s_ObjectID");
				}
				else {
					query = SelectQueryBuilder.Create(hierarchyGroup, hierarchyQueryAlias, Database).WithTerm(mainGroupAlias, SystemFields.ID, OperationType.Equal, hierarchyQueryAlias, SystemFields.ObjectId).WithTermIf(mainGroup.SupportsObjectsInstances, mainGroupAlias, SystemFields.DesktopID, OperationType.Equal, 0);
					AddHierarchyTerms(mainGroup, query.Where, hierarchyQueryAlias);
				}

				query.SetQueryName("Root").AddValueField(1);

				termBlock.AddOneOfNotExistsTerm(query);
			}
			else {
				bool wantAddAllExpression = ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.All);
				bool hasSearchQuery = searchQueryResult?.HasCreatedSearchQuery == true;

				// Level down keeps rows whose parent ID (Ref_s_ParentID of the digital structure,
				// or ParentID of the hierarchy alias) matches ObjectIds. Without the All flag, the
				// digital structure CTE's DISTINCT is switched off first.
				if(ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelDown)) {
					var mainGroupIdFieldName = hierarchyGroupAlias ?? hierarchyAlias;
					string idFieldName;
					if(hasDigitalstrcture) {
						if(digitalStructureAlias == null) {
							throw new ArgumentNullException(nameof(digitalStructureAlias));
						}
						if(!wantAddAllExpression) {
							TryUndistinctDigitalStructureQuery(GetDigitalStructureCteQuery(mainGroupId));
						}
						idFieldName = Field(digitalStructureAlias, "Ref_s_ParentID");
					}
					else {
						idFieldName = Field(mainGroupIdFieldName, SystemFields.ParentID);
					}
					AddObjectIdsTerm(targetQuery, mainGroup, hierarchyGroup, termBlock, idFieldName, mainQuery);
				}
				else if(ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp)) {
					// Level up with a search query joins the child hierarchy rows and filters the
					// child ID by ObjectIds inside that join's ON block. It also records which
					// field and alias carry the hierarchy result.
					if(hasSearchQuery) {
						Join childJoin;
						string childAlias, idFieldName;
						if(hasDigitalstrcture) {
							childAlias = AliasBuilder.BuildForLevelDownHierarchy(digitalStructureAlias);

							string digitalStructureCteTable;
							if(wantAddAllExpression) {
								digitalStructureCteTable = digitalStructureName;
							}
							else {
								// Without All, a copied CTE is built under the structure name with
								// parentheses removed plus the LevelUp enum-table alias. The
								// copy's table name then replaces that name.
								digitalStructureCteTable = digitalStructureName.RemoveParentheses() + AliasBuilder.BuildForEnumTable(ComplexHierarchyLevelObjectsType.LevelUp);
								var digitalStructureCte = CommonQueriesBuilder.AddDigitalStructureCteQueryWithCopy(this, digitalStructureCteTable, mainGroupId, mainQuery);
								TryUndistinctDigitalStructureQuery(digitalStructureCte);
								digitalStructureCteTable = digitalStructureCte.Table;
							}

							childJoin = CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(targetQuery, mainGroup, mainGroupAlias, null, digitalStructureCteTable, childAlias, Field(SystemFields.ID), Field("Ref_s_ParentID"));
							searchQueryResult.HierarchyGroupResultField = Field("Ref_s_HierarchyLinkID");
							searchQueryResult.HierarchyGroupResultFieldAlias = "Ref_s_HierarchyLinkID";
						}
						else {
							childAlias = AliasBuilder.BuildForLevelDownHierarchy(hierarchyAlias);
							childJoin = CommonQueriesBuilder.AddJoinWithHierarchyGroup(mainGroup, childAlias, targetQuery, this, mainGroupAlias, hierarchyGroup, Field(mainGroupAlias, SystemFields.ID), Field(childAlias, SystemFields.ParentID), true);
							searchQueryResult.HierarchyGroupResultField = Field(SystemFields.PrimaryKey);
							searchQueryResult.HierarchyGroupResultFieldAlias = "Hier_s_PK";
						}

						// Both branches must have produced a join, because the ObjectIds term is
						// added to its ON block.
						ArgumentsValidator.ThrowIfJoinIsNull(childJoin, nameof(childJoin));

						searchQueryResult.HierarchyGroupResultAlias = childAlias;

						idFieldName = Field(childAlias, SystemFields.ID);
						AddObjectIdsTerm(targetQuery, mainGroup, hierarchyGroup, childJoin.On, idFieldName, mainQuery);
					}
				}

				var mainJoinType = JoinType.LeftOuter;

				string cteName;
				bool useGroupAlias;
				string hierarchyGroupResultFieldFullName;
				SystemFields hierarchyGroupResultField;
				// With a search query, the main query is joined to the search temporary table by
				// Ref_s_ObjectID, or by Ref_s_PK when the optimization cannot be applied. The
				// hierarchy is then joined through Ref_s_HierarchyLinkID (level up with digital
				// structure) or Hier_s_PK.
				if(hasSearchQuery) {
					var digitalStructureName2 = BuildSearchQueryCteName(Database);

					var searchQueryCte = mainQuery.AddTemporaryTableJoin(digitalStructureName2, digitalStructureName2).On;

					if(CanApplySearchQueryFieldsOptimization()) {
						searchQueryCte.AddTermEquals(digitalStructureName2, "Ref_s_ObjectID", mainGroupAlias, SystemFields.ID);
					}
					else {
						searchQueryCte.AddTermEquals(digitalStructureName2, "Ref_s_PK", mainGroupAlias, SystemFields.ID);

					}
					searchQueryArgs.SearchQueryCteName = digitalStructureName2;
					searchQueryArgs.UseHierarchyPrimaryKeys = true;
					searchQueryArgs.HierarchyGroupAlias = hierarchyAlias;
					
					useGroupAlias = false;
					cteName = digitalStructureName2;

					if(ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp) && hasDigitalstrcture) {
						hierarchyGroupResultFieldFullName = Field(digitalStructureName2, "Ref_s_HierarchyLinkID");
						hierarchyGroupResultField = SystemFields.HierarchyLink;
					}
					else {
						hierarchyGroupResultFieldFullName = Field(digitalStructureName2, "Hier_s_PK");
						hierarchyGroupResultField = SystemFields.ID;
					}

				} else {
					// Without a search query, the hierarchy joins directly on the main row's ID.
					// Level up matches ParentID and uses an inner join, so only main rows that
					// parent some hierarchy row remain. Otherwise the join matches ObjectId as a
					// left outer join.
					useGroupAlias = true;
					cteName = mainGroupAlias;
					hierarchyGroupResultFieldFullName = Field(mainGroupAlias, SystemFields.ID);
					
					if(ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp)) {
						mainJoinType = JoinType.Inner;
					}
					hierarchyGroupResultField = ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp)
							? SystemFields.ParentID
							: SystemFields.ObjectId;
				}

				var join = CommonQueriesBuilder.AddJoinWithHierarchyGroup(mainGroup, hierarchyAlias, mainQuery, this, cteName, hierarchyGroup, hierarchyGroupResultFieldFullName, Field(hierarchyAlias, hierarchyGroupResultField), useGroupAlias, mainJoinType);

				// For level up without a search query, the ObjectIds filter goes into the inner
				// join's ON block, so main rows are kept only if one of their child hierarchy rows
				// has an ID in ObjectIds.
				if(ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp) && !hasSearchQuery) {
					var idFieldName = Field(hierarchyAlias, SystemFields.ID);
					AddObjectIdsTerm(mainQuery, mainGroup, hierarchyGroup, join.On, idFieldName);
				}

				if(_readActions != null) {
					AddHierarchyFields(mainQuery, hierarchyGroup);
				}
			}
			return true;
		}

		/// <summary>
		/// Turns off DISTINCT only when the CTE's recursive union holds exactly one part and that
		/// part is a select query. Single throws on zero or several parts; the catch turns that
		/// into false, as does a null CTE.
		/// </summary>
		private static bool TryUndistinctDigitalStructureQuery(CTEQueryBuilder cteQuery) {
			if(cteQuery == null) {
				return false;
			}

			try {
				if(cteQuery.RecursiveUnion.Single() is SelectQueryBuilder selectCteQuery) {
					selectCteQuery.Distinct(false);
					return true;
				}
			}
			catch {
			}
			return false;
		}

		/// <summary>
		/// Exactly one of LevelDown and LevelUp must be set; both or neither throw. The block name
		/// combines the flags, for example All with LevelDown gives "AllLevelDown" and LevelUp
		/// alone gives "LevelUp".
		/// </summary>
		private void AddObjectIdsTerm(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroup hierarchyGroup, TermBlock termBlock, string fullFieldName, SelectQueryBuilder mainQuery = null) {
			bool wantAddAllExpression = ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.All);
			string termName = wantAddAllExpression ? "All" : String.Empty;
			TermBlock innerTermBlock;
			bool wantAddLevelDownExpression = ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelDown);
			bool wantAddLevelUpExpression = ComplexHierarchyLevelObjectsType.HasFlag(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.ComplexHierarchyLevelObjectsType.LevelUp);
			if(wantAddLevelDownExpression != wantAddLevelUpExpression) {
				innerTermBlock = termBlock.AddBlock();
				termName += wantAddLevelDownExpression ? "LevelDown" : "LevelUp";
				if(wantAddAllExpression) {
					// With All, a recursive term is built against mainQuery, or against query when
					// no main query is given.
					AddRecursiveObjectIdsTerm(query, mainQuery ?? query, mainGroup, hierarchyGroup, innerTermBlock, fullFieldName, wantAddLevelDownExpression);
				}
				else {
					// Uses a range term when TryCreateRangeOneOfTerm accepts ObjectIds, and a
					// plain one-of list over the same ids otherwise.
					if(RangeOneOfTerm.TryCreateRangeOneOfTerm(fullFieldName, ObjectIds, out var rangeOneOfTerm, false)) {
						innerTermBlock.Add(rangeOneOfTerm);
					}
					else {
						innerTermBlock.AddOneOfTerm(fullFieldName, ObjectIds);
					}
				}
			}
			else {
				throw new InvalidOperationException(ComplexHierarchyLevelObjectsType.EnumToString());
			}

			innerTermBlock.BlockName = termName;
		}
	}
}

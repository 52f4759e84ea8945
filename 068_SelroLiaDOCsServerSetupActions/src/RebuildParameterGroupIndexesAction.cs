/*
 * Rebuilds non-unique indexes on the tables behind system parameter groups during server setup.
 * Run creates two gateways once and passes them to a fixed series of per-index methods. Each
 * method looks up its parameter group and picks key and included columns, sometimes based on the
 * database server, feature flags, existing columns or optional parameters. It then hands them to
 * CreateNonUniqueIndex or DropNonUniqueIndex. Creation first drops the target name and every name
 * in oldNames, so a rerun replaces indexes instead of duplicating them. On PostgreSQL the
 * nomenclature and hierarchy tables are clustered on their primary keys as the last step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Naming;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Пересоздание индексов на таблицах параметров
	/// </summary>
	internal partial class RebuildParameterGroupIndexesAction : SetupAction
	{
		/// <summary>
		/// Setup text for this action, read from the server resource strings.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.RebuildTablesIndexesActionComment; }
		}

		/// <summary>
		/// Shared singleton used below to test whether an optional column is present before it is
		/// added to an index.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// Both gateways are built over Database and DefaultSession and reused by every step. The
		/// calls are grouped by table; among them only the final clustering step depends on its
		/// position.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parametersGateway = new ParametersGateway(Database, DefaultSession);

			CreateApplicabilityInProductsOptA01(parameterGroupsGateway, parametersGateway);
			CreateApplicabilityInProductsOptA02(parameterGroupsGateway, parametersGateway);

			CreateChangeNotificationsOptA03(parameterGroupsGateway);
			CreateChangeNotificationsOptA04(parameterGroupsGateway);
			CreateChangeNotificationsParAverViewDel(parameterGroupsGateway);

			CreateDocumentsOptA05(parameterGroupsGateway);
			CreateDocumentsOptA06(parameterGroupsGateway);
			CreateDocumentsOptA07(parameterGroupsGateway);

			CreateFilesNA01(parameterGroupsGateway, parametersGateway);
			CreateFilesOptA01(parameterGroupsGateway);
			CreateFilesOptA02(parameterGroupsGateway, parametersGateway);
			CreateFilesOptA03(parameterGroupsGateway, parametersGateway);
			CreateFilesOptA05(parameterGroupsGateway);
			DropFilesOptA6(parameterGroupsGateway);

			CreateNomenclatureNA01(parameterGroupsGateway, parametersGateway);
			CreateNomenclatureNA02(parameterGroupsGateway);
			CreateNomenclatureOptA21(parameterGroupsGateway, parametersGateway);
			CreateNomenclatureOptA22(parameterGroupsGateway);
			CreateNomenclatureOptA23(parameterGroupsGateway);
			CreateNomenclatureOptA25(parameterGroupsGateway);
			CreateNomenclatureOptA80(parameterGroupsGateway);
			CreateNomenclatureOptA82(parameterGroupsGateway);
			DropNomenclatureOpt20(parameterGroupsGateway);
			DropNomenclatureOpt24(parameterGroupsGateway);
			DropNomenclatureOptA81(parameterGroupsGateway);
			DropNomenclatureOptA83(parameterGroupsGateway);
			DropNomenclatureOptA90(parameterGroupsGateway);

			CreateNomenclatureHierarchyNA02(parameterGroupsGateway);
			CreateNomenclatureHierarchyNA03(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA20(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA21(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA22(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA23(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA24(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA80(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA81(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA82(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA83(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA90(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA92(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA93(parameterGroupsGateway);
			CreateNomenclatureHierarchyOptA94(parameterGroupsGateway);
			DropNomenclatureHierarchyNA01(parameterGroupsGateway);
			DropNomenclatureHierarchyOptA91(parameterGroupsGateway);

			CreateTechnologicalProcessesOptA10(parameterGroupsGateway);
			CreateTechnologicalProcessesOptA11(parameterGroupsGateway);
			CreateTechnologicalProcessesOptA12(parameterGroupsGateway);
			CreateTechnologicalProcessesOptA13(parameterGroupsGateway);
			CreateTechnologicalProcessesOptA14(parameterGroupsGateway);
			CreateUsersObjAver(parameterGroupsGateway, parametersGateway);

			// Kept after every create and drop above so that no later CREATE INDEX resets the
			// clustering.
			ClusterizeNomenclatureUsingPrimaryKeys(parameterGroupsGateway);
		}

		/// <summary>
		/// Enum overload. Each SystemFields value is turned into its column name with EnumToString,
		/// and the full index name is derived from the group and postfix by GenerateIndexName. A
		/// null group is a no-op, so callers may pass GetParameterGroup results unchecked.
		/// includeFields may be null, but fields must not be, since Select is called on it
		/// directly.
		/// </summary>
		private void CreateNonUniqueIndex(ParameterGroup parameterGroup, string namePostfix, SystemFields[] fields, SystemFields[] includeFields, List<string> oldNames = null, bool needPrepareFieldNames = true)
		{
			if (parameterGroup == null)
				return;

			CreateNonUniqueIndex(parameterGroup.TableName,
				Database.GenerateIndexName(parameterGroup, namePostfix, isIndex: true),
				fields.Select(x => x.EnumToString()).ToArray(),
				includeFields != null ? includeFields.Select(x => x.EnumToString()).ToArray() : null,
				oldNames,
				needPrepareFieldNames);
		}

		/// <summary>
		/// String overload for callers that already hold column names or expressions, such as the
		/// UPPER(...) keys built for the Files table.
		/// </summary>
		private void CreateNonUniqueIndex(ParameterGroup parameterGroup, string namePostfix, string[] fields, string[] includeFields, List<string> oldNames = null, bool needPrepareFieldNames = true)
		{
			if (parameterGroup == null)
				return;

			CreateNonUniqueIndex(parameterGroup.TableName, Database.GenerateIndexName(parameterGroup, namePostfix, isIndex: true), fields, includeFields, oldNames, needPrepareFieldNames);
		}
        
		/// <summary>
		/// Returns quietly when the table does not exist, then drops the target name and all old
		/// names and builds the CREATE INDEX. Include columns become real INCLUDE columns only when
		/// IsSupported_IncludeInIndexes is true; otherwise they are appended to the key so the
		/// index still holds them. Example: fields {A, B} with include {ID} gives key (A, B)
		/// INCLUDE (ID) with support, and key (A, B, ID) without it.
		/// </summary>
		private void CreateNonUniqueIndex(string tableName, string name, string[] fields, string[] includeFields, List<string> oldNames = null, bool needPrepareFieldNames = true)
		{
			if (!TableExistCache.Instance.CheckTableExists(Database, tableName))
				return;

			// Dropping before creating makes the method repeatable: an index with the same name is
			// removed and rebuilt, so a changed column list takes effect on every run.
			DropNonUniqueIndex(tableName, name, oldNames);
            CreateIndexQueryBuilder cqb = CreateIndexQueryBuilder.Create(name, tableName, Database);

            bool isIncludeInIndexesSupported = Database.Features.IsSupported_IncludeInIndexes;
            if (!includeFields.IsNullOrEmpty() && !isIncludeInIndexesSupported)
            {
                cqb.AddFields(fields.Concat(includeFields), needPrepareFieldNames);
            }
            else
            {                
                cqb.AddFields(fields, needPrepareFieldNames);

                // This branch also runs when there are no include columns; this guard then skips
                // AddIncludeFields.
                if (!includeFields.IsNullOrEmpty() && isIncludeInIndexesSupported)
                    cqb.AddIncludeFields(includeFields);
            }

            // Creation goes through ExecuteNonQuery, whereas every drop in this class goes through
            // TryExecuteNonQuery.
            cqb.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

		/// <summary>
		/// Here name is the full index name, not a postfix. Callers pass either a literal or a name
		/// built with GenerateIndexName.
		/// </summary>
		private void DropNonUniqueIndex(ParameterGroup parameterGroup, string name, IEnumerable<string> oldNames = null)
		{
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup.TableName, name, oldNames);
		}

		/// <summary>
		/// An empty table name throws, but a table that does not exist is skipped. Each name gets
		/// its own TryExecuteNonQuery call: the given name first, then each old name in list order.
		/// </summary>
		private void DropNonUniqueIndex(string tableName, string name, IEnumerable<string> oldNames = null)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (!TableExistCache.Instance.CheckTableExists(Database, tableName))
				return;

			new DropIndexQueryBuilder(tableName, name, isUnique: false, database: Database).TryExecuteNonQuery(false, false, IsolationLevel.Unspecified);

			// With null or empty oldNames only the single drop above runs.
			if (oldNames.IsNullOrEmpty())
				return;

			foreach (var oldName in oldNames)
				new DropIndexQueryBuilder(tableName, oldName, isUnique: false, database: Database).TryExecuteNonQuery(false, false, IsolationLevel.Unspecified);
		}

		// НУЖНО ВЫПОЛНИТЬ ПОСЛЕ ВСЕХ ПЕРЕСТРОЕК ИНДЕКСОВ, так как кластеризация сбрасывается даже при CREATE INDEX 
		private void ClusterizeNomenclatureUsingPrimaryKeys(ParameterGroupsGateway parameterGroupsGateway)
		{
			// CLUSTER is PostgreSQL syntax, so every other server skips this step.
			if (DatabaseServer != DatabaseServerType.PostgreSql)
				return;

			var nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (nomenclatureGroup == null)
				return;

			var hierarchyGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);

			// The primary key names are read from the database, not generated, so CLUSTER uses the
			// constraint name the table really has.
			var nomenclaturePrimaryKeyName = GetPrimaryKeysQueryBuilder.GetPrimaryKey(Database, nomenclatureGroup.TableName).KeyName;
			var hierarchyPrimaryKeyName = GetPrimaryKeysQueryBuilder.GetPrimaryKey(Database, hierarchyGroup.TableName).KeyName;
			// Both statements are sent as one raw query text separated by semicolons, with table
			// names produced by Table(...).
			var rqbCluster =
				$"CLUSTER {Table(nomenclatureGroup)} USING {nomenclaturePrimaryKeyName};" +
				$"CLUSTER {Table(hierarchyGroup)} USING {hierarchyPrimaryKeyName};";
			new RawQuery(Database, rqbCluster, true).ExecuteNonQuery(false, IsolationLevel.Unspecified);
		}

		// Номенклатура по классификатору / номенклатура / наименование
		private void CreateNomenclatureNA01(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			// Key is owner, nomenclature name and nomenclature type. The included columns are the
			// seven system fields below plus up to two optional parameter columns found by fixed
			// identifiers. Example: with both parameters present, nine columns are included; with
			// neither, seven.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			var includeList = new List<SystemFields> { SystemFields.ID, SystemFields.ObjVersion, SystemFields.ObjDeleted, SystemFields.ObjVerDate, SystemFields.ModificationNumber, SystemFields.LastProcessRunningStage, SystemFields.ObjLocked }
				.Select(x => x.EnumToString()).ToList();

			// TryGetParameter returning null just leaves that column out of the include list.
			var includeFieldArchive = parametersGateway.TryGetParameter(new Guid("45E0D244-55F3-4091-869C-FCF0BB643765"));
			if (includeFieldArchive != null)
				includeList.Add(includeFieldArchive.FieldName);

			var includeFieldRelease = parametersGateway.TryGetParameter(new Guid("DAB2C5D2-2063-4018-BA88-ABE038F52557"));
			if (includeFieldRelease != null)
				includeList.Add(includeFieldRelease.FieldName);

			// IX_Nomenclature_NA01 is dropped as an old name before the generated NA01 name is
			// created.
			CreateNonUniqueIndex(parameterGroup, "NA01", new[] { SystemFields.ObjOwner, SystemFields.NomenclatureName, SystemFields.NomenclatureType }.Select(x => x.EnumToString()).ToArray(),
				includeList.ToArray(), new List<string> { "IX_Nomenclature_NA01" });
		}

		/// <summary>
		/// Key is version, version date, owner and deleted flag, with ID and name included.
		/// </summary>
		private void CreateNomenclatureOptA21(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			var includeList = new List<SystemFields>
			{
				SystemFields.ID,
				SystemFields.NomenclatureName
			}
				.Select(x => x.EnumToString()).ToList();

			// Insert at position 0 puts this parameter's column first in the include list, e.g.
			// [that column, ID, NomenclatureName].
			var includeFieldArchive = parametersGateway.TryGetParameter(new Guid("45E0D244-55F3-4091-869C-FCF0BB643765"));
			if (includeFieldArchive != null)
				includeList.Insert(0, includeFieldArchive.FieldName);

			CreateNonUniqueIndex(
				parameterGroup,
				"OptA21",
				new[] { SystemFields.ObjVersion, SystemFields.ObjVerDate, SystemFields.ObjOwner, SystemFields.ObjDeleted }.Select(x => x.EnumToString()).ToArray(),
				includeList.ToArray(),
				new List<string> { "IX_Nomenclature_Opt21" });
		}

		private void CreateNomenclatureOptA22(ParameterGroupsGateway parameterGroupsGateway)
		{
			// No null check is needed here, because the overload returns on a null group.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);

			CreateNonUniqueIndex(parameterGroup, "OptA22", new[] { SystemFields.Name }, new[] { SystemFields.ID },
				new List<string> { "IX_Nomenclature_Opt22" });
		}

		private void CreateNomenclatureOptA23(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);

			// On every server except PostgreSQL only the old IX_Nomenclature_Opt23 is dropped, so
			// no such index is left there. On PostgreSQL the OptA23 index over ID and Name is
			// created after that old name is dropped.
			if (DatabaseServer != DatabaseServerType.PostgreSql)
			{
				DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_Opt23");
			}
			else
			{
				CreateNonUniqueIndex(parameterGroup, "OptA23", new[] { SystemFields.ID, SystemFields.Name },
					null,
					new List<string> { "IX_Nomenclature_Opt23" });
			}
		}

		private void CreateNomenclatureOptA82(ParameterGroupsGateway parameterGroupsGateway)
		{
			// Columns follow the actual schema of the table, so the index never names a column the
			// table lacks.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;
			var parameterGroupTableName = parameterGroup.TableName;

			var fields = new List<SystemFields>() { SystemFields.ID, SystemFields.ObjOwner, SystemFields.NomenclatureType };
			var includeFields = new List<SystemFields>() { SystemFields.ObjVersion, SystemFields.ObjDeleted, SystemFields.ObjVerDate, SystemFields.NomenclatureName };
			// DesignContext joins the key only when the group supports design contexts and the
			// column is present on the table.
			if (parameterGroup.SupportsDesignContexts)
			{
				if (_columnsCache.CheckColumnExists(Database, parameterGroupTableName, SystemFields.DesignContext))
					fields.Add(SystemFields.DesignContext);
			}

			// The presence of ContextManagementObject decides for both columns added here.
			// Example: with both checks true, the key is (ID, ObjOwner, NomenclatureType,
			// DesignContext) and six columns are included.
			if (_columnsCache.CheckColumnExists(Database, parameterGroupTableName, SystemFields.ContextManagementObject))
			{
				includeFields.Add(SystemFields.ContextManagementObject);
				includeFields.Add(SystemFields.ContextSpecified);
			}

			CreateNonUniqueIndex(
				parameterGroup,
				"OptA82",
				fields.ToArray(), 
				includeFields.ToArray(),
				new List<string> { "IX_Nomenclature_OptA82" });
		}

		/// <summary>
		/// This and the four Drop methods below only remove the named Nomenclature indexes; nothing
		/// is created in their place here.
		/// </summary>
		private void DropNomenclatureOpt20(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_Opt20");
		}

		private void DropNomenclatureOpt24(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_Opt24");
		}

		private void DropNomenclatureOptA81(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_OptA81");
		}

		private void DropNomenclatureOptA83(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_OptA83");
		}

		private void DropNomenclatureOptA90(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_Nomenclature_OptA90");
		}

		private void CreateNomenclatureHierarchyOptA20(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);
			// Two old names, a longer and a shorter form, are dropped before the generated OptA20
			// index over ParentStructure and ID is created.
			CreateNonUniqueIndex(parameterGroup, "OptA20", new[] { SystemFields.ParentStructure, SystemFields.ID }, null, new List<string> { "IX_NomenclatureHierarchy_Opt20", "IX_NomenclatureHier_Opt20" });
		}

		private void CreateNomenclatureHierarchyOptA80(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);
			// Key is version and deleted flag, with ID and ParentStructure included.
			CreateNonUniqueIndex(parameterGroup, "OptA80", new[] { SystemFields.ObjVersion, SystemFields.ObjDeleted }, new[] { SystemFields.ID, SystemFields.ParentStructure }, new List<string> { "IX_NomenclatureHierarchy_OptA80" });
		}

		private void CreateNomenclatureHierarchyOptA83(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroupNomenclature = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, false);
			if (parameterGroupNomenclature == null)
				return;

			// Despite the name includeFieldsList, these are the key columns; ItemStructureNumKey
			// and ID are the included ones.
			var includeFieldsList = new List<SystemFields>() { SystemFields.ParentStructure, SystemFields.DesignContext, SystemFields.ContextManagementObject, SystemFields.ContextSpecified, SystemFields.ObjVerDate, SystemFields.ItemStructure, SystemFields.ObjVersion, SystemFields.ObjDeleted };

			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);

			// The Nomenclature group's flag decides whether ObjType is wanted, but the column
			// check runs against the hierarchy table where the index is built.
			if (parameterGroupNomenclature.SupportsStructureTypes)
			{
				if (_columnsCache.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.ObjType))
					includeFieldsList.Add(SystemFields.ObjType);
			}

			CreateNonUniqueIndex(parameterGroup, "OptA83", includeFieldsList.ToArray(), new[] { SystemFields.ItemStructureNumKey, SystemFields.ID }, new List<string> { "IX_NomenclatureHierarchy_OptA83" });
		}

		/// <summary>
		/// Removes IX_NomenclatureHierarchy_NA01 only; no replacement is created here.
		/// </summary>
		private void DropNomenclatureHierarchyNA01(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);
			if (parameterGroup == null)
				return;

			DropNonUniqueIndex(parameterGroup, "IX_NomenclatureHierarchy_NA01");
		}

		private void DropNomenclatureHierarchyOptA91(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);
			if (parameterGroup == null)
				return;

			// Both the generated OptA91 name and the literal IX_NomenclatureHierarchy_OptA91 are
			// dropped, so the index is gone under either naming.
			DropNonUniqueIndex(parameterGroup, Database.GenerateIndexName(parameterGroup, "OptA91", isIndex: true));
			DropNonUniqueIndex(parameterGroup, "IX_NomenclatureHierarchy_OptA91");
		}

		/// <summary>
		/// Builds one index on the ApplicabilityInProducts table from a postfix, key fields and old
		/// names. At most one include column is used: the column of a parameter found by a fixed
		/// identifier, when it exists. Otherwise the include array is empty and the index has key
		/// columns only. The prefix argument is passed on as the name postfix.
		/// </summary>
		private void CreateApplicabilityInProductsIndexesCore(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway, string prefix, SystemFields[] fields, List<string> oldNames)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, false);
			if (parameterGroup == null)
				return;
			var includeList = new List<string>(1);
			var applicabilityIncludeFieldDesignContext = parametersGateway.TryGetParameter(new Guid("1F3DD480-A241-476A-BA99-63D51F776B7B"));
			if (applicabilityIncludeFieldDesignContext != null)
				includeList.Add(applicabilityIncludeFieldDesignContext.FieldName);

			CreateNonUniqueIndex(parameterGroup, prefix, fields.Select(x => x.EnumToString()).ToArray(), includeList.ToArray(), oldNames);
		}

		private void CreateTechnologicalProcessesOptA13(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.TechnologicalProcesses, false);
			if (parameterGroup == null)
				return;

			// The same postfix is rendered with isIndex true and false, so both generated forms
			// end up among the names dropped.
			var indexNameBeforeReplacement = Database.GenerateIndexName(parameterGroup, "GuidActualVer", isIndex: true);
			var indexNameAfterReplacement  = Database.GenerateIndexName(parameterGroup, "GuidActualVer", isIndex: false);

			// Capacity 6 matches the most names this list can hold: four here plus two below.
			var oldNames = new List<string>(6) { "IX_TechnologicalProcesses_OptA13", "IX_TP_OPTA13", indexNameBeforeReplacement, indexNameAfterReplacement};
			var splittedNames = indexNameBeforeReplacement.Split('_');
			// Only when the isIndex-true name splits into exactly four parts on '_' are two more
			// names built from its first two parts. Example: for P0_P1_P2_P3 they are
			// P0_P1_TECHNOLOGICALP_P3 and P0_P1_TECHNOLOGICALP_602FB591.
			if (splittedNames.Length == 4)
			{
				var name0 = splittedNames[0];
				var name1 = splittedNames[1];
				oldNames.Add(name0 + "_" + name1 + "_TECHNOLOGICALP_" + splittedNames[3]); // MSSQL _TECHNOLOGICALP_(8 символов)
				oldNames.Add(name0 + "_" + name1 + "_TECHNOLOGICALP_602FB591"); //Oracle
			}

			// Key is ObjBranch then ObjVersion, with ID included.
			CreateNonUniqueIndex(parameterGroup, "OptA13", new[] { SystemFields.ObjBranch, SystemFields.ObjVersion }, new[] { SystemFields.ID }, oldNames);
		}

		private void CreateTechnologicalProcessesOptA14(ParameterGroupsGateway parameterGroupsGateway)
		{
			// A null group is handled by the overload. The two literal old names are dropped
			// before the OptA14 index over ProductStructure is created.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.TechnologicalProcesses, false);
			var oldNames = new List<string> { "IX_TechnologicalProcesses_OptA14", "IX_TP_OPTA14" };
			CreateNonUniqueIndex(parameterGroup, "OptA14", new[] { SystemFields.ProductStructure }, new[] { SystemFields.ID }, oldNames);
		}

		private void CreateUsersObjAver(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			// Key is ID and ObjectVersion, with the UserFullName parameter's column included when
			// that parameter exists. With no old names, only the generated ObjAver name is dropped
			// first.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, false);

			var includeList = new List<string>(1);
			var fieldUserFullName = parametersGateway.TryGetParameter(SystemObjects.UserFullName);
			if (fieldUserFullName != null)
				includeList.Add(fieldUserFullName.FieldName);

			CreateNonUniqueIndex(parameterGroup, "ObjAver", new[] { SystemFields.ID.EnumToString(), SystemFields.ObjectVersion.EnumToString() }, includeList.ToArray());
		}

		private void CreateChangeNotificationsOptA04(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ModificationNotices, false);
			if (parameterGroup == null)
				return;

			var includeFieldsList = new List<SystemFields> { SystemFields.ID };

			// т.к. в Tcc код писался без осознания использования стадий, таблицы могут не содержать графы со стадиями.
			// без проверки приводит к исключению при входе администратора в панель "информация о таблицах"
			if (parameterGroup.SupportsStages)
				includeFieldsList.AddRange(new[] { SystemFields.LastInstanceStage, SystemFields.LastProcessRunningStage });

			// The three old names cover other spellings of the postfix: a literal, the generated
			// OptA4 name, and one built from the group key id. Example: key id 42 gives
			// IX_42_OptA4.
			CreateNonUniqueIndex(
				parameterGroup,
				"OptA04",
				new[] { SystemFields.ModificationNumber },
				includeFieldsList.ToArray(),
				new List<string>
				{
					"IX_ChangeNotifications_OptA4",
					Database.GenerateIndexName(parameterGroup, "OptA4", isIndex: true),
					$"{"IX_"}{parameterGroup.Key.Id}_OptA4"
				});
		}

		private void CreateDocumentsOptA05(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Documents, false);
			var includeFieldsList = new List<SystemFields>(1);

			// Only on PostgreSQL is Name included; elsewhere the include list is empty and the
			// index is just (ID, ParentStructure).
			if (DatabaseServer == DatabaseServerType.PostgreSql)
				includeFieldsList.Add(SystemFields.Name);

			CreateNonUniqueIndex(
				parameterGroup,
				"OptA05",
				new[] { SystemFields.ID, SystemFields.ParentStructure },
				includeFieldsList.ToArray(),
				new List<string> { "IX_Documents_OptA5" });
		}

		private void CreateDocumentsOptA06(ParameterGroupsGateway parameterGroupsGateway)
		{
			// Same as OptA05 except for key order: ParentStructure comes first here, then ID.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Documents, false);
			var includeFieldsList = new List<SystemFields>(1);

			if (DatabaseServer == DatabaseServerType.PostgreSql)
				includeFieldsList.Add(SystemFields.Name);

			CreateNonUniqueIndex(
				parameterGroup,
				"OptA06",
				new[] { SystemFields.ParentStructure, SystemFields.ID },
				includeFieldsList.ToArray(),
				new List<string> { "IX_Documents_OptA6" });
		}

		private void CreateFilesNA01(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, false);
			// The owner and nomenclature type columns are another version's: a Files table without them gets no such index.
			if (parameterGroup == null || !_columnsCache.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.ObjOwner))
				return;

			// Seven system fields are included, plus the Path reference column when its parameter
			// exists.
			var includeList = new List<SystemFields> { SystemFields.ID, SystemFields.ObjVersion, SystemFields.ObjDeleted, SystemFields.ObjVerDate, SystemFields.ObjCreateDate, SystemFields.ModificationNumber, SystemFields.LastProcessRunningStage }
				.Select(x => x.EnumToString()).ToList();

			var includeFieldPath = parametersGateway.TryGetParameter(SystemFileReferenceFields.Path);
			if (includeFieldPath != null)
				includeList.Add(includeFieldPath.FieldName);

			CreateNonUniqueIndex(parameterGroup, "NA01", new[] { SystemFields.ObjOwner, SystemFields.NomenclatureType }.Select(x => x.EnumToString()).ToArray(),
				includeList.ToArray(), new List<string> { "IX_Files_NA01" });
		}

		private void CreateFilesOptA02(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			const string newName = "IX_Files_Path";
			const string oldName = "Files_Path_idx";

			// Creates an expression index on the upper-cased Path column. It runs only on
			// PostgreSQL with expression-index support and when the Path parameter exists. On any
			// early return nothing is dropped, so indexes under the old names stay as they are.
			if (DatabaseServer != DatabaseServerType.PostgreSql || !Database.Features.IsSupported_IndexesOnExpressions)
				return;

			var parameter = parametersGateway.TryGetParameter(SystemFileReferenceFields.Path);
			if (parameter == null)
				return;

			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, false);
			// The key is an expression string, which is why the string overload is used here.
			CreateNonUniqueIndex(parameterGroup, "OptA02", new [] { SysFunc.Upper(Field(parameter.FieldName)) }, null, new List<string> { newName, oldName });
		}

		private void CreateFilesOptA03(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway)
		{
			// Same rules as OptA02, but over the upper-cased Name column, with its own two old
			// names.
			if (DatabaseServer != DatabaseServerType.PostgreSql || !Database.Features.IsSupported_IndexesOnExpressions)
				return;

			var parameter = parametersGateway.TryGetParameter(SystemFileReferenceFields.Name);
			if (parameter == null)
				return;

			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, false);

			CreateNonUniqueIndex(parameterGroup, "OptA03", new[] { SysFunc.Upper(Field(parameter.FieldName)) }, null, new List<string> { "IX_Files_Name", "Files_Name_idx" });
		}

		private void CreateFilesOptA05(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, false);
			// ParentStructure is another version's column: a Files table without it gets no such index.
			if (parameterGroup == null || !_columnsCache.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.ParentStructure))
				return;

			// Name is included only on PostgreSQL. Elsewhere the index holds just the two key
			// columns.
			var includeFieldsList = new List<SystemFields>(1);

			if (DatabaseServer == DatabaseServerType.PostgreSql)
				includeFieldsList.Add(SystemFields.Name);

			CreateNonUniqueIndex(
				parameterGroup,
				"OptA05",
				new[] { SystemFields.ID, SystemFields.ParentStructure },
				includeFieldsList.ToArray(),
				new List<string> { "IX_Files_OptA5" });
		}

		private void DropFilesOptA6(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, false);
			if (parameterGroup == null)
				return;

			// Drops the generated OptA06 name and IX_Files_OptA6 in one call. No OptA06 index is
			// created for Files here.
			DropNonUniqueIndex(parameterGroup, Database.GenerateIndexName(parameterGroup, "OptA06", isIndex: true), new[] { "IX_Files_OptA6" });
		}
	}
}

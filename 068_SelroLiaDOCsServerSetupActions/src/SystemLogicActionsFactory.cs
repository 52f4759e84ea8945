/*
 * Static factory methods that add setup actions to a caller-supplied SetupActionGroup, choosing
 * per platform which database objects to create, drop or compile. Most methods create a titled
 * sub-group, add it to the parent at once and only then fill it, so the sub-group holds its place
 * in the parent's run order. CreateUpdateScriptActions is the exception: it returns a new group
 * that other factories then extend. CreateStoredLogicActions chains the private helpers in a fixed
 * order. The full-text search methods compare file storages from before and after a configuration
 * change to decide what to index and what to remove.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Common;
	using Common.Extensions;
	using Common.FullTextSearch;
	using Data;
	using Database;
	using Database.Extensions;
	using DatabaseObjects;
	using ServerResources.Strings;
	using FileServerConfig;
	using Server.Common.Validators;
	using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

	public static class SystemLogicActionsFactory
	{
		/// <summary>
		/// Names of the scripts that drop one function or stored procedure; the object name and the
		/// argument-type list are passed as parameters.
		/// </summary>
		private const string _setupDropFunction = "Setup.DropFunction";
		private const string _setupDropProcedure = "Setup.DropProcedure";
		/// <summary>
		/// Source locations handed to the create, update and group factories to find object
		/// definitions.
		/// </summary>
		private const string _programmabilityFunctionsScalar = "Programmability.Functions.Scalar";
		private const string _programmabilityFunctionsTable = "Programmability.Functions.Table";
		private const string _programmabilityStoredProcedures = "Programmability.StoredProcedures";
		/// <summary>
		/// Argument-type lists passed when dropping a function on PostgreSQL, where a function is
		/// identified by its signature; other platforms pass an empty string.
		/// </summary>
		private const string _integer = "integer";
		private const string _varchar = "varchar";
		private const string _integerInteger = "integer, integer";

		/// <summary>
		/// Adds a hidden query that writes the program version. When overrideVersion is false, the
		/// action's version properties are left unset.
		/// </summary>
		internal static void CreateUpdateProgramVersionActions(SetupConfiguration configuration, SetupActionGroup actions, bool overrideVersion)
		{
			var action = new HiddenQueryAction("Update.UpdateProgramVersion", SqlValidatorMode.None);

			if (overrideVersion)
			{
				action.DatabaseVersion = configuration.Context.DatabaseVersion.ToString();
				action.ProgramVersion = configuration.Context.ProgramVersion.ToString();
			}

			actions.Add(action);
		}

		/// <summary>
		/// Does the same as CreateUpdateProgramVersionActions, but the query is visible and shown
		/// with the changing-version text.
		/// </summary>
		internal static void CreateUpdateDatabaseVersionActions(SetupConfiguration configuration, SetupActionGroup actions, bool overrideVersion)
		{
			var action = new QueryAction("Update.UpdateDatabaseVersion", SqlValidatorMode.None, Texts.ChangingVersion);

			if (overrideVersion)
			{
				action.DatabaseVersion = configuration.Context.DatabaseVersion.ToString();
				action.ProgramVersion = configuration.Context.ProgramVersion.ToString();
			}

			actions.Add(action);
		}

		/// <summary>
		/// Both sequences are integer-typed and get the "SQ_" prefix, one for Parameters and one
		/// for ParameterValues.
		/// </summary>
		internal static void CreateSystemSequencesActions(SetupActionGroup actions)
		{
			var setupActions = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingSequences);
			actions.Add(setupActions);

			setupActions.Add(new CreateSequenceAction("Parameters", ParameterTypeId.Int, "SQ_"));
			setupActions.Add(new CreateSequenceAction("ParameterValues", ParameterTypeId.Int, "SQ_"));
		}

		/// <summary>
		/// Order matters: template actions, Oracle packages, table types, scalar functions, table
		/// functions, then stored procedures. checkExistance reaches only the last three.
		/// </summary>
		internal static void CreateStoredLogicActions(SetupConfiguration configuration, SetupActionGroup actions, bool checkExistance = false)
		{
			MaintenanceActionsFactory.CreateTemplateActions(actions);

			CreateOraclePackagesActions(configuration, actions);
			CreateTableTypesActions(configuration, actions);
			CreateScalarFunctionsActions(configuration, actions, checkExistance);
			CreateTableFunctionsActions(configuration, actions, checkExistance);
			CreateSetupStoredProceduresActions(configuration, actions, checkExistance);
		}

		/// <summary>
		/// Adds nothing on other platforms. On Oracle it compiles scalar functions, table functions
		/// and stored procedures, in that order, inside a single group.
		/// </summary>
		internal static void CreateOracleLogicActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			if (configuration.Database.Platform == DatabaseServerType.Oracle)
			{
				var actionGroup = new SetupActionGroup(Texts.CompilingFunctionsAndProcedures) {
					new OracleCompileAction<ScalarFunctions>("FUNCTION"),
					new OracleCompileAction<TableFunctions>("FUNCTION"),
					new OracleCompileAction<StoredProcedures>("PROCEDURE")
				};

				actions.Add(actionGroup);
			}
		}

		/// <summary>
		/// Returns the root group instead of appending. The update-script group is built for the
		/// platform's engine and the database version recorded in the context.
		/// </summary>
		internal static SetupActionGroup CreateUpdateScriptActions(SetupConfiguration configuration)
		{
			DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
			return SetupActionGroupFactory.CreateSetupActionGroup<UpdateScript>(Texts.UpdatingSystemObjects, true, 112, "", engine, configuration.Context.DatabaseVersion);
		}

		internal static void CreateSystemTableActions(SetupActionGroup actions)
		{
			var actionGroup = new SetupActionGroup(Texts.CreatingTables);
			actions.Add(actionGroup);

			// Casts each integer from 0 to 117 to SystemTables, so only enum values in that range
			// are created.
			for (int i = 0; i < 118; i++)
			{
				var action = new CreateSystemTableAction((SystemTables)i);
				actionGroup.Add(action);
			}
		}

		internal static void DropMandatoryAccessTablesActions(SetupActionGroup actions)
		{
			// Drops access levels before access categories; the create method below builds them in
			// the opposite order.
			var actionGroup = new SetupActionGroup(Texts.DropTables, false);
			actions.Add(actionGroup);

			actionGroup.Add(new DeleteSystemTableAction(SystemTables.MandatoryAccessLevels));
			actionGroup.Add(new DeleteSystemTableAction(SystemTables.MandatoryAccessCategories));
		}

		internal static void CreateMandatoryAccessTablesActions(SetupActionGroup actions)
		{
			var actionGroup = new SetupActionGroup(Texts.CreatingTables, false);
			actions.Add(actionGroup);

			// SkipCreationIfExists lets this run against a database that already has these tables;
			// default access levels are added after both tables.
			actionGroup.Add(new CreateSystemTableAction(SystemTables.MandatoryAccessCategories) { SkipCreationIfExists = true } );
			actionGroup.Add(new CreateSystemTableAction(SystemTables.MandatoryAccessLevels) { SkipCreationIfExists = true } );
			actionGroup.Add(new CreateDefaultAccessLevels());
		}

		internal static void CreateExtParamsTablesActions(SetupActionGroup actions)
		{
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingTables, false);
			actions.Add(actionGroup);

			// Enum.GetValues yields every member of the Tables enum, so a new member gets a create
			// action without changes here.
			foreach (Enum value in Enum.GetValues(typeof(SelroLia.DOCs.Data.ExtendedParameters.Tables)).OfType<Enum>())
			{
				var action = new CreateSystemTableAction(value) { SkipCreationIfExists = true };
				actionGroup.Add(action);
			}
		}

		internal static void CreateExtParamsValueSetsTablesActions(SetupActionGroup actions, bool addForeignKey)
		{
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingTables, false);
			actions.Add(actionGroup);

			foreach (Enum value in Enum.GetValues(typeof(SelroLia.DOCs.Data.ExtendedParameters.StorageTables)).OfType<Enum>()) {
				var action = new CreateSystemTableAction(value) { SkipCreationIfExists = true };
				actionGroup.Add(action);
			}

			// Default storage is added after every storage table has its create action.
			actionGroup.Add(new CreateDefaultExtParametersStorage());

			// The foreign key from ParameterGroups is queued last, after the storage tables and
			// default storage.
			if (addForeignKey) {
				actionGroup.Add(new AddSystemTableForeignKeyAction(SystemTables.ParameterGroups, @"FK_ParameterGroups_ValStor"));
			}
		}

		/// <summary>
		/// Drops the table, then creates it again inside one sub-group, so the delete always runs
		/// first.
		/// </summary>
		internal static void RecreateSystemTableAction(SetupActionGroup actions, Enum systemTable)
		{
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingTables, false);
			actions.Add(actionGroup);

			actionGroup.Add(new DeleteSystemTableAction(systemTable));
			var action = new CreateSystemTableAction(systemTable) { SkipCreationIfExists = true };
			actionGroup.Add(action);
		}

		/// <summary>
		/// The same drop and create for a table known only by name.
		/// </summary>
		internal static void RecreateSystemTableAction(SetupActionGroup actions, string systemTable)
		{
			// Uses the same group title as the enum overload.
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingTables, false);
			actions.Add(actionGroup);

			actionGroup.Add(new DeleteSystemTableAction(systemTable));
			actionGroup.Add(new CreateSystemTableAction(systemTable) { SkipCreationIfExists = true });
		}

		internal static void CreateExtParamsValueTablesActions(SetupActionGroup actions)
		{
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.CreatingTables, false);
			actions.Add(actionGroup);

			// The value tables are handled by a single action rather than one action per table.
			actionGroup.Add(new CreateExtParametersValueTables(0, true));
		}

		internal static void DropExtParamsValueTablesActions(SetupActionGroup actions)
		{
			var actionGroup = new SetupActionGroup(Texts.ExtendedParameters + ": " + Texts.DropTables, false);
			actions.Add(actionGroup);

			actionGroup.Add(new DeleteExtParametersValueTables(0, true));
		}

		internal static void CreateSpecialLogicActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			// Each flag picks a platform branch below; exactly one is true for the three supported
			// platforms.
			DatabaseServerType platform = configuration.Database.Platform;
			bool isMsSQL = platform == DatabaseServerType.SqlServer;
			bool isPostgreSQL = platform == DatabaseServerType.PostgreSql;
			bool isOracle = platform == DatabaseServerType.Oracle;
			DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(platform);

			// user defined functions
			actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, ScalarFunctions.f_GetTaskUsers.EnumToString(), isPostgreSQL ? _integer : string.Empty));
			// On PostgreSQL, f_GetAttachmentUsers is dropped with the signature "integer,
			// integer"; on SQL Server and Oracle the type list is empty.
			actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, TableFunctions.f_GetAttachmentUsers.EnumToString(), isPostgreSQL ? _integerInteger : string.Empty));
			actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, TableFunctions.f_GetClassStages.EnumToString(), isPostgreSQL ? _integer : string.Empty));
			actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, ScalarFunctions.f_GetTableRowsCount.EnumToString(), isPostgreSQL ? _varchar : string.Empty));
			actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, TableFunctions.f_GetClassUniqueIndexes.EnumToString(), isPostgreSQL ? _integer : string.Empty));
			// All drops are queued before the update actions, so each function is removed before
			// its new definition is applied.
			actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetTaskUsers, _programmabilityFunctionsScalar, engine));
			actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetAttachmentUsers, _programmabilityFunctionsTable, engine));
			actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassStages, _programmabilityFunctionsTable, engine));
			actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassUniqueIndexes, _programmabilityFunctionsTable, engine));
			// f_GetTableRowsCount is created with a create action rather than an update action,
			// but it is still dropped above first.
			actions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(ScalarFunctions.f_GetTableRowsCount, _programmabilityFunctionsScalar, engine));

			if (isMsSQL)
			{
				// stored procedures
				actions.Add(new HiddenQueryAction(_setupDropProcedure, SqlValidatorMode.None, StoredProcedures.proc_DropColumnObjects.EnumToString(), string.Empty));
				actions.Add(new HiddenQueryAction(_setupDropProcedure, SqlValidatorMode.None, StoredProcedures.proc_SetDefaultFileServer.EnumToString(), string.Empty));
				actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_DropColumnObjects, _programmabilityStoredProcedures, engine));
				actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_SetDefaultFileServer, _programmabilityStoredProcedures, engine));
			}

			if (isPostgreSQL)
			{
				// user defined functions
				actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, ScalarFunctions.f_GetXMLAttributeValue.EnumToString(), "varchar,xml"));
				actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, TableFunctions.f_GetXMLNodeValues.EnumToString(), "varchar,xml,varchar"));
				actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetXMLAttributeValue, _programmabilityFunctionsScalar, engine));
				actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetXMLNodeValues, _programmabilityFunctionsTable, engine));
			}

			// Runs on SQL Server and PostgreSQL; Oracle never gets f_GetMailItemCategories from
			// this method.
			if (!isOracle)
			{
				// user defined functions
				actions.Add(new HiddenQueryAction(_setupDropFunction, SqlValidatorMode.None, ScalarFunctions.f_GetMailItemCategories.EnumToString(), isPostgreSQL ? _integerInteger : string.Empty));
				actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetMailItemCategories, _programmabilityFunctionsScalar, engine));
			}
		}

		internal static void CreateOraclePackagesActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			if (configuration.Database.Platform == DatabaseServerType.Oracle)
			{
				// Packages are created before the schema compile that follows them.
				actions.Add(new CreateOraclePackages(false));
				actions.Add(new CompileOracleSchema());
			}
		}

		private static void CreateTableTypesActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			// Table types are created only on SQL Server and PostgreSQL; Oracle gets no table-type
			// group.
			if (configuration.Database.Platform == DatabaseServerType.SqlServer || configuration.Database.Platform == DatabaseServerType.PostgreSql)
			{
				DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
				actions.Add(SetupActionGroupFactory.CreateSetupActionGroup<TableTypes>(1, _programmabilityFunctionsTable, engine));
			}
		}

		private static void CreateScalarFunctionsActions(SetupConfiguration configuration, SetupActionGroup actions, bool checkExistance = false)
		{
			DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
			// checkExistance is passed on to the group factory together with the engine and the
			// scalar-function definitions.
			actions.Add(SetupActionGroupFactory.CreateSetupActionGroup<ScalarFunctions>(9, _programmabilityFunctionsScalar, engine, checkExistance));
		}

		private static void CreateTableFunctionsActions(SetupConfiguration configuration, SetupActionGroup actions, bool checkExistance = false)
		{
			DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
			// Works like CreateScalarFunctionsActions, but for table functions.
			actions.Add(SetupActionGroupFactory.CreateSetupActionGroup<TableFunctions>(30, _programmabilityFunctionsTable, engine, checkExistance));
		}

		private static void CreateSetupStoredProceduresActions(SetupConfiguration configuration, SetupActionGroup actions, bool checkExistance = false)
		{
			DatabaseEngine engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
			// Works like CreateScalarFunctionsActions, but for the setup stored procedures.
			actions.Add(SetupActionGroupFactory.CreateSetupActionGroup<StoredProcedures>(9, _programmabilityStoredProcedures, engine, checkExistance));
		}

		/// <summary>
		/// Создает список действий для полнотекстового поиска.
		/// </summary>
		/// <param name="actions">Уже собранный список действий.</param>
		/// <param name="configuration">Параметры файлового сервера.</param>
		/// <param name="originalFileStorages">Список настроек хранилищ файлов до его изменения чтобы определить,
		/// какие хранилища больше не нужны полнотекстовому индексу.</param>
		public static void CreateFullTextSearchActions(SetupActionGroup actions, SetupConfiguration configuration, ICollection<Storage> originalFileStorages)
		{
			// Adds nothing unless file-server setup is switched on and full-text indexing is
			// enabled in the file-server configuration.
			if (configuration.Switches.SetupFileServer && configuration.FileServerConfig.FullTextSearchIndexingEnabled)
			{
				AddFullTextSearchActions(configuration.FileServerConfig, originalFileStorages, actions);
			}
		}

		/// <summary>
		/// Queues the index-creation action first, then removals for storages that were dropped,
		/// then one action per current storage.
		/// </summary>
		private static void AddFullTextSearchActions(FileServerConfiguration configuration, ICollection<Storage> originalFileStorages, SetupActionGroup actions)
		{
			FullTextSearchConnectionSettings connectionSettings = configuration.FullTextSearchConnectionSettings;

			actions.Add(new Update.FullTextSearch.CreateFilesIndexFullTextSearchAction(connectionSettings));

			foreach (Storage originalFileStorage in originalFileStorages)
			{
				// Paths are compared ignoring case, so an original "D:\Files" matches a current
				// "d:\files" and gets no delete action.
				if (!configuration.Storages.Any(t => String.Equals(t.Path, originalFileStorage.Path, StringComparison.OrdinalIgnoreCase)))
				{
					actions.Add(new Update.FullTextSearch.DeleteFilesFromIndexFullTextSearchAction(originalFileStorage, connectionSettings));
				}
			}

			foreach (Storage storage in configuration.Storages)
			{
				// A current storage with indexing disabled gets a delete action, so its files are
				// removed from the index instead of indexed.
				if (storage.FullTextSearchIndexingEnabled)
				{
					actions.Add(new Update.FullTextSearch.IndexFilesFullTextSearchAction(storage, connectionSettings));
				}
				else
				{
					actions.Add(new Update.FullTextSearch.DeleteFilesFromIndexFullTextSearchAction(storage, connectionSettings));
				}
			}
		}
	}
}

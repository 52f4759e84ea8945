/*
 * Builds the post-system-objects part of a database update plan. From a SetupConfiguration it
 * appends setup actions to a SetupActionGroup, choosing each one by comparing
 * configuration.Context.DatabaseVersion with a fixed threshold, and in some cases also by database
 * platform or by whether nomenclature is included. AppendActions is the entry point; it calls the
 * per-version helpers one after another, and each helper tests its thresholds in nearly ascending
 * order, so the order of the list follows the version history. Nothing is executed here: actions
 * are only constructed and added, and every helper recomputes its own directory and platform
 * values rather than sharing state.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Stateless holder of the update-list builders. Version numbers appear in three widths
    /// (three-digit like 148, five-digit like 15005, nine-digit like 170500023) and are compared as
    /// plain ints. So a database at 17038 is still below every nine-digit threshold and receives
    /// those actions, while one at 170002055 is above every five-digit threshold and skips them
    /// all.
    /// </summary>
    internal static class ActionsUpdateDatabaseFactoryPostSystemObjects
    {
        /// <summary>
        /// Appends actions in the order of the calls below, so everything for older thresholds
        /// lands ahead of later ones in updateActions. A new version block belongs in its own
        /// helper called after the last one, or actions that assume earlier changes would be queued
        /// too early.
        /// </summary>
        internal static void AppendActions( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            // Each helper reads the same configuration and writes to the same group; none returns
            // a value or stops the others, so every helper runs for every database regardless of
            // its version.
            AppendPostSystemObjectsUpdateActionsBeforeVersion14( configuration, updateActions );
            AppendPostSystemObjectsUpdateActionsVersion14( configuration, updateActions );
            AppendPostSystemObjectsUpdateActionsVersion15( configuration, updateActions );
            // Takes no arguments and appends nothing; it only keeps the call sequence aligned with
            // the version numbering.
            AppendPostSystemObjectsUpdateActionsVersion16();
            AppendPostSystemObjectsUpdateActionsVersion17( configuration, updateActions );
            AppendPostSystemObjectsUpdateActionsVersion18( configuration, updateActions );
        }

        /// <summary>
        /// Handles thresholds from three-digit versions through 13051. Each check is independent,
        /// so a very old database (for example version 50) matches nearly every block and receives
        /// dozens of actions, including several ImportAccessGroupsAction instances; nothing here
        /// removes duplicates.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsBeforeVersion14( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            // Path.GetDirectoryName returns null when the path is null or a root, and that value
            // would be passed unchanged to every ImportAccessGroupsAction below.
            var configurationFileDirectory = Path.GetDirectoryName( configuration.Context.ConfigurationFilePath );

            // Only SQL Server matters in this helper; it gates the ConvertContextFieldAction near
            // the < 148 block.
            var IsMSSQL = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
            // Computed once and reused by the three nomenclature-only blocks, which are skipped
            // entirely when it is false even for very old databases.
            var isNomenclatureIncluded = configuration.IsNomenclatureIncluded();

            // Every block uses a strict less-than: a database already at exactly 57 does not get
            // this action, one at 56 does.
            if( configuration.Context.DatabaseVersion < 57 )
            {
                updateActions.Add( new CreateSourceVersionAction() );
            }

            if( configuration.Context.DatabaseVersion < 84 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "353a49ac-569e-477c-8d65-e2c49e25dfeb" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 85 )
            {
                updateActions.Add( new DeleteParameterGroupAction( SystemParameterGroups.Reports ) );
            }

            if( configuration.Context.DatabaseVersion < 88 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "f5fe7867-82dc-4c2e-9891-d727a8e7355a" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 91 )
            {
                // Takes two GUIDs as positional arguments; their roles are set by
                // ChangeReferenceGuidAction, so keep the argument order as written.
                updateActions.Add( new ChangeReferenceGuidAction( Guid.Parse( "d2d1c36f-2401-4fc1-b87a-c8ad14a21465" ), Guid.Parse( "d38e9e9c-53e0-402d-8e49-1cc4163ec32a" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 93 )
            {
                updateActions.Add( new DeleteParameterGroupAction( SystemParameterGroups.Licenses ) );
            }

            if( configuration.Context.DatabaseVersion < 95 )
            {
                // The folder name and engine select which creation script is used for the scalar
                // function; the last argument is passed as an empty string.
                updateActions.Add( new CreateDatabaseObjectAction<ScalarFunctions>( ScalarFunctions.f_GetProgramVersion, "Programmability.Functions.Scalar", databaseEngine, "" ) );
            }

            if( configuration.Context.DatabaseVersion < 104 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "5f6d7ff8-f4e4-49b0-be97-9c7fb2cbea6d" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 106 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "949ddcc0-3a58-4d70-88bc-ce18ba004bd0" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "ff840ce3-cf9a-4a50-bb07-85e771f5b417" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 107 )
            {
                // Runs a named hidden query with syntax-level SQL validation, unlike the
                // drop-procedure queries later that use SqlValidatorMode.None.
                updateActions.Add( new HiddenQueryAction( "Update.ClearGarbageFromSystemTables", SqlValidatorMode.Syntax ) );
            }

            if( configuration.Context.DatabaseVersion < 110 )
            {
                updateActions.Add( new DeleteTempClassGroupsAction() );
            }

            if( configuration.Context.DatabaseVersion < 111 )
            {
                // The only ImportAccessGroupsAction call here without explicit group ids; later
                // calls pass one or more group GUIDs after the override flag, so the constructor
                // accepts a variable number of them.
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses ) );
            }

            // Both conditions must hold: a database at 100 without nomenclature gets nothing from
            // this block.
            if( configuration.Context.DatabaseVersion < 114 && isNomenclatureIncluded )
            {
                updateActions.Add( new SynchNomenclatureObjectStagesAction() );
            }

            if( configuration.Context.DatabaseVersion < 115 )
            {
                // The three parameter ids are collected into one list so a single action removes
                // them all from the group given below.
                var parametersGuids = new List<Guid>()
                {
                    Guid.Parse( "6C0B431D-AE55-48D0-96AF-12E08CDC48D1" ),
                    Guid.Parse( "B11CAD00-E7EB-4EB9-BD83-44FC42A19F48" ),
                    Guid.Parse( "D6229F3A-2EAF-414C-901A-CC9DAE73E3B5" )
                };

                // List overload of DeleteParametersFromGroupAction; the < 140 and < 152 blocks use
                // the overload that takes a single parameter GUID.
                updateActions.Add( new DeleteParametersFromGroupAction( Guid.Parse( "8F779DDA-4F4F-498B-A91D-2F669A6E7A93" ), parametersGuids ) );
            }

            if( configuration.Context.DatabaseVersion < 117 && isNomenclatureIncluded )
            {
                updateActions.Add( new ConvertNomenclatureLinkAction() );
            }

            if( configuration.Context.DatabaseVersion < 119 )
            {
                updateActions.Add( new ConvertClassIndexesAction() );
            }

            if( configuration.Context.DatabaseVersion < 120 )
            {
                updateActions.Add( new FixParameterErrorsAction() );
            }

            if( configuration.Context.DatabaseVersion < 121 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "FE60BF63-8CC3-4A25-BC46-798A0E09DCDB" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "7BE39282-175D-4382-BC4A-B049D5C74D63" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "C5E7AE00-90F2-49E9-A16C-F51ED087752A" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 122 && isNomenclatureIncluded )
            {
                updateActions.Add( new UpdateLinkedToNomenclatureReferencesAction() );
            }

            // Two actions queued together, the import first and the default-access action second,
            // in that list order.
            if( configuration.Context.DatabaseVersion < 129 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses ) );
                updateActions.Add( new SetDefaultSystemAccessAction() );
            }

            if( configuration.Context.DatabaseVersion < 132 )
            {
                updateActions.Add( new DeleteParameterGroupAction( SystemParameterGroups.ModificationNotices ) );
            }

            if( configuration.Context.DatabaseVersion < 134 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "323300d0-1e50-42d3-83a7-ed6096b35d3f" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 136 )
            {
                updateActions.Add( new RegenerateDateTimeParameters() );
            }

            if( configuration.Context.DatabaseVersion < 140 )
            {
                // Single-parameter overload: first GUID is the group, second is the parameter to
                // remove.
                updateActions.Add( new DeleteParametersFromGroupAction( Guid.Parse( "2382899D-3433-47F7-8545-A7891C4F714E" ), Guid.Parse( "4ACAD621-55BE-4498-8E69-68C7D0799C6F" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 147 )
            {
                updateActions.Add( new ClearReferenceSettingsAction( SystemParameterGroups.ModificationNotices ) );
            }

            // The inner check narrows further than the outer one: a SQL Server database at 140
            // gets only CreateLinkPrimaryKeysAction, one at 120 also gets
            // ConvertContextFieldAction, and a non-SQL Server database at 120 gets only the first.
            if( configuration.Context.DatabaseVersion < 148 )
            {
                updateActions.Add( new CreateLinkPrimaryKeysAction() );
                // Because this test sits inside the < 148 block, its action is always queued after
                // CreateLinkPrimaryKeysAction.
                if( configuration.Context.DatabaseVersion < 133 && IsMSSQL )
                    updateActions.Add( new ConvertContextFieldAction() );
            }

            if( configuration.Context.DatabaseVersion < 149 )
            {
                updateActions.Add( new FixGroupPrimaryKeyNamesAction() );
            }

            if( configuration.Context.DatabaseVersion < 150 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "6D3A93FB-5E42-42AD-ADF3-98E1D96A1150" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "8EA09367-2D0F-4D04-89C7-43769FB01A8D" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "3282A7F6-2274-4A4B-9886-EC1326E9A408" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 151 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "e304a383-e852-4088-b26f-d3bc21f9c6e0" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "5458db8b-0a39-491d-b7dd-fff21a91384a" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "6683b47f-9a62-4c61-9147-3310843892cb" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "b5bda3b0-bac0-4694-a8c5-6611076e50a2" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 152 )
            {
                // Uses the SystemParameterGroups.Files constant as the group rather than a parsed
                // GUID.
                updateActions.Add( new DeleteParametersFromGroupAction( SystemParameterGroups.Files, Guid.Parse( "95DBD5DF-A70E-413C-A051-3C81AB0F6EC8" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 153 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses ) );
            }

            if( configuration.Context.DatabaseVersion < 154 )
            {
                updateActions.Add( new DeleteTempSettingsAction() );
            }

            if( configuration.Context.DatabaseVersion < 156 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses ) );
            }

            if( configuration.Context.DatabaseVersion < 157 )
            {
                updateActions.Add( new ClearErrorLinksToItself() );
            }

            // Uses the two-range check instead of a plain less-than, so this import is queued for
            // three-digit versions below 160 and for 13000–13006, but not for a version such as
            // 12500 or 13007.
            if( CheckDbVersion13( configuration.Context.DatabaseVersion, 160, 13007 ) )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.ReadOnly ) );
            }

            // Appears after the 13007 check, so the thresholds in this helper are not strictly
            // ascending; for a database below 13005 both blocks apply and this one is queued
            // second.
            if( configuration.Context.DatabaseVersion < 13005 )
            {
                // EventType is set through an object initializer after construction; the first
                // GUID here is the same group GUID deleted in the < 13009 block, so for any
                // database below 13005 the handler cleanup is queued before that group deletion.
                updateActions.Add( new ClearGroupEventHandlersAction( Guid.Parse( "61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3" ), Guid.Parse( "de0cdb34-aee3-459a-bf97-74094270cef9" ), Guid.Parse( "4f26d906-cdce-4cdd-aa1d-e621cfa8b6f5" ) ) { EventType = EventType.Macro } );
            }

            if( configuration.Context.DatabaseVersion < 13009 )
            {
                // Three groups deleted in one block; a database between 13005 and 13008 gets these
                // deletions without the handler cleanup above.
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "e0c70b3c-bee1-4321-87b0-c44f3d8b5f68" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "f6cc44ca-886b-404f-89e2-593e1754d278" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 13013 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "0a510223-c8c8-438e-88e6-ef816f7a7442" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 13014 )
            {
                updateActions.Add( new ChangeGroupEventHandlersClassAction( Guid.Parse( "423839f0-4705-4252-b8c1-011a938ef21f" ), Guid.Parse( "eee4a5d9-e31b-4257-b83d-66ed1ca2bf6c" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 13034 )
            {
                updateActions.Add( new UpdateTechnology2010ClassesAction() );
            }

            if( configuration.Context.DatabaseVersion < 13036 )
            {
                updateActions.Add( new UpdateProcessNameInTasksAction() );
            }

            if( configuration.Context.DatabaseVersion < 13045 )
            {
                // The group GUID passed here appears again in one of the version 18 import lists.
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, Guid.Parse( "efea5cc4-def7-43bb-ba73-4ff9849f6995" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 13050 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "b57b3b42-be7f-4e1a-baed-4d41306c384b" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "6757916b-89cd-4286-90c6-69989aaa2b95" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 13051 )
            {
                // Arguments are passed in positional order: group constant, the string "-2", a
                // GUID and the handler name "OnCloseEventHandler"; their meaning is defined by
                // DeleteEventHandlerAction.
                updateActions.Add( new DeleteEventHandlerAction( SystemParameterGroups.ModificationNotices, "-2", Guid.Parse( "b88a9513-d5ef-4bba-b485-4f0fb75fd331" ), "OnCloseEventHandler" ) );
            }
        }

        /// <summary>
        /// Covers 14019 to 14108. A database below 14019 receives three separate imports that each
        /// include the Administrate system group.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsVersion14( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            var configurationFileDirectory = Path.GetDirectoryName( configuration.Context.ConfigurationFilePath );

            if( configuration.Context.DatabaseVersion < 14019 )
            {
                // Imports one group, selected by the SystemGroups.Administrate constant.
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.Administrate ) );
            }

            if( configuration.Context.DatabaseVersion < 14083 )
            {
                updateActions.Add( new AddChangeObjectClassAccessCommandAction() );
            }

            if( configuration.Context.DatabaseVersion < 14101 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.Administrate, SystemAccessGroups.SystemGroups.User ) );
            }

            if( configuration.Context.DatabaseVersion < 14108 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.Administrate ) );
            }
        }

        /// <summary>
        /// Mixes version checks with unconditional calls into other factories and an Oracle-only
        /// call, so the platform values are computed up front and used throughout.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsVersion15( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            var configurationFileDirectory = Path.GetDirectoryName( configuration.Context.ConfigurationFilePath );

            var platform = configuration.Database.Platform;
            var IsMSSQL = platform == DatabaseServerType.SqlServer;
            var IsPostgreSQL = platform == DatabaseServerType.PostgreSql;
            var IsOracle = platform == DatabaseServerType.Oracle;
            // The engine is derived from the platform and passed to every
            // CreateDatabaseObjectAction in this helper.
            var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(platform);

            // SQL Server and PostgreSQL only; an Oracle database below 15005 skips the whole
            // block.
            if( ( configuration.Context.DatabaseVersion < 15005 ) && ( IsMSSQL || IsPostgreSQL ) )
            {
                // The drop queries are queued before the matching CreateDatabaseObjectAction
                // entries, so in list order each procedure is dropped before it is created again.
                updateActions.Add( new HiddenQueryAction( "Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.ToString(), "" ) );
                // PostgreSQL identifies a routine by name plus argument types, so only there is
                // the signature text passed; SQL Server gets an empty string.
                updateActions.Add( new HiddenQueryAction( "Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.Maintenance_CreateIndex.ToString(), IsPostgreSQL ? "varchar, varchar, varchar, varchar" : "" ) );

                // Created in the reverse order of the drops: Maintenance_CreateIndex comes before
                // Maintenance_CreateLinksOptimizeIndexes.
                updateActions.Add( new CreateDatabaseObjectAction<StoredProcedures>( StoredProcedures.Maintenance_CreateIndex, "Programmability.StoredProcedures", databaseEngine, "" ) );
                updateActions.Add( new CreateDatabaseObjectAction<StoredProcedures>( StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, "Programmability.StoredProcedures", databaseEngine, "" ) );

                // Index creation and optimization script 7 follow the procedure recreation within
                // the same block, keeping that order in the list.
                updateActions.Add( new CreateLinkIndexesAction() );
                updateActions.Add( new MaintenanceScriptsAction( "Maintenance.Optimization", 7, ScriptNumbersRange.LessOrEqual ) );
            }

            // Called with no version test here, between the < 15005 and < 15010 blocks; whatever
            // it appends lands at that position in the list.
            MaintenanceActionsFactory.CreateXmlOptimizationActions( configuration, updateActions );

            if( ( configuration.Context.DatabaseVersion < 15010 ) && IsMSSQL )
            {
                updateActions.Add( new MaintenanceScriptsAction( "Maintenance.Optimization", 14 ) );
            }

            // Also called unconditionally at this position, after the SQL Server optimization
            // script 14.
            MaintenanceActionsFactory.CreateAvoidDeadlocksActions( configuration, updateActions );

            // Oracle-only counterpart to the SQL Server and PostgreSQL procedure blocks; it runs
            // for every Oracle database version as far as this code goes.
            if( IsOracle )
            {
                SystemLogicActionsFactory.CreateOraclePackagesActions( configuration, updateActions );
            }

            if( configuration.Context.DatabaseVersion < 15022 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.Correction, Guid.Parse( "720aa549-0781-45a6-881d-71ddebdcbec9" ) ) );
            }

            // The only inclusive comparison in the file: a SQL Server database at exactly 15028
            // still gets scripts 17 and 18, while one at 15029 does not.
            if( ( configuration.Context.DatabaseVersion <= 15028 ) && IsMSSQL )
            {
                updateActions.Add( new MaintenanceScriptsAction( "Maintenance.Optimization", 17, 18 ) );
            }

            // Same drop-then-create pattern as the < 15005 block, for ObjectHasLink; here the name
            // comes from EnumToString rather than ToString.
            if( ( configuration.Context.DatabaseVersion < 15037 ) && ( IsMSSQL || IsPostgreSQL ) )
            {
                // The PostgreSQL signature includes an integer array parameter; SQL Server again
                // gets an empty string.
                updateActions.Add( new HiddenQueryAction( "Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.ObjectHasLink.EnumToString(), IsPostgreSQL ? "integer,integer,integer,integer,integer[]" : "" ) );
                updateActions.Add( new CreateDatabaseObjectAction<StoredProcedures>( StoredProcedures.ObjectHasLink, "Programmability.StoredProcedures", databaseEngine, "" ) );
            }

            if( configuration.Context.DatabaseVersion < 15039 )
            {
                updateActions.Add( new ConvertActionToCompanyLinkAction() );
            }

            if( configuration.Context.DatabaseVersion < 15043 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.User ) );
            }

            if( configuration.Context.DatabaseVersion < 15056 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.Administrate ) );
            }

            if( configuration.Context.DatabaseVersion < 15063 )
            {
                updateActions.Add( new FixGroupPrimaryKeyNamesAction() );
            }
        }

        /// <summary>
        /// Empty and parameterless; nothing is queued for version 16 thresholds.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsVersion16()
        {
        }

        /// <summary>
        /// Covers five-digit 17xxx thresholds followed by nine-digit 17xxxxxxx ones, all compared
        /// numerically in one sequence.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsVersion17( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            var configurationFileDirectory = Path.GetDirectoryName( configuration.Context.ConfigurationFilePath );

            var IsMSSQL = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isNomenclatureIncluded = configuration.IsNomenclatureIncluded();

            if( configuration.Context.DatabaseVersion < 17003 )
            {
                updateActions.Add( new FixGroupPrimaryKeyNamesAction() );
            }

            if( configuration.Context.DatabaseVersion < 17007 )
            {
                updateActions.Add( new CrossLinksCleanAction() );
            }

            // Two imports queued in one block, User first and then Administrate.
            if( configuration.Context.DatabaseVersion < 17008 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.User ) );
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.Administrate ) );
            }

            if( configuration.Context.DatabaseVersion < 17016 )
            {
                // ActionGuid is assigned by object initializer; several actions from here on carry
                // a fixed ActionGuid while older ones do not.
                updateActions.Add( new RebuildObjAVerIndexAsNotUniqueAction { ActionGuid = Guid.Parse( "6AFC8B9C-5B4C-4703-A24D-A2AE6A6887AB" ) } );
            }

            if( configuration.Context.DatabaseVersion < 17038 && IsMSSQL )
            {
                updateActions.Add( new UpdateAsymmetricAndDesktopLinksPrimaryKeysAction() );
            }

            // First nine-digit threshold: a database at 17040 is below 170002055 and gets this,
            // and every later nine-digit block in this helper also applies to it.
            if( configuration.Context.DatabaseVersion < 170002055 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.Administrate, SystemAccessGroups.ReferenceObject.Author ) { ActionGuid = Guid.Parse( "34809C7E-D1C3-4746-AE35-227BDDC6C818" ) } );
            }

            if( configuration.Context.DatabaseVersion < 170003016 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, Guid.Parse( "720aa549-0781-45a6-881d-71ddebdcbec9" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 170004002 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.Reference.Administrate ) );
            }

            if( configuration.Context.DatabaseVersion < 170004008 )
            {
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "770d906c-5fc9-4bc7-a8aa-6d7f45dd5166" ) ) );
                updateActions.Add( new DeleteParameterGroupAction( Guid.Parse( "bad4aacb-5092-4f09-9afe-06d8ce4ed6df" ) ) );
            }

            if( configuration.Context.DatabaseVersion < 170200015 )
            {
                updateActions.Add( new RemoveObsoleteAccessCommandsAction() );
            }

            if( configuration.Context.DatabaseVersion < 170200021 )
            {
                updateActions.Add( new CreateLogicalObjectGuidIndexAction() );
            }

            if( configuration.Context.DatabaseVersion < 170200033 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.Reference.Author ) );
            }

            if( configuration.Context.DatabaseVersion < 170300008 )
            {
                updateActions.Add( new ConvertDesignContextAccessesAction() );
            }

            // This block and the next two queue UpdateConfigurationSettingsFieldsAction again, so
            // a database below 170300011 gets it three times and, with nomenclature, the
            // nomenclature conversion twice.
            if( configuration.Context.DatabaseVersion < 170300011 )
            {
                updateActions.Add( new UpdateConfigurationSettingsFieldsAction() );
                if( isNomenclatureIncluded )
                {
                    updateActions.Add( new ConvertNomenclatureLinkConfigurationFieldsAction() );
                }
            }

            // Same pair as the previous block; a database between 170300011 and 170400002 gets
            // only this copy.
            if( configuration.Context.DatabaseVersion < 170400003 )
            {
                updateActions.Add( new UpdateConfigurationSettingsFieldsAction() );
                if( isNomenclatureIncluded )
                {
                    updateActions.Add( new ConvertNomenclatureLinkConfigurationFieldsAction() );
                }
            }

            // Without the nomenclature conversion, unlike the two blocks above.
            if( configuration.Context.DatabaseVersion < 170400007 )
            {
                updateActions.Add( new UpdateConfigurationSettingsFieldsAction() );
            }

            if( configuration.Context.DatabaseVersion < 170400013 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.EditWithTrashClean ) );
            }

            if( configuration.Context.DatabaseVersion < 170400016 )
            {
                updateActions.Add( new CreateSourceRevisionNameFieldAction() );
            }

            if( configuration.Context.DatabaseVersion < 170400020 )
            {
                updateActions.Add( new UpdateDesignContextFieldsAction() );
            }

            if( configuration.Context.DatabaseVersion < 170400021 )
            {
                updateActions.Add( new UpdateSupportConfigurationSystemFieldsAction() );
            }

            if( configuration.Context.DatabaseVersion < 170400031 )
            {
                updateActions.Add( new ConvertStructureTypesAccessesAction() );
            }

            if( configuration.Context.DatabaseVersion < 170400058 )
            {
                // Seven groups imported in one action, reusing constants and one GUID that earlier
                // blocks imported separately.
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.ReferenceObject.Author, SystemAccessGroups.ReferenceObject.Administrate, SystemAccessGroups.ReferenceObject.Edit, SystemAccessGroups.ReferenceObject.ReadOnly, SystemAccessGroups.ReferenceObject.Correction, Guid.Parse( "720aa549-0781-45a6-881d-71ddebdcbec9" ), SystemAccessGroups.ReferenceObject.EditWithTrashClean ) );
            }

            if( configuration.Context.DatabaseVersion < 170500007 )
            {
                updateActions.Add( new AddAutoSelectRevisionFieldsAction() { ActionGuid = Guid.Parse( "9D989403-6ACF-41B9-9965-57841B5E2D12" ) } );
            }

            // Non-Oracle only; the version 18 helper queues an identical action with the same
            // ActionGuid for Oracle, so the two platform conditions keep at most one of them in
            // the list.
            if( configuration.Context.DatabaseVersion < 170500023 && configuration.Database.Platform != DatabaseServerType.Oracle )
            {
                // The resource name selects a text file; each tuple names the table, then
                // newParameterName, oldNameParameter and the old type id, in that element order.
                var renameSettingsAction = new RenameSettingsAction<SystemTables>( "Actions.Maintenance.RenameSettingsTypes.TypesSet.001.txt", new List<(SystemTables table, string newParameterName, string oldNameParameter, ParameterTypeId oldTypeId)>
                {
                    (
                        SystemTables.SettingParameterNames,
                        "XColumn",
                        "ColumnX",
                        ParameterTypeId.Int
                    )
                }, true )
                { ActionGuid = Guid.Parse( "48C328AD-1FA3-4D3F-AAA6-78212635693A" ) };

                updateActions.Add( renameSettingsAction );
            }

            // Unlike the block above it applies to every platform, and passes false as the last
            // constructor argument where the previous one passes true.
            if( configuration.Context.DatabaseVersion < 170500024 )
            {
                var renameSettingsAction = new RenameSettingsAction<SystemTables>( "Actions.Maintenance.RenameSettingsTypes.TypesSet.002.txt", new List<(SystemTables table, string newParameterName, string oldNameParameter, ParameterTypeId oldTypeId)>
                {
                    (
                        SystemTables.Settings,
                        "LastOpenedFilePath",
                        "MainWindowGeometry",
                        ParameterTypeId.UniqueIdentifier
                    )
                }, false )
                { ActionGuid = Guid.Parse( "D58330A4-EC63-4053-913C-9C4ABD1C1C90" ) };

                updateActions.Add( renameSettingsAction );
            }

            // Constructed with an object initializer only; no constructor arguments.
            if( configuration.Context.DatabaseVersion < 170500034 )
            {
                updateActions.Add( new ChangeMasterDataServersReferenceAction { ActionGuid = Guid.Parse( "1AE7F398-162C-49A3-91ED-8546591E27F7" ) } );
            }

            if( configuration.Context.DatabaseVersion < 170500035 )
            {
                updateActions.Add( new ImportAccessGroupsAction( configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses, SystemAccessGroups.SystemGroups.Administrate ) );
            }
        }

        /// <summary>
        /// Covers 180000003 onward; several blocks reuse actions or group GUIDs from earlier
        /// helpers with new ActionGuids or resource files.
        /// </summary>
        private static void AppendPostSystemObjectsUpdateActionsVersion18( SetupConfiguration configuration, SetupActionGroup updateActions )
        {
            var configurationFileDirectory = Path.GetDirectoryName(configuration.Context.ConfigurationFilePath);
            // Oracle counterpart of the non-Oracle rename in the version 17 helper, with the same
            // resource file, tuple and ActionGuid.
            if (configuration.Context.DatabaseVersion < 180000003 && configuration.Database.Platform == DatabaseServerType.Oracle)
            {
                var renameSettingsAction = new RenameSettingsAction<SystemTables>("Actions.Maintenance.RenameSettingsTypes.TypesSet.001.txt", new List<(SystemTables table, string newParameterName, string oldNameParameter, ParameterTypeId oldTypeId)>
                {
                    (
                        SystemTables.SettingParameterNames,
                        "XColumn",
                        "ColumnX",
                        ParameterTypeId.Int
                    )
                }, true)
                { ActionGuid = Guid.Parse("48C328AD-1FA3-4D3F-AAA6-78212635693A") };

                updateActions.Add(renameSettingsAction);
            }

            // Imports four Reference groups in one action with its own fixed ActionGuid.
            if (configuration.Context.DatabaseVersion < 180000004)
            {
                updateActions.Add(
                    new ImportAccessGroupsAction(configurationFileDirectory, configuration.Switches.OverrideUserDefinedAccesses,
                        SystemAccessGroups.Reference.Administrate,
                        SystemAccessGroups.Reference.Author,
                        SystemAccessGroups.Reference.Edit,
                        SystemAccessGroups.Reference.View) { ActionGuid = Guid.Parse("98120099-C125-4F72-BB6B-931BE8A88895") }
                );
            }

            if (configuration.Context.DatabaseVersion < 180000005)
            {
                // Receives the whole configuration as well as the directory, unlike the import
                // actions, which receive only the directory and the override flag.
                updateActions.Add(new ImportWindowsInCompatibilityModeAction(configurationFileDirectory, configuration));
            }

            // Six group GUIDs imported; the < 180001004 and < 180001034 blocks import overlapping
            // lists, so a database below 180000022 gets all three imports queued.
            if (configuration.Context.DatabaseVersion < 180000022)
            {
                // Guid.Parse ignores letter case, so the uppercase last GUID here equals the
                // lowercase one used in the later import lists.
                updateActions.Add(new ImportAccessGroupsAction(configurationFileDirectory,
                    configuration.Switches.OverrideUserDefinedAccesses,
                        Guid.Parse("595ed941-f532-4b44-bb9c-13d5a3f48d3c"),
                        Guid.Parse("d8e18e69-266c-41de-95be-926a918584fa"),
                        Guid.Parse("39153a87-d5e4-45d5-be34-d5dae77c52ec"),
                        Guid.Parse("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983"),
                        Guid.Parse("9bbf158e-0810-456b-b8c4-4b9214f8c13c"),
                        Guid.Parse("91C06F2A-CA52-4CCD-A8DE-E257D02E660E")));
            }

            if (configuration.Context.DatabaseVersion < 180000036)
            {
                updateActions.Add(new AddIndexAction(SystemTables.EventHandlersInheritance, "UK_EventHandlersInheritance"));
            }

            if (configuration.Context.DatabaseVersion < 180000048)
            {
                updateActions.Add(new AddRevisionsContainerFieldAction());
            }

            if (configuration.Context.DatabaseVersion < 180000059)
            {
                updateActions.Add(new AddRevisionsContainerFieldToLogicalObjectGuidIndexAction());
            }

            if (configuration.Context.DatabaseVersion < 180000097)
            {
                // Sets ActionName as well as ActionGuid; no other action in this file sets
                // ActionName.
                updateActions.Add(new AddFileHistoryPrimaryKeyAction { ActionGuid = Guid.Parse("37931E01-13A9-4B96-A199-D7287BDDBCE9"), ActionName = "AddFileHistoryPrimaryKeyAction" });
            }

            // Two class GUID changes queued in one block, each with its own ActionGuid; each pair
            // of GUIDs is passed in the same positional order.
            if (configuration.Context.DatabaseVersion < 180000107)
            {
                updateActions.Add(new ChangeClassGuidAction(Guid.Parse("fbe5354b-cd77-452f-a098-ee416da33b69"), Guid.Parse("756b040d-a0d2-4ffe-b550-627109d8d9b5")) { ActionGuid = Guid.Parse("3FC55A8F-E2CA-42B1-89D1-E17AA4F98F27") });
                updateActions.Add(new ChangeClassGuidAction(Guid.Parse("950992a6-1287-4a00-9e62-4c54d7ff41a6"), Guid.Parse("8efe210a-e8d5-4819-82b6-6dfd35d77374")) { ActionGuid = Guid.Parse("0BC79EBA-AF67-4F7A-8C5B-2028913F457F") });
            }

            if (configuration.Context.DatabaseVersion < 180001001)
            {
                updateActions.Add(new RenameAutoFilterCriteriaAction() { ActionGuid = Guid.Parse("7DEA49BF-ED75-4B9B-9E7C-35FCC0DE3268") });
            }

            // Adds one GUID compared with the < 180000022 list; it is the same group imported
            // alone in the < 13045 block.
            if (configuration.Context.DatabaseVersion < 180001004)
            {
                updateActions.Add(new ImportAccessGroupsAction(configurationFileDirectory,
                    configuration.Switches.OverrideUserDefinedAccesses,
                        Guid.Parse("595ed941-f532-4b44-bb9c-13d5a3f48d3c"),
                        Guid.Parse("d8e18e69-266c-41de-95be-926a918584fa"),
                        Guid.Parse("39153a87-d5e4-45d5-be34-d5dae77c52ec"),
                        Guid.Parse("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983"),
                        Guid.Parse("efea5cc4-def7-43bb-ba73-4ff9849f6995"),
                        Guid.Parse("9bbf158e-0810-456b-b8c4-4b9214f8c13c"),
                        Guid.Parse("91c06f2a-ca52-4ccd-a8de-e257d02e660e")));
            }

            if (configuration.Context.DatabaseVersion < 180001013)
            {
                updateActions.Add(new ConvertSigningParametersDataFromClassAttributesAction { ActionGuid = Guid.Parse("076E3896-E5F4-4B56-BB9D-B222B492CAA6") });
            }

            if (configuration.Context.DatabaseVersion < 180001015)
            {
                updateActions.Add(new UpdateCharacteristicsUsageAction { ActionGuid = Guid.Parse("3120A5C2-3C8B-4AF1-A531-D82E5A237580") });
            }

            if (configuration.Context.DatabaseVersion < 180001021)
            {
                updateActions.Add(new DeleteProductSeriesCriteria());
            }

            if (configuration.Context.DatabaseVersion < 180001023)
            {
                updateActions.Add(new DeleteApplicabilityConditionSetObjectsAction());
            }

            // Repeats the two rename definitions from the version 17 helper with resource sets 003
            // and 004 and new ActionGuids, so a database below 170500024 gets both the old and the
            // new pair.
            if (configuration.Context.DatabaseVersion < 180001026)
            {
                var renameSettingsAction = new RenameSettingsAction<SystemTables>("Actions.Maintenance.RenameSettingsTypes.TypesSet.003.txt", new List<(SystemTables table, string newParameterName, string oldNameParameter, ParameterTypeId oldTypeId)>
                {
                    (
                        SystemTables.SettingParameterNames,
                        "XColumn",
                        "ColumnX",
                        ParameterTypeId.Int
                    )
                }, true)
                { ActionGuid = Guid.Parse("358C7C14-9A33-46DE-A7C4-2E81181EA5ED") };

                updateActions.Add(renameSettingsAction);


                // The variable is reassigned only after the first instance was added, so both
                // instances stay in the list.
                renameSettingsAction = new RenameSettingsAction<SystemTables>("Actions.Maintenance.RenameSettingsTypes.TypesSet.004.txt", new List<(SystemTables table, string newParameterName, string oldNameParameter, ParameterTypeId oldTypeId)>
                {
                    (
                        SystemTables.Settings,
                        "LastOpenedFilePath",
                        "MainWindowGeometry",
                        ParameterTypeId.UniqueIdentifier
                    )
                }, false)
                { ActionGuid = Guid.Parse("6676E3A1-466F-4D2B-A278-05BC8BCB9243") };

                updateActions.Add(renameSettingsAction);
            }

            if (configuration.Context.DatabaseVersion < 180001030)
            {
                updateActions.Add(new AddIsStandaloneProductFieldAction { ActionGuid = Guid.Parse("C88CC0EE-8FBB-444A-977E-252F50C4B391") });
            }

            if (configuration.Context.DatabaseVersion < 180001031)
            {
                updateActions.Add(new UpdateInstancesReferencesAccessAction { ActionGuid = Guid.Parse("BAB94FB0-8C56-475D-AECE-41FCFA9DB0CD") });
            }

            if(configuration.Context.DatabaseVersion < 180001032)
            {
                updateActions.Add(new AddMappingTypeToExistingInstancesAction { ActionGuid = Guid.Parse("BEFADA7B-F697-4F32-91F5-40D023A66FDF") });
            }

            // Three actions queued in one block: the import first, then the instance access group
            // addition, then the removal.
            if (configuration.Context.DatabaseVersion < 180001034)
            {
                updateActions.Add(new ImportAccessGroupsAction(configurationFileDirectory,
                    configuration.Switches.OverrideUserDefinedAccesses,
                        Guid.Parse("595ed941-f532-4b44-bb9c-13d5a3f48d3c"),
                        Guid.Parse("d8e18e69-266c-41de-95be-926a918584fa"),
                        Guid.Parse("39153a87-d5e4-45d5-be34-d5dae77c52ec"),
                        Guid.Parse("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983"),
                        Guid.Parse("9bbf158e-0810-456b-b8c4-4b9214f8c13c"),
                        Guid.Parse("720aa549-0781-45a6-881d-71ddebdcbec9"),
                        Guid.Parse("91c06f2a-ca52-4ccd-a8de-e257d02e660e"))
                { ActionGuid = Guid.Parse("1B4575D7-1EFE-4248-BF25-FADC21E70486") });
                // Queued after the import in the same block, so in list order it follows the
                // import.
                updateActions.Add(new AddInstanceObjectChangeAccessGroupAction { ActionGuid = Guid.Parse("8003E5AF-9470-4C60-87E3-B60BAFDF42FF") });
                updateActions.Add(new RemoveObjectAndAuthorInstancesAccessAction { ActionGuid = Guid.Parse("04B44AE8-6AF6-44C6-A0AC-80B824E62CFA") });
            }
        }

        /// <summary>
        /// Tests a threshold across the two version schemes: the three-digit value for databases
        /// below 13000 and the five-digit value for those at or above 13000.
        /// </summary>
        private static bool CheckDbVersion13( int databaseVersion, int version12, int version13 )
        {
            // With version12 = 160 and version13 = 13007: 150 gives true (first clause), 12500
            // gives false (neither clause), 13003 gives true (second clause), 13007 gives false.
            // Values between version12 and 12999 are excluded.
            return ( databaseVersion < version12 ) ||
                   ( ( databaseVersion >= 13000 ) && ( databaseVersion < version13 ) );
        }
    }
}

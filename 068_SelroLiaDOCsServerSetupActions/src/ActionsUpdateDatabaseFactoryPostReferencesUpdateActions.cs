/*
 * Builds the ordered list of post-update steps that the database update runs after references are
 * updated, based on the platform, the stored database version and whether nomenclature is
 * included. One public method checks the platform against a fixed list and computes three flags
 * once. It then walks a long chain of independent version thresholds and appends an action to the
 * caller's group for each one the current database has not yet passed. A few steps are added on
 * every run, and two maintenance factories add their own actions into the same group. The order of
 * the if blocks is the order in which actions land in the group.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;


namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Stateless apart from the read-only platform list, so concurrent calls share nothing but that
    /// list and whatever they pass in.
    /// </summary>
    internal static class ActionsUpdateDatabaseFactoryPostReferencesUpdateActions
    {
        /// <summary>
        /// Adds to the group passed in and returns nothing, so callers see the result only through
        /// the group. Configuration, its Database and its Context must be non-null or the property
        /// reads throw. Example: a PostgreSql database at 170500030 skips every threshold up to
        /// 170500026. It gets actions from 170500031 onward (ChangeStartEndDates,
        /// GeneralizeDefaultStartEndDates, StructuredDocumentsRtfToHtml,
        /// UpdateSelectReferenceObjectDialogSettings and the 18xxxxxxx steps). It also gets
        /// DeleteDoubleParameterListValues, because 170500030 is at least 170200030.
        /// </summary>
        public static void AppendPostReferencesUpdateActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // The check runs before anything is appended, so an unsupported platform leaves the
            // group exactly as the caller passed it. The exception message carries the platform
            // text from EnumToString.
            if (!_supportedPlatforms.Contains(configuration.Database.Platform))
                throw new NotSupportedException("Platform: " + configuration.Database.Platform.EnumToString());

            // The platform flags and the nomenclature flag are read once up front, so every later
            // branch uses the same values even if the configuration changes while the list is
            // being built.
            bool isMSSQL = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isOracle = configuration.Database.Platform == DatabaseServerType.Oracle;
            bool nomenclatureIncluded = configuration.IsNomenclatureIncluded();

            // Each block compares the stored version with a fixed threshold and adds its steps
            // only while the database is below it. A database at 94 therefore also passes every
            // later threshold and gets the full chain, while one at 95 skips just this block.
            if (configuration.Context.DatabaseVersion < 95)
            {
                // Only the first of these three query actions takes a display text. The two hidden
                // ones are given only a script name and no validation mode.
                actions.Add(new QueryAction("Update.PostUpdateSignatures", SqlValidatorMode.None, Texts.UpdatingSignatures));
                actions.Add(new HiddenQueryAction("Update.PostUpdateUsersHierarchy", SqlValidatorMode.None));
                actions.Add(new HiddenQueryAction("Update.PostUpdateNomenclatureHierarchy", SqlValidatorMode.None));
            }

            if (configuration.Context.DatabaseVersion < 100)
            {
                // The BOM conversion is appended before the two parameter group deletions, so
                // within the group it comes first.
                actions.Add(new ConvertBomSectionsAction());
                actions.Add(new DeleteParameterGroupAction(new Guid("690aa86a-d116-44bd-9ab1-88a32ee009c9")));
                actions.Add(new DeleteParameterGroupAction(new Guid("81c9fae1-670d-4504-bbe1-4d4a69829329")));
            }

            if (configuration.Context.DatabaseVersion < 124)
            {
                // One target is named through SystemParameterGroups and the other by a literal
                // identifier. Both get the same default access action.
                actions.Add(new SetDefaultParameterGroupAccessAction(SystemParameterGroups.RegistrationJournal));
                actions.Add(new SetDefaultParameterGroupAccessAction(new Guid("2158039e-d86d-44af-b384-761bc7f233fb")));
            }

            if (configuration.Context.DatabaseVersion < 145)
                actions.Add(new ActivateSimpleHierarchyReferencesAction(Texts.TreeReferenceOptimization));

            if (configuration.Context.DatabaseVersion < 157)
                actions.Add(new UpdateProjectStylesColor());

            // Version values come in two ranges here, small ones below 13000 and ones from 13000
            // up. The helper takes one bound for each range and is true below the first bound, or
            // inside 13000 up to but not including the second.
            bool CheckDbVersion13(int databaseVersion, int version12, int version13)
            {
                // && binds tighter than ||, so this reads as below version12, or at least 13000
                // and below version13. Example with 158 and 13006: 100 gives true, 200 gives
                // false, 13003 gives true, and 13006 gives false.
                return databaseVersion < version12 || databaseVersion >= 13000 && databaseVersion < version13;
            }

            // Uses the two-range helper, unlike the plain single-threshold checks around it.
            if (CheckDbVersion13(configuration.Context.DatabaseVersion, 158, 13006))
                actions.Add(new ConvertTPOrderAction());

            if (configuration.Context.DatabaseVersion < 162)
                actions.Add(new ConvertTPNumerationAction());

            if (configuration.Context.DatabaseVersion < 14006)
                actions.Add(new UpdateDefaultConfigurationLinksAction());

            if (configuration.Context.DatabaseVersion < 14016)
                actions.Add(new RenameClassObjectAction(new Guid("c17ed0b8-01b1-4cd9-b6e8-0327ba581ecd"), Texts.Calendar2010));

            if (configuration.Context.DatabaseVersion < 14024)
            {
                actions.Add(new ConvertProcessActionsAction());
                actions.Add(new DeleteParameterGroupAction(new Guid("a4db6fd0-a4d1-4c5e-9972-895da45c288c")));
            }

            if (configuration.Context.DatabaseVersion < 14026)
                actions.Add(new ConvertActionsReferenceAction());

            if (configuration.Context.DatabaseVersion < 14055)
                actions.Add(new ChangeLinkAction(new Guid("454c9856-189f-4a53-a2d5-0691dc34c85e"), new Guid("6b18c3fc-7cd1-4ece-a526-cacad8101f09"), new Guid("9f22f919-09f8-416c-876c-c52f4fbb36cd"), new[] { new Guid("dc1cf2a0-6c01-400d-9a42-9642b7496404") }));

            if (configuration.Context.DatabaseVersion < 14088)
                actions.Add(new ConvertProcessIsDebugParameterAction());

            if (configuration.Context.DatabaseVersion < 14100)
                actions.Add(new ConvertProcessWaitingAllExecutorsParameterAction());

            // Added only when both conditions hold, so PostgreSql and Oracle databases below 14104
            // never receive this action.
            if (configuration.Context.DatabaseVersion < 14104 && isMSSQL)
                actions.Add(new InitVisibleAttachmentCountAction());

            if (configuration.Context.DatabaseVersion < 15000)
                actions.Add(new ConvertNavigationPanelAction());

            if (configuration.Context.DatabaseVersion < 15018)
                actions.Add(new ConvertViewGuidFieldAction());

            // Not tied to any version, so every run on Oracle appends the package actions at this
            // point in the sequence, after the 15018 step and before the 15035 one.
            if (isOracle)
                SystemLogicActionsFactory.CreateOraclePackagesActions(configuration, actions);

            // Restricted to SqlServer, like the attachment count step above.
            if (configuration.Context.DatabaseVersion < 15035 && isMSSQL)
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 20));

            // Steps joined with nomenclatureIncluded are skipped entirely when nomenclature is
            // absent, even on an old database.
            if (configuration.Context.DatabaseVersion < 17023 && nomenclatureIncluded)
                actions.Add(new UpdateStructureTypesInNomenclatureAction());

            if (configuration.Context.DatabaseVersion < 17029)
                actions.Add(new ConvertCommonFoldersAction());

            if (configuration.Context.DatabaseVersion < 17042)
                actions.Add(new ConvertControlPointHideFigureAction());

            if (configuration.Context.DatabaseVersion < 170002053)
                actions.Add(new SetOwnerSupportInReferencesWithAuthorAccessAction());

            if (configuration.Context.DatabaseVersion < 170003005)
                actions.Add(new ClearDefaultClientConfigurationNameAction());

            if (configuration.Context.DatabaseVersion < 170003013)
            {
                actions.Add(new RemoveMandatorySupportInReferencesAction());
                actions.Add(new SetMandatorySupportInReferencesAction());
            }

            if (configuration.Context.DatabaseVersion < 170003014)
            {
                actions.Add(new DeleteParameterListValuesAction(new Guid("45bc3bf0-88cf-4b46-b951-b1e07a5d7fcb"), new[] { new Guid("22aef1c0-eb62-45ec-982c-7a92e848f2ba"), new Guid("b4f2a3a8-7bc2-4e93-9544-a5d9897ee075") }));
            }

            // Appended before the unconditional set below, so on an older database the group
            // clears the PDM object name and then sets it again.
            if (configuration.Context.DatabaseVersion < 170003015 && nomenclatureIncluded)
                actions.Add(new ClearPdmObjectNameAction());

            // No version check, so every run that includes nomenclature appends this action.
            if (nomenclatureIncluded)
                actions.Add(new SetPdmObjectNameAction());

            // Called on every run with no platform test here. Whatever it appends lands after the
            // PDM name step and before the 170200007 step.
            MaintenanceActionsFactory.OptimizeOracleReferences(configuration, actions);

            if (configuration.Context.DatabaseVersion < 170200007)
                actions.Add(new ConvertCalendarCategoriesAction());

            if (configuration.Context.DatabaseVersion < 170200017)
            {
                // Inside this block only the applicability conversion depends on nomenclature. The
                // parameter group deletion is added whenever the version is below the threshold.
                if (nomenclatureIncluded)
                    actions.Add(new ConvertNomenclatureApplicabilityAction());

                actions.Add(new DeleteParameterGroupAction(new Guid("fff32559-ef02-4e31-88fa-da36c23985da")));
            }

            if (configuration.Context.DatabaseVersion < 170200019)
            {
                actions.Add(new ConvertApplicabilityProductsAction());
                // Parameter removal is appended right after the products conversion, so in the
                // group the conversion comes before the deletion. The list overload takes several
                // parameter identifiers at once.
                actions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.ApplicabilityInProducts, new List<Guid>
                {
                    new Guid("32736ec8-8d3c-4693-b7d6-a9f5092c6742"),
                    new Guid("3f3bfcb6-6b0d-44c9-9b9b-34020bae402c")
                }));
            }

            if (configuration.Context.DatabaseVersion < 170200027)
            {
                actions.Add(new ConvertApplicabilityConditionsFieldAction());
                // Single-identifier overload of the same deletion action.
                actions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.NomenclatureHierarchy, new Guid("d37d6926-b867-41f7-ae4a-6fa7d974c08f")));
            }

            if (configuration.Context.DatabaseVersion < 170200035)
                actions.Add(new UpdateMacrosDialogPagesAction());
            // Any database below 170300009 also passes the check at 192, so it gets this same
            // action appended twice. A database from 170300009 up to 170400012 gets it only once.
            if (configuration.Context.DatabaseVersion < 170300009)
                actions.Add(new UpdateConfigurationSettingsFieldsAction());


            if (configuration.Context.DatabaseVersion < 170400005)
                actions.Add(new SetCredentialsSupportInReferencesAction());

            if (configuration.Context.DatabaseVersion < 170400006)
                actions.Add(new UpdateAssociationParametersInApplicationsRelationsAction());

            if (configuration.Context.DatabaseVersion < 170400008)
                actions.Add(new SetApplicabilityReferenceGuidAction());

            if (configuration.Context.DatabaseVersion < 170400011)
            {
                // These scheme actions are written with their namespace path, Update.Schemes,
                // rather than brought in by a using directive.
                actions.Add(new Update.Schemes.AttachDefaultShapeSetsToStencilsAction());
                actions.Add(new Update.Schemes.SetShapeGuidToShapeTemplateAction());
                actions.Add(new Update.Schemes.SetShapeGuidToSchemeShapeAction());
                actions.Add(new DeleteParametersFromGroupAction(new Guid("82c4634c-f81a-4aeb-94e6-317971b60baf"), new List<Guid>
                {
                    new Guid("a7206bb8-4990-43a3-893b-2775153c1bbe")
                }));

                actions.Add(new DeleteParametersFromGroupAction(new Guid("6bef4b64-5b6d-41a3-a685-989b6edfab67"), new List<Guid>
                {
                    new Guid("b1c83ec6-2dc1-4019-b280-b2d99f3c1472")
                }));
            }
            // Holds the second entry of UpdateConfigurationSettingsFieldsAction, described at 164.
            if (configuration.Context.DatabaseVersion < 170400013)
            {
                actions.Add(new UpdateConfigurationSettingsFieldsAction());
            }

            if (configuration.Context.DatabaseVersion < 170400063)
                actions.Add(new ClearDefaultParameterGroupIconAction());

            if (configuration.Context.DatabaseVersion < 170400065)
                actions.Add(new FixCredentialTargetsAccessOwnerAndAccessPK());

            if (configuration.Context.DatabaseVersion < 170400070)
                actions.Add(new ChangeLinkUserDialogToParamInReportsAction());

            if (configuration.Context.DatabaseVersion < 170400074 && nomenclatureIncluded)
                actions.Add(new SetPdmObjectNameWithVariantAction());

            if (configuration.Context.DatabaseVersion < 170500001)
                actions.Add(new AddReferenceWinFormsForMacros());

            if (configuration.Context.DatabaseVersion < 170500037)
                actions.Add(new StructuredDocumentsRtfToHtmlAction());

            // This is the only test that selects newer databases instead of older ones. Databases
            // below 170200030 never get this step. It also sits out of numeric order, between the
            // 170500037 and 170500011 checks.
            if (configuration.Context.DatabaseVersion >= 170200030)
                actions.Add(new DeleteDoubleParameterListValuesAction());

            if (configuration.Context.DatabaseVersion < 170500011 && nomenclatureIncluded)
                actions.Add(new AttachFilesFromLinkedReferencesToNomenclatureAction());

            // From here down the thresholds again rise in order, so a lower version still picks up
            // every later step.
            if (configuration.Context.DatabaseVersion < 170500026)
                actions.Add(new AlterRevisionSystemFieldsLengthAction());

            if (configuration.Context.DatabaseVersion < 170500027)
                actions.Add(new AddIndexForLogicalObjectGuidFieldAction());

            if (configuration.Context.DatabaseVersion < 170500031)
                actions.Add(new ChangeStartEndDatesNullableAction());

            if (configuration.Context.DatabaseVersion < 170500032)
                actions.Add(new GeneralizeDefaultStartEndDatesAction());

            if (configuration.Context.DatabaseVersion < 170500039)
                actions.Add(new UpdateSelectReferenceObjectDialogSettingsAction());

            if (configuration.Context.DatabaseVersion < 180000009)
                actions.Add(new UpdateProjectElementStylesSettings());

            if (configuration.Context.DatabaseVersion < 180000020)
                actions.Add(new SetDefaultConfiguratorAction());

            if (configuration.Context.DatabaseVersion < 180000021)
                actions.Add(new DeleteIndexForDesignContextInComplexHierarchyFieldAction());

            if (configuration.Context.DatabaseVersion < 180000034)
                actions.Add(new ClearOriginalIdsForMainContextObjectsAction());

            if (configuration.Context.DatabaseVersion < 180000035)
                actions.Add(new ConvertProductsClassifierAction());

            if (configuration.Context.DatabaseVersion < 180000041)
                actions.Add(new UpdateControlPointOffsetType());

            if (configuration.Context.DatabaseVersion < 180000043)
                actions.Add(new AddSupportActivityDatesBySupportConfigurationSettingsAction());

            if (configuration.Context.DatabaseVersion < 180000045)
                actions.Add(new AddSupportApplicabilityBySupportConfigurationSettingsAction());

            if (configuration.Context.DatabaseVersion < 180000066)
                actions.Add(new SetMainDesignContextAsParentForCustomDesignContextAction());

            if (configuration.Context.DatabaseVersion < 180000067)
                actions.Add(new DeleteParameterGroupAction(new Guid("662063D2-5C67-4C09-B688-993A72807A44")));

            if (configuration.Context.DatabaseVersion < 180000071)
                actions.Add(new UpdateStructureTypesAction());

            if (configuration.Context.DatabaseVersion < 180000073)
                actions.Add(new DisableStructureTypesInParameterGroupsAction());

            if (configuration.Context.DatabaseVersion < 180000076)
                actions.Add(new SetDefaultStateChangeAlgorithmForExistingProjectsAction());

            if (configuration.Context.DatabaseVersion < 180000096)
            {
                // The typical configuration fields update is appended before the removal of
                // thirteen parameters from TypicalConfigurationSettings, so in the group the
                // update comes first.
                actions.Add(new UpdateTypicalConfigurationFieldsActions());
                actions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.TypicalConfigurationSettings, new List<Guid>
                {
                    new Guid("83b4dae3-06f3-446e-9f29-ab4f0f7db5dd"),
                    new Guid("cde93b1d-6b67-4de5-8a79-7d60960b7c4f"),
                    new Guid("7d3172af-2e37-4c16-a132-17814e3fb5ec"),
                    new Guid("434c7e3d-0e9e-4ceb-8020-606bda55b696"),
                    new Guid("edcb3965-694c-4681-be9c-9cc2f28a3155"),
                    new Guid("5b1d0c66-8b12-486a-8984-9023569db786"),
                    new Guid("307565c2-0a08-4dfe-8663-dc5282e248a6"),
                    new Guid("f286e4b8-2dc8-4d87-b158-d2df235ba55e"),
                    new Guid("0a01ab45-7359-4349-b220-064e218bdeae"),
                    new Guid("b733cd59-1cad-43fb-ad85-715e22008479"),
                    new Guid("d6a65232-c25e-4df0-98b5-651e05f9f7a7"),
                    new Guid("5e49374e-a754-434f-b3dd-901ff83f89f4"),
                    new Guid("33cadb90-c345-490f-ad57-2e8e079de9e3"),
                }));
            }

            // Only for nomenclature databases. The three conversion and attach actions are
            // appended ahead of the deletions of the RevisionNames and NomenclatureTypes fields,
            // the NomenclatureRules table and obsolete nomenclature data.
            if (configuration.Context.DatabaseVersion < 180000101 && nomenclatureIncluded)
            {
                actions.Add(new ConvertNomenclatureLinkedTypeSettingsAction());
                actions.Add(new AttachLinkedDocumentsFromDocumentsToNomenclatureAction());
                actions.Add(new AttachMainMaterialFromDocumentsToNomenclatureAction());
                actions.Add(new DeleteSystemTableFieldAction("RevisionNames", "LinkedClassID"));
                actions.Add(new DeleteSystemTableFieldAction("RevisionNames", "LinkedInheritClasses"));
                actions.Add(new DeleteSystemTableFieldAction("NomenclatureTypes", "SupportsNomenclature"));
                actions.Add(new DeleteSystemTableAction("NomenclatureRules"));
                actions.Add(new DeleteObsoleteNomenclatureDataAction());
            }

            if (configuration.Context.DatabaseVersion < 180000102)
            {
                // Two update-then-delete pairs. Each pair passes the same parameter identifier to
                // both actions, so in the group a parameter is handed to the planning category
                // update before it is removed from its group.
                actions.Add(new UpdateResourcesUsedPlanningCategoryAction(SystemParameterGroups.ResourcesUsed, new Guid("4227e515-66a4-43ae-9418-346854748986"), SystemParameterGroups.ResourcesUsedPlanningCategoryLink));
                actions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.ResourcesUsed, new Guid("4227e515-66a4-43ae-9418-346854748986")));
                actions.Add(new UpdateResourcesUsedPlanningCategoryAction(SystemParameterGroups.ProjectResourceStyles, new Guid("072869aa-e165-48b4-a1c6-49b4939cb7ce"), SystemParameterGroups.ProjectResourceStylePlanningCategoryLink));
                actions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.ProjectResourceStyles, new Guid("072869aa-e165-48b4-a1c6-49b4939cb7ce")));
            }

            if (configuration.Context.DatabaseVersion < 180001017)
                actions.Add(new SetLinkObjectAction(SystemParameterGroups.AutorunMacro, new Guid("9fa63fca-9189-444e-9222-9866e534bba7")));

            // Several later steps set ActionGuid through an object initializer. It is an extra
            // property set after construction, not a constructor argument.
            if (configuration.Context.DatabaseVersion < 180001018)
                actions.Add(new ChangeRevisionNameNullableAction()
                {
                    ActionGuid = new Guid("0D9A0C39-1574-4C55-A05E-D50A3C978209")
                });

            if (configuration.Context.DatabaseVersion < 180001022)
                actions.Add(new DeleteParameterGroupAction(new Guid("7307f8cf-9671-4752-b4fe-a8f487362f32")));

            if (configuration.Context.DatabaseVersion < 180001024)
                actions.Add(new DeleteParameterGroupAction(new Guid("231591b7-9499-4ef6-94d2-646918d331f5")));

            if (configuration.Context.DatabaseVersion < 180001025)
                actions.Add(new ConvertUserParametersDateAction());

            if (configuration.Context.DatabaseVersion < 180001027)
                actions.Add(new DeleteDublicatesLibrarySettingsAction());

            if (configuration.Context.DatabaseVersion < 180001033)
                actions.Add(new AddAltRepsFieldsToNomenclatureInstanceReferenceAction()
                {
                    ActionGuid = new Guid("8EE8E1B4-9148-4F4F-A742-AA387A4AB215")
                });

            // This step is guarded by nomenclatureIncluded, while the 180002004 step after it is
            // not.
            if (configuration.Context.DatabaseVersion < 180002002 && nomenclatureIncluded)
                actions.Add(new ConvertDataToNewLinksOptionsAction()
                {
                    ActionGuid = new Guid("1A2B3C4D-5E6F-7A8B-9C0D-1E2F3A4B5C6D")
                });

            if (configuration.Context.DatabaseVersion < 180002004)
                actions.Add(new DeleteCharacteristicsUsagesForVariablesAction()
                {
                    ActionGuid = new Guid("467FF110-054F-4BDB-9CAD-873DA147E8A3")
                });

            if (configuration.Context.DatabaseVersion < 180002006 && nomenclatureIncluded)
                actions.Add(new ConvertApplicabilityAction()
                {
                    ActionGuid = new Guid("82441C34-6D57-464C-90C0-91108DB0246F")
                });

            // Always called last, so anything it adds ends up after every version-gated step in
            // the group.
            MaintenanceActionsFactory.OptimizeUsingInStructuresIndexesStage1(configuration, actions);
        }

        /// <summary>
        /// Only these three platforms pass the check at the top of the method. Any other
        /// DatabaseServerType value causes a NotSupportedException before any action is added.
        /// </summary>
        private static readonly List<DatabaseServerType> _supportedPlatforms = new List<DatabaseServerType>
        {
            DatabaseServerType.SqlServer,
            DatabaseServerType.PostgreSql,
            DatabaseServerType.Oracle
        };
    }
}

/*
 * Maps parameter-group Guids to factories that supply specialised reference, class-tree, filter
 * and event behaviour, and falls back to the generic Reference and ClassTree when a group has no
 * entry. A fixed table of built-in factories is built the first time the class is used. Register
 * adds further entries at run time, and RegisterSpecialReferenceObjectType adds object types to
 * the per-entry dictionary of an existing entry. Every table lookup goes through FindType under
 * the table's SyncRoot lock, while each entry's dictionary is locked on its own SyncRoot. The
 * reserved object-type Guids of the built-in factories are collected once into a set that blocks
 * registration for them and makes lookups for them return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;
using SelroLia.DOCs.References.ApplicationRelation;
using SelroLia.DOCs.References.CachingFileServer;
using SelroLia.DOCs.References.instanceConversionServices;
using SelroLia.DOCs.References.MacroRunHistory;
using SelroLia.DOCs.References.MaterialMark;
using SelroLia.DOCs.References.MaterialMarkPhysicalProperties;
using SelroLia.DOCs.References.MaterialsVisualProperties;
using SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords;
using SelroLia.DOCs.References.Nomenclature.OptionRecords;
using SelroLia.DOCs.References.PhysicalStructure;
using SelroLia.DOCs.References.ProductStructure;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal
{
    /// <summary>
    /// All state here is static and shared by the whole process. The class offers no way to remove
    /// an entry or a registered object type, so anything added stays until the process ends.
    /// </summary>
    internal static class ReferenceManager
    {
        /// <summary>
        /// Only the static constructor writes to this set, and it reads only the built-in table, so
        /// it never holds Guids reserved by factories added later through Register. The runtime
        /// finishes the static constructor before any other member runs, and the reads take no
        /// lock.
        /// </summary>
        private static readonly HashSet<Guid> _initialSpecialReferenceObjectTypes = new HashSet<Guid>();
        #region SpecialReference factories

        /// <summary>
        /// Each entry pairs a key Guid with a factory; the key is a system parameter group, a
        /// reference id or a relation key. ToDictionary throws ArgumentException if two entries
        /// share a Guid, and here that surfaces as a TypeInitializationException on first use of
        /// the class. The SortedList keeps keys in order, so TryGetValue is a binary search while
        /// Add shifts every later entry. Each ReferenceType asks its factory for reserved
        /// object-type Guids while it is built. Field initializers run in textual order, so the
        /// reserved set above already exists when this runs.
        /// </summary>
        private static readonly SortedList<Guid, ReferenceType> _specialReferences = new SortedList<Guid, ReferenceType>(
            new ReferenceType[]
            {
                new ReferenceType(SystemParameterGroups.Files, new SelroLia.DOCs.Model.References.Files.FileReference.Factory()),
                new ReferenceType(SystemParameterGroups.FileServers, new SelroLia.DOCs.Model.References.FileServers.FileServerReference.Factory()),
                new ReferenceType(SystemParameterGroups.CachingFileServers, new CachingFileServerReference.Factory()),
                new ReferenceType(SystemParameterGroups.Icons, new SelroLia.DOCs.Model.References.Icons.ImageReference.Factory()),
                new ReferenceType(SystemParameterGroups.SearchQueries, new SelroLia.DOCs.Model.References.Search.SearchQueryReference.Factory()),
                new ReferenceType(SystemParameterGroups.Units, new SelroLia.DOCs.Model.References.Units.UnitReference.Factory()),
                new ReferenceType(SystemParameterGroups.Users, new SelroLia.DOCs.Model.References.Users.UserReference.Factory()),
                new ReferenceType(SystemParameterGroups.Folders, new SelroLia.DOCs.Model.References.WorkingAreas.WorkingAreaReference.Factory()),
                new ReferenceType(SystemParameterGroups.Calendar, new SelroLia.DOCs.Model.References.Calendar.CalendarReference.Factory()),
                new ReferenceType(SystemParameterGroups.Certificates, new SelroLia.DOCs.Model.References.Certificate.CertificateReference.Factory()),
                new ReferenceType(SystemParameterGroups.Credentials, new SelroLia.DOCs.Model.References.Credentials.CredentialsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Credentials.CredentialsReferenceObject.RelationKeys.CredentialTargets, new SelroLia.DOCs.Model.References.Credentials.CredentialsTargetList.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Credentials.CredentialsReferenceObject.RelationKeys.CredentialTenants, new SelroLia.DOCs.Model.References.Credentials.CredentialsTenantList.Factory()),
                new ReferenceType(SystemParameterGroups.Projects, new SelroLia.DOCs.Model.References.Projects.ProjectReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Projects.BaseTaskObject.Fields.Resources, new SelroLia.DOCs.Model.References.Projects.ResourceLinkReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Projects.TaskObject.TaskFields.ParentTasks, new SelroLia.DOCs.Model.References.Projects.TaskLinkReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Projects.BaseTaskObject.Fields.Labels, new SelroLia.DOCs.Model.References.Projects.LabelsReference.Factory()),
                new ReferenceType(SystemParameterGroups.Resources, new SelroLia.DOCs.Model.References.Resources.ResourceReference.Factory()),
                new ReferenceType(SystemParameterGroups.ProjectStyles, new SelroLia.DOCs.References.ProjectStyles.ProjectStylesReference.Factory()),
                new ReferenceType(SystemParameterGroups.MacroRunHistoryReference, new MacroRunHistoryReference.Factory()),
                new ReferenceType(SystemParameterGroups.Macros, new SelroLia.DOCs.Model.References.Macros.MacroReference.Factory()),
                new ReferenceType(SystemParameterGroups.Reports, new SelroLia.DOCs.Model.References.Reporting.ReportReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Reporting.SetOfReports.Groups.ReportKitDocuments, new SelroLia.DOCs.Model.References.Reporting.ReportsKit.ReportKitDocuments.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Reporting.SetOfReports.Groups.SetOfReportsParameters, new SelroLia.DOCs.Model.References.Reporting.ReportsKit.SetOfReportsParameters.Factory()),
                new ReferenceType(SystemParameterGroups.ReportGenerators, new SelroLia.DOCs.Model.References.Reporting.ReportGeneratorReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Reporting.ReportGeneratorReference.Groups.ReportGeneratorCommands, new SelroLia.DOCs.Model.References.Reporting.ReportGeneratorCommands.Factory()),
                new ReferenceType(SystemParameterGroups.GlobalParameters, new SelroLia.DOCs.Model.References.GlobalParameters.GlobalParameterReference.Factory()),
                new ReferenceType(SystemParameterGroups.Documents, new SelroLia.DOCs.Model.References.Documents.DocumentReference.Factory()),
                new ReferenceType(SystemParameterGroups.Nomenclature, new SelroLia.DOCs.Model.References.Nomenclature.NomenclatureReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.Substitutes.NomenclatureSubstitutesReference.ReferenceId,
                    new SelroLia.DOCs.Model.References.Nomenclature.Substitutes.NomenclatureSubstitutesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.Substitutes.NomenclatureEquivalentGroupReference.ReferenceId,
                    new SelroLia.DOCs.Model.References.Nomenclature.Substitutes.NomenclatureEquivalentGroupReference.Factory()),
                new ReferenceType(SystemParameterGroups.ProductsStructures, new SelroLia.DOCs.References.ProductStructure.ProductStructureReference.Factory()),
                new ReferenceType(SystemParameterGroups.PhysicalStructure, new SelroLia.DOCs.References.PhysicalStructure.PhysicalStructureReference.Factory()),
                new ReferenceType(SystemParameterGroups.ModificationNotices, new SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices.ModificationNoticesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices.ModificationNoticesReference.ActionsGroupGuid, new SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices.ActionsReference.Factory()),
                new ReferenceType(SystemParameterGroups.BomSections, new SelroLia.DOCs.Model.References.BomSections.BomSectionsReference.Factory()),
                new ReferenceType(SystemParameterGroups.Materials, new SelroLia.DOCs.Model.References.Materials.MaterialReference.Factory()),
                new ReferenceType(SystemParameterGroups.MaterialsMark, new MaterialMarkReference.Factory()),
                new ReferenceType(SystemParameterGroups.MaterialsMarkPhysicalProperties, new MaterialMarkPhysicalPropertiesReference.Factory()),
                new ReferenceType(SystemParameterGroups.MaterialsVisualProperties, new MaterialsVisualPropertiesReference.Factory()),
                new ReferenceType(SystemParameterGroups.WorkTimeSchedule, new WorkTimeReference.Factory()),
                new ReferenceType(WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals, new WorkingIntervalReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.ApplicationsRelationsProfile.ApplicationsRelationsProfileReference.Guid, new ApplicationsRelationsProfileReference.Factory()),
                new ReferenceType(ApplicationsRelationsProfileReferenceObject.RelationKeys.ApplicationsRelations, new ApplicationRelationReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.ApplicationsRelationsProfile.ApplicationsRelationsProfileReferenceObject.RelationKeys.TypesRelations, new TypesRelationsReference.Factory()),
                new ReferenceType(ApplicationsRelationsProfileReferenceObject.RelationKeys.ParametersAssociation, new SelroLia.DOCs.References.ParametersAssoc.ParametersAssocReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.Mail.AddressBook.AddressBookSettingsReference.ReferenceId, new SelroLia.DOCs.Model.Mail.AddressBook.AddressBookSettingsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Contacts.ContactsReference.ReferenceId, new SelroLia.DOCs.References.Contacts.ContactsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.EasyFilters.EasyFilterSetReference.ReferenceId, new SelroLia.DOCs.References.EasyFilters.EasyFilterSetReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.EasyFilters.EasyFilterReference.ReferenceId, new SelroLia.DOCs.References.EasyFilters.EasyFilterReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.MessageTemplates.MessageTemplateReference.ReferenceId, new SelroLia.DOCs.References.MessageTemplates.MessageTemplateReference.Factory()),
                new ReferenceType(SystemParameterGroups.NavigationPanel, new SelroLia.DOCs.Model.References.NavigationPanel.NavigationPanelReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Assignments.AssignmentReference.ReferenceId, new SelroLia.DOCs.Model.References.Assignments.AssignmentReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Assignments.CommentLinkReference.ReferenceId, new SelroLia.DOCs.Model.References.Assignments.CommentLinkReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Assignments.AssignmentFolderReference.ReferenceId, new SelroLia.DOCs.Model.References.Assignments.AssignmentFolderReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Assignments.CategoryReference.ReferenceId, new SelroLia.DOCs.Model.References.Assignments.CategoryReference.Factory()),
                new ReferenceType(SystemParameterGroups.Tasks, new SelroLia.DOCs.Model.References.Tasks.TasksReference.Factory()),
                new ReferenceType(SystemParameterGroups.UserDialogs, new SelroLia.DOCs.Model.References.UserDialogs.UserDialogsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.StructureTypes.StructureTypesReference.ReferenceId, new SelroLia.DOCs.References.StructureTypes.StructureTypesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReference.ReferenceId, new SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Remarks.RemarksReference.ReferenceId, new SelroLia.DOCs.Model.References.Remarks.RemarksReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionTaskQueueReference.ReferenceId, new SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionTaskQueueReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule.FileConversionModuleReference.ReferenceId, new SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule.FileConversionModuleReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat.ConversionFormatReference.ReferenceId, new SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat.ConversionFormatReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.instanceConversionServices.InstanceConversionServicesReference.ReferenceId, new InstanceConversionServicesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks.DependenciesOfRemarksReference.ReferenceId, new SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks.DependenciesOfRemarksReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.CadWorkSessions.CadWorkSessionsReference.ReferenceId, new SelroLia.DOCs.References.CadWorkSessions.CadWorkSessionsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.TechnicalRequirements.ProductTechnicalRequirements.ProductTechnicalRequirementsReference.ReferenceId, new SelroLia.DOCs.Model.References.TechnicalRequirements.ProductTechnicalRequirements.ProductTechnicalRequirementsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.TechnicalRequirementsDictionary.TechnicalRequirementsDictionaryReference.ReferenceId, new SelroLia.DOCs.Model.References.TechnicalRequirementsDictionary.TechnicalRequirementsDictionaryReference.Factory()),
                new ReferenceType(SystemParameterGroups.ProductsClassifier, new SelroLia.DOCs.Model.References.Nomenclature.ProductsClassifierReference.Factory()),
                new ReferenceType(SystemParameterGroups.ProductOptions, new SelroLia.DOCs.Model.References.Nomenclature.ProductOptionsReference.Factory()),
                new ReferenceType(SystemParameterGroups.ProductOptionValues, new SelroLia.DOCs.Model.References.Nomenclature.ProductOptionValuesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.ProductsInstancesReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.ProductsInstancesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicabilityReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicabilityReference.Factory()),
                new ReferenceType(SystemParameterGroups.ApplicabilityRecords, new ApplicabilityRecordsReference.Factory()),
                new ReferenceType(SystemParameterGroups.OptionRecords, new OptionRecordsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.PrintingProfiles.PrintingProfileReference.ReferenceId, new SelroLia.DOCs.Model.References.PrintingProfiles.PrintingProfileReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.TypicalRepresentations.TypicalRepresentationsReference.ReferenceId, new SelroLia.DOCs.References.TypicalRepresentations.TypicalRepresentationsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Revisions.RevisionNamingRulesReference.ReferenceId, new SelroLia.DOCs.Model.References.Revisions.RevisionNamingRulesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Revisions.RevisionNamingRuleObject.RelationKeys.RevisionLevels, new SelroLia.DOCs.Model.References.Revisions.RevisionLevelsReference.Factory()),
                new ReferenceType(SystemParameterGroups.DesignContexts, new SelroLia.DOCs.Model.References.Nomenclature.DesignContextsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Codifier.CodifierReference.ReferenceId, new SelroLia.DOCs.Model.References.Codifier.CodifierReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Codifier.CodifierReferenceObject.RelationKeys.NumberElements, new SelroLia.DOCs.Model.References.Codifier.NumberElements.NumberElementsReference.Factory()),
                new ReferenceType(SystemParameterGroups.TypicalConfigurationSettings, new SelroLia.DOCs.Model.References.Nomenclature.TypicalConfigurationSettingsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Modifications.ModificationReference.ReferenceId, new SelroLia.DOCs.Model.References.Modifications.ModificationReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Modifications.ModificationReferenceObject.RelationKeys.ModificationActions, new SelroLia.DOCs.Model.References.Modifications.ModificationActionsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Modifications.ModificationReferenceObject.RelationKeys.UsingArea, new SelroLia.DOCs.Model.References.Modifications.ModificationUsingAreaReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Modifications.ModificationUsingAreaReferenceObject.RelationKeys.HierarchyLinkMatches, new SelroLia.DOCs.Model.References.Modifications.HierarchyLinkMatchesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Modifications.ModificationReferenceObject.RelationKeys.SourceRevisions, new SelroLia.DOCs.Model.References.Modifications.SourceRevisionsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Configurators.ConfiguratorsReference.ReferenceId, new SelroLia.DOCs.References.Configurators.ConfiguratorsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Configurators.Configurator.RelationKeys.ConfigurationCriterias, new SelroLia.DOCs.References.Configurators.ConfigurationCriteriasReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Configurators.ConfigurationCriteria.RelationKeys.PossibleValues, new SelroLia.DOCs.References.Configurators.PossibleValuesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Configurators.PossibleValue.RelationKeys.ConfigurationTerms, new SelroLia.DOCs.References.Configurators.ConfigurationTermsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.Configurators.PossibleValue.RelationKeys.ConfigurationVariables, new SelroLia.DOCs.References.Configurators.ConfigurationVariablesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager.ProductsVersionsReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager.ProductsVersionsReference.Factory()), 
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager.ProductsDesignNumbersReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager.ProductsDesignNumbersReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Characteristics.CharacteristicGroupClassReference.ReferenceId, new SelroLia.DOCs.Model.References.Characteristics.CharacteristicGroupClassReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Characteristics.CharacteristicClassReference.ReferenceId, new SelroLia.DOCs.Model.References.Characteristics.CharacteristicClassReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Characteristics.CharacteristicReference.ReferenceId, new SelroLia.DOCs.Model.References.Characteristics.CharacteristicReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Characteristics.CharacteristicGroupReference.ReferenceId, new SelroLia.DOCs.Model.References.Characteristics.CharacteristicGroupReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.DataModels.DataModelsReference.ReferenceId, new SelroLia.DOCs.Model.References.DataModels.DataModelsReference.Factory()), 
                new ReferenceType(SelroLia.DOCs.Model.References.NomParametersSynchroReference.ReferenceId, new SelroLia.DOCs.Model.References.NomParametersSynchroReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.NomParametersSynchroReferenceObject.RelationKeys.NomParametersMatching, new SelroLia.DOCs.Model.References.NomParametersMatchingReference.Factory()),
                new ReferenceType(SystemParameterGroups.MasterDataBindings, new SelroLia.DOCs.References.MasterDataBindings.MasterDataBindingReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.MasterDataBindings.MasterDataBindingReferenceObject.RelationKeys.ReferenceSyncRules, new SelroLia.DOCs.References.ReferenceSyncRules.DatasetSyncRulesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.ReferenceSyncRules.DatasetSyncRuleReferenceObject.RelationKeys.ClassSyncRules, new SelroLia.DOCs.References.ClassSyncRules.ClassSyncRulesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.References.ReferenceSyncRules.DatasetSyncRuleReferenceObject.RelationKeys.ParameterSyncRules, new SelroLia.DOCs.References.ParameterSyncRules.ParameterSyncRulesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ProjectOptionValuesReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ProjectOptionValuesReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ProjectOptionsReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ProjectOptionsReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.OptionsTableSetReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.OptionsTableSetReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.OptionsTableReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.OptionsTableReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.IncompleteConfigurationsRelationReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.IncompleteConfigurationsRelationReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.IncompleteConfigurationReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.IncompleteConfigurationReference.Factory()),
                new ReferenceType(SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ConstraintReference.ReferenceId, new SelroLia.DOCs.Model.References.Nomenclature.OptionsTables.ConstraintReference.Factory()),
                new ReferenceType(SystemParameterGroups.StructureVariants, new SelroLia.DOCs.References.StructureVariants.StructureVariantsReference.Factory()),
            }.ToDictionary(item => item.Guid));

        /// <summary>
        /// This runs after both field initializers, so the table holds exactly the built-in entries
        /// and the reserved set is still empty. No Register call can have happened yet.
        /// </summary>
        static ReferenceManager()
        {
            foreach (var item in _specialReferences)
            {
                // The keys of each entry's dictionary are the factory's reserved Guids, all with
                // null values at this point. HashSet.Add ignores repeats, so factories reserving
                // {A} and {A, B} give the set {A, B}.
                foreach (var kvp in item.Value.SpecialReferenceObjectTypes)
                    _initialSpecialReferenceObjectTypes.Add(kvp.Key);
            }
        }

        #endregion

        /// <summary>
        /// Создает ссылку на указанную группу параметров.
        /// </summary>
        /// <param name="group"> Группа параметров. </param>
        /// <returns> Новый экземпляр класса <see cref="Reference"/>. </returns>
        /// <exception cref="ArgumentException"> Группа параметров не является ни справочником, ни списком объектов. </exception>
        public static Reference CreateReference( ParameterGroup group )
        {
            // A group with both IsReference and IsTableOneToMany false is rejected before any
            // lookup. Either flag being true is enough to continue.
            if ( !group.IsReference && !group.IsTableOneToMany )
                throw new ArgumentException( string.Format( Strings.Messages.IsNotaReferenceOrObjectsList, group ), nameof( group ) );

            // The fallbacks run in a fixed order: the registered factory first, then the
            // objects-instances reference, then the plain Reference. Moving the
            // IsObjectsInstancesImpl check above this would take objects-instances groups away
            // from their factories.
            var referenceType = FindType( group.Guid );
            if ( referenceType != null )
            {
                // A factory may decline by returning null. Control then falls through, so a group
                // that has an entry can still end up with an ObjectsInstancesReference or a plain
                // Reference.
                var reference = referenceType.Factory.CreateReferenceInstance( group );
                if ( reference != null )
                    return reference;
            }

            // This is reached only when the group has no entry or its factory returned null.
            if ( group.IsObjectsInstancesImpl )
                return new SelroLia.DOCs.Model.References.ObjectsInstances.ObjectsInstancesReference( group );

            return new Reference( group );
        }

        /// <summary>
        /// Returns null instead of throwing when the group does not support classes or is neither a
        /// reference nor a one-to-many table. For example, SupportsClasses true, IsReference false
        /// and IsTableOneToMany true still builds a tree.
        /// </summary>
        public static ClassTree CreateClassTree( SelroLia.DOCs.Model.Structure.ParameterGroup group )
        {
            if ( group.SupportsClasses && ( group.IsReference || group.IsTableOneToMany ) )
            {
                var referenceType = FindType( group.Guid );
                ClassTree tree = null;

                // A factory may return null here as well; the generic ClassTree below then takes
                // its place.
                if ( referenceType != null )
                    tree = referenceType.Factory.CreateClassTreeInstance( group );

                if ( tree == null )
                    tree = new ClassTree( group );

                // The tree is loaded before it is returned, whether it came from a factory or not,
                // so callers always get a loaded tree. If Load throws, the exception propagates
                // and no tree is returned.
                tree.Load();
                return tree;
            }

            return null;
        }

        /// <summary>
        /// Uses the same choice of tree as CreateClassTree and differs only in loading. Building
        /// the tree stays synchronous, and the token reaches only LoadAsync, so cancellation shows
        /// up as an exception from that call.
        /// </summary>
        public static async ValueTask<ClassTree> CreateClassTreeAsync( ParameterGroup group, CancellationToken token )
        {
            if ( group.SupportsClasses && ( group.IsReference || group.IsTableOneToMany ) )
            {
                var referenceType = FindType( group.Guid );
                ClassTree tree = null;

                if ( referenceType != null )
                    tree = referenceType.Factory.CreateClassTreeInstance( group );

                if ( tree == null )
                    tree = new ClassTree( group );

                // ConfigureAwait(false) lets the continuation run off the caller's captured
                // context. The only step after it is returning the tree.
                await tree.LoadAsync( token ).ConfigureAwait( false );
                return tree;
            }

            return null;
        }

        /// <summary>
        /// Reverse lookup from a CLR reference type to the Guid of the entry whose factory produces
        /// it.
        /// </summary>
        public static Guid GetReferenceGuid<TReference>()
            where TReference : Reference
        {
            Type referenceType = typeof( TReference );
            // The generic Reference is the fallback for every group without an entry, so it maps
            // to no single Guid and gives Guid.Empty.
            if ( referenceType == typeof( Reference ) )
                return Guid.Empty;

            // The scan visits every entry under the table lock and compares types for exact
            // equality, so a subclass of a registered type does not match. Values are enumerated
            // in sorted-Guid order, so if two entries report the same type, the smaller Guid wins.
            // With no match the result is Guid.Empty.
            lock ( ( (System.Collections.ICollection) _specialReferences ).SyncRoot )
            {
                return _specialReferences.Values.FirstOrDefault(
                    r => r.Factory.ReferenceType == referenceType )?.Guid ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Gives the factory's ReferenceType for a Guid that has an entry and typeof(Reference)
        /// otherwise. It reads only the table, not the group flags that CreateReference also
        /// checks.
        /// </summary>
        public static Type GetReferenceType( Guid parameterGroupId )
        {
            var specialReference = FindType( parameterGroupId );
            if ( specialReference != null )
                return specialReference.Factory.ReferenceType;

            return typeof( Reference );
        }

        /// <summary>
        /// Same lookup as GetReferenceType but for the class-tree type, with ClassTree as the
        /// fallback.
        /// </summary>
        public static Type GetClassTreeType( Guid parameterGroupId )
        {
            var specialReference = FindType( parameterGroupId );
            if ( specialReference != null )
                return specialReference.Factory.ClassTreeType;

            return typeof( ClassTree );
        }

        /// <summary>
        /// Adds a factory for a group Guid that has no entry yet. A Guid already taken by a
        /// built-in or earlier entry is rejected with ArgumentException, and the message names the
        /// factory already in place.
        /// </summary>
        public static void Register( Guid parameterGroupId, SpecialReferenceFactory factory )
        {
            var specialReference = FindType( parameterGroupId );
            if ( specialReference != null )
            {
                throw new ArgumentException(
                    string.Format( Strings.Messages.OtherTypeAlreadyRegisteredForReferenceError, parameterGroupId, specialReference.Factory ),
                    nameof( parameterGroupId ) );
            }

            // SortedList.Add also throws ArgumentException on a duplicate key. The new entry's
            // reserved Guids go only into its own dictionary and are not added to
            // _initialSpecialReferenceObjectTypes.
            lock ( ( (System.Collections.ICollection) _specialReferences ).SyncRoot )
                _specialReferences.Add( parameterGroupId, new ReferenceType( parameterGroupId, factory ) );
        }

        public static void RegisterSpecialReferenceObjectType( Guid parameterGroupId, Guid classObjectGuid, Type specialReferenceObjectType )
        {
            // Guids reserved by built-in factories are rejected first, before the group is even
            // looked up.
            if ( _initialSpecialReferenceObjectTypes.Contains( classObjectGuid ) )
                throw new ArgumentException( string.Format( Strings.Messages.OtherTypeAlreadyRegisteredForReferenceError, parameterGroupId, classObjectGuid ) );

            var specialReference = FindType( parameterGroupId );
            if ( specialReference == null )
            {
                // Reflection builds the full name of ReferenceCatalog.RegisterSpecialReference for
                // the error message, so the message names the method that has to be called first.
                // nameof ties that name to the method at compile time.
                var methodInfo = typeof( ReferenceCatalog ).GetMethod( nameof( ReferenceCatalog.RegisterSpecialReference ) );
                string innerMethodName = methodInfo.DeclaringType.FullName + "." + methodInfo.Name;

                throw new ArgumentException( string.Format( Strings.Messages.SpecialReferenceNotRegisteredError, parameterGroupId, innerMethodName ) );
            }

            // The lock is on the entry's own dictionary, not on the table, so registrations for
            // different groups do not wait for each other or for table lookups.
            lock ( ( (System.Collections.ICollection) specialReference.SpecialReferenceObjectTypes ).SyncRoot )
            {
                // An empty dictionary means the factory reserved no Guids, and such a reference
                // refuses any registration. InvalidOperationException here sets this case apart
                // from the argument errors.
                if ( specialReference.SpecialReferenceObjectTypes.Count == 0 )
                    throw new InvalidOperationException( string.Format( Strings.Messages.ReferenceDoesNotSupportTypeRegistrationError, parameterGroupId ) );

                // Any existing key is rejected, including a reserved slot whose value is null; the
                // message then receives that null type. Example: for a factory reserving {A},
                // registering A fails, registering B succeeds, and registering B again fails.
                if ( specialReference.SpecialReferenceObjectTypes.TryGetValue( classObjectGuid, out var type ) )
                    throw new ArgumentException( string.Format( Strings.Messages.OtherTypeAlreadyRegisteredForReferenceError, parameterGroupId, type ) );

                // From now on GetSpecialReferenceObjectType returns this type for the pair of
                // Guids.
                specialReference.SpecialReferenceObjectTypes.Add( classObjectGuid, specialReferenceObjectType );
            }
        }

        public static void LoadRequiredParameters( LoadSettings settings, bool oneToOneLink )
        {
            // Does nothing for a master group without an entry. The lookup uses the master group's
            // Guid, not a Guid from the link.
            FindType( settings.MasterGroup.Guid )?.Factory.LoadRequiredParameters( settings, oneToOneLink );
        }

        public static Model.Search.Filter GetSpecialFilter( SpecialFilterArgs args )
        {
            // Null args is rejected before args.ParameterGroup is read.
            if ( args == null )
                throw new ArgumentNullException( nameof( args ) );

            // A group without an entry gives a null filter rather than an exception.
            return FindType( args.ParameterGroup.Guid )?.Factory.GetSpecialFilter( args );
        }

        public static bool IsStatic( Guid groupGuid )
        {
            // The comparison with true turns the nullable result into a plain bool. A missing
            // entry, a null factory or a factory reporting false all give false.
            return FindType( groupGuid )?.Factory?.IsStatic == true;
        }

        #region Special Reference Object

        internal static Type GetSpecialReferenceObjectType( Guid parameterGroupId, Guid guid )
        {
            // Built-in reserved Guids always give null here, and the check skips both the table
            // lookup and the dictionary lock.
            if ( _initialSpecialReferenceObjectTypes.Contains( guid ) )
                return null;

            // A group without an entry has no object types, so the result is null.
            var specialReference = FindType( parameterGroupId );
            if ( specialReference == null )
                return null;

            Type type;
            // TryGetValue leaves type null for an unknown Guid, and reserved slots hold null too.
            // Within this class, only RegisterSpecialReferenceObjectType stores a non-null value.
            lock ( ( (System.Collections.ICollection) specialReference.SpecialReferenceObjectTypes ).SyncRoot )
                specialReference.SpecialReferenceObjectTypes.TryGetValue( guid, out type );
            return type;
        }

        /// <summary>
        /// Returns true only when at least one value in the entry's dictionary is non-null;
        /// reserved slots with null values do not count. Example: a factory reserving two Guids
        /// gives false until a non-null type is registered, then true.
        /// </summary>
        internal static bool ReferenceHasReservedTypesOfSpecialReferenceObjects( Guid parameterGroupId )
        {
            var specialReference = FindType( parameterGroupId );
            if ( specialReference == null )
                return false;

            lock ( ( (System.Collections.ICollection) specialReference.SpecialReferenceObjectTypes ).SyncRoot )
                return specialReference.SpecialReferenceObjectTypes.Values.Any( type => type != null );
        }
        #endregion

        internal static IEnumerable<SelroLia.DOCs.Model.References.Events.ParameterGroupEvent> GetSpecialEvents( Guid parameterGroupId )
        {
            // Each null-conditional step falls back to an empty sequence, whether the entry, the
            // factory or the factory's result is missing. Array.Empty returns a shared instance,
            // and the SpecialReferenceEvent array is returned as a ParameterGroupEvent sequence
            // through IEnumerable covariance.
            return FindType( parameterGroupId )?.Factory?.GetSpecialEvents() ?? Array.Empty<SelroLia.DOCs.Model.References.Events.SpecialReferenceEvent>();
        }

        /// <summary>
        /// Every lookup goes through here. A group Guid with no entry gives null, and callers read
        /// null as "use the generic Reference/ClassTree behaviour". The read takes the same SyncRoot
        /// lock as Register, so it never sees the list while an entry is being inserted.
        /// </summary>
        private static ReferenceType FindType( Guid guid )
        {
            ReferenceType type;
            // The read takes the same lock as Register's insert; TryGetValue is a binary search
            // over the sorted keys.
            lock ( ( (System.Collections.ICollection) _specialReferences ).SyncRoot )
            {
                if ( !_specialReferences.TryGetValue( guid, out type ) )
                    return null;
            }

            return type;
        }

        #region Types

        // Информация о специализированной ссылке.
        internal sealed class ReferenceType
        {
            /// <summary>
            /// Turns the factory's reserved Guids into dictionary keys with null values; those
            /// nulls mark slots that have no registered type. ToDictionary throws ArgumentException
            /// if the factory lists the same Guid twice.
            /// </summary>
            public ReferenceType( Guid guid, SpecialReferenceFactory factory )
            {
                Guid = guid;
                Factory = factory;
                SpecialReferenceObjectTypes = factory.GetReservedTypesOfSpecialReferenceObjects().ToDictionary( srotGuid => srotGuid, srotGuid => (Type) null );
            }

            public Guid Guid { get; }

            public SpecialReferenceFactory Factory { get; }

            /// <summary>
            /// This dictionary changes after construction through
            /// RegisterSpecialReferenceObjectType. Every access in this class locks its
            /// ICollection.SyncRoot first, and other code touching it should take the same lock.
            /// </summary>
            public Dictionary<Guid, Type> SpecialReferenceObjectTypes { get; }
        }
        #endregion
    }
}

/*
 * Registers the technology module with the reference catalog. RegisterTechnologicalReferences
 * looks up the process, equipment, computations and elements references on the server. For each
 * one it finds, it maps that reference's Guid and the identifiers of its relation groups to the
 * factories of the special reference classes. Six more references are mapped by their own constant
 * identifiers without any lookup. A static flag limits the mapping to one successful run per
 * process. RegisterPlugin runs that mapping first, then adds a
 * ComputationsStarterEventHandlerProvider, the FlowChart context variables and the structure path
 * types, while ClientContext lazily picks a file-preview client from the entry assembly's name.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.Technology.References;
using SelroLia.Model.Technology.ClientContext;
using SelroLia.Model.Technology.Events.Handlers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.Path;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.Computations;
using SelroLia.Model.Technology.References.Materials;
using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.Model.Technology.References.TechnologyDependencies;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Model.Technology.References.TechnologyElements.Illustrations;
using SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes;
using SelroLia.Model.Technology.References.TechnologyElements.Tables;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;
using SelroLia.Technology;

namespace SelroLia.Model.Technology
{
    public class PluginLibrary : IPluginLibrary
    {
        /// <summary>
        /// Set only after the last registration in RegisterTechnologicalReferences completes. It is
        /// static, so it covers every PluginLibrary instance for the life of the process. An
        /// exception part way through leaves it false, so the next call starts again from the first
        /// registration.
        /// </summary>
        private static bool _isRegistered;

        /// <summary>
        /// Регистрация ссылок на элементы технологического спарвочника в каталоге ссылок
        /// </summary>
        public static void RegisterTechnologicalReferences()
        {
            // A repeat call after a completed run returns here, so each identifier is passed to
            // RegisterSpecialReference once per completed run.
            if (_isRegistered)
                return;

            // Тех процесс
            ReferenceInfo reference = ServerGateway.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalProcess);
            // Find returns null when the server has no technological process reference. The whole
            // block is then skipped, so the operation, step, surface, documents-set and version
            // 2.0 relation factories are not registered either, even though most of them are keyed
            // by constants rather than by this reference.
            if (reference != null)
            {
                // The process reference itself is keyed by the Guid the server returned, while the
                // lines below key each one-to-many group by its constant relation identifier.
                ReferenceCatalog.RegisterSpecialReference(reference.Guid, new TechnologicalProcessReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPOperations, new TechnologicalOperationReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPManuals, new TechnologicalProcessInstructionReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPCovers, new TechnologicalProcessCoverReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPEquipment, new TechnologicalProcessEquipmentReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPMaterials, new TechnologicalProcessMaterialReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPSurfaces, new TechnologicalProcessSurfaceReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPConditions, new TechnologicalProcessConditionReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcess.OneToManyGroups.TPAddParameters, new TechnologicalProcessAdditionalParameterReference.Factory());
                // The variable-data groups of the process, operation and step are keyed from the
                // Typical* classes rather than from the OneToManyGroups used on the neighbouring
                // lines.
                ReferenceCatalog.RegisterSpecialReference(TypicalTechnologyProcess.TypicalTechnologyProcessOneToManyGroups.VariableData, new TechnologicalProcessVariableDataReference.Factory());

                // справочник "Тех переходы"
                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPSteps, new TechnologicalStepReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperationManuals, new TechnologicalOperationInstructionReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperationEquipment, new TechnologicalOperationEquipmentReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperationMaterials, new TechnologicalOperationMaterialReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperationWorkers, new TechnologicalOperationWorkerReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperAddParameters, new TechnologicalOperationAdditionalParameterReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(TechnologicalOperation.OneToManyGroups.TPOperDSE, new TechnologicalOperationDSEReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TypicalTechnologyOperation.TypicalTechnologyOperationOneToManyGroups.VariableData, new TechnologicalOperationVariableDataReference.Factory());

                // Справочник "Тех Переход тр"
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepManuals, new TechnologicalStepInstructionReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepEquipment, new TechnologicalStepEquipmentReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepMaterials, new TechnologicalStepMaterialReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepProcessingModes, new TechnologicalStepProcessingModeReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepSurfaces, new TechnologicalStepSurfaceReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepAddParameters, new TechnologicalStepAdditionalParameterReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepParameters, new TechnologicalStepParameterReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStep.OneToManyGroups.TPStepDSE, new TechnologicalStepDSEReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TypicalTechologyStep.TypicalTechnologyStepOneToManyGroups.VariableData, new TechnologicalStepVariableDataReference.Factory());

                // Surface parameters get two separate registrations, one under the process-surface
                // key and one under the step-surface key.
                ReferenceCatalog.RegisterSpecialReference(TechnologicalProcessSurface.ParametersData.SurfaceParameters, new TechnologicalProcessSurfaceParametersReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(TechnologicalStepSurface.ParametersData.SurfaceParameters, new TechnologicalStepSurfaceParametersReference.Factory());
                // Технологические параметры
                ReferenceCatalog.RegisterSpecialReference(TechnologyElement.TechnologyElementToManyTables.TechnologicalParameters, new TechnologicalParametersReference.Factory());
                // Комплект документов
                ReferenceCatalog.RegisterSpecialReference(SetOfDocumentsReference.ReferenceGuid, new SetOfDocumentsReference.Factory());

                #region Справочник "Тех Процессы" версия 2.0

                ReferenceCatalog.RegisterSpecialReference(TechnologyElement.TechnologyElementToManyTables.VariableData, new VariableDataReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(OperationVariableDataObject.OperationVariableDataRelations.OperationVariableDataSetGuid, new TypicalAssemblyOperationSetReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(StructuredTechnologicalStep.RelationKeys.ProcessingModes, new ProcessingModeReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(AssemblyTechnologicalOperation.AssemblyOperationRelations.OperationSet, new SelroLia.Model.Technology.References.AssemblyOperationSet.OperationSetReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(SelroLia.DOCs.References.Instructions.InstructionReference.ReferenceId, new SelroLia.DOCs.References.Instructions.InstructionReference.Factory());
                ReferenceCatalog.RegisterSpecialReference(StructuredTechnologicalOperation.Relations.OperationWorkers, new References.TechnologyElements.OperationWorkers.WorkersReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(
                    TechnologyElement.TechnologyElementToManyTables.TechnologicalComputations, new DOCs.References.TechnologicalComputations.TechnologicalComputationsReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(
                    TechnologicalRoute.RouteToManyTables.TechnologicalRouteElements,
                    new DOCs.References.TechnologicalRouteElements.TechnologicalRouteElementsReference.Factory());

                ReferenceCatalog.RegisterSpecialReference(
                    StructuredGroupTechnologicalProcess.OneToManyGroups.AvailableDSEParametersGroup, new AvailableDSEParameterReference.Factory());

                #endregion Справочник "Тех Процессы" версия 2.0
            }

            // справочник "тех. оснастка"
            ReferenceInfo refInfoTechnologicalEquipment = ServerGateway.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);
            // Each of the next three lookups is independent of the process reference: a missing
            // equipment, computations or elements reference skips only its own registrations.
            if (refInfoTechnologicalEquipment != null)
            {
                ReferenceCatalog.RegisterSpecialReference(refInfoTechnologicalEquipment.Guid, new DOCs.Technology.References.TechnologicalEquipmentReference.Factory());
            }
            // расчеты
            ReferenceInfo refGuidComputations = ServerGateway.Connection.ReferenceCatalog.Find(ComputationsReference.ReferenceGuid);
            if (refGuidComputations != null)
            {
                ReferenceCatalog.RegisterSpecialReference(refGuidComputations.Guid, new ComputationsReference.Factory());
            }
            // Техэлемент (Структура техник. элемента) SelroLia.DOCs.Technology.References.TechnologicalElementsReference
            ReferenceInfo refInfoTechnologicalElements = ServerGateway.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalElements);
            if (refInfoTechnologicalElements != null)
            {
                ReferenceCatalog.RegisterSpecialReference(refInfoTechnologicalElements.Guid, new DOCs.Technology.References.TechnologicalElementsReference.Factory());
                // The parameters relation of technological elements is registered only together
                // with the elements reference itself.
                ReferenceCatalog.RegisterSpecialReference(
                    DOCs.Technology.References.TechnologicalElement.RelationKeys.TEParameters, new DOCs.Technology.References.TechnologicalElementParametersReference.Factory());
            }

            // These six are registered without a server lookup, each under the ReferenceId its own
            // class supplies, so they are registered even when every Find above returned null.
            ReferenceCatalog.RegisterSpecialReference(TechnologicalVariableDataReference.ReferenceId, new TechnologicalVariableDataReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(TechProcessMaterialsReference.ReferenceId, new TechProcessMaterialsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(TechnologyDependenciesReference.ReferenceId, new TechnologyDependenciesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(TablesReference.ReferenceId, new TablesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(IllustrationsReference.ReferenceId, new IllustrationsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(VariableDataParametersReference.ReferenceId, new VariableDataParametersReference.Factory());

            // Reached only when no registration above threw; from here on, calls return at the
            // flag check.
            _isRegistered = true;
        }

        /// <summary>
        /// Resolved on the first read of Value by passing the entry assembly's name to
        /// ClientStrategyFactory.GetClient. With the default Lazy mode the factory runs once, and
        /// its result, or an exception it threw, is returned on every later read.
        /// </summary>
        public static readonly Lazy<IFilePreviewClientContext> ClientContext = new Lazy<IFilePreviewClientContext>(
            () => ClientStrategyFactory.GetClient(System.Reflection.Assembly.GetEntryAssembly().GetName().Name));

        /// <summary>
        /// Reference registration runs first, and its flag makes repeat calls skip that step. The
        /// event handler, context variables and path types below have no such guard and are
        /// registered again on each call.
        /// </summary>
        public void RegisterPlugin()
        {
            RegisterTechnologicalReferences();
            ReferenceCatalog.RegisterSystemEventHandler(new ComputationsStarterEventHandlerProvider());

            // контекстные параметры FlowChart из плагина Technology
            EmbedVariableManager.Instance.AddVariables(ContextVariables.Variables);

            StructurePathTypes.Register();
        }

        /// <summary>
        /// Interface hooks left empty: the module adds nothing to the model's or a reference's
        /// visual representation.
        /// </summary>
        public void OnCreatingVisualRepresentation(IModelVisualRepresentation VisualRepresentation) { }

        public void OnCreatingReferenceVisualRepresentation(Reference reference, IModelVisualRepresentation VisualRepresentation) { }
    }
}

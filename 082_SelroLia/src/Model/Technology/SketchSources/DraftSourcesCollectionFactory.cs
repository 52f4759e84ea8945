/*
 * Chooses which sketch data sources apply to the parameters provider of a technological object.
 * The type of the provider picks a chain of sources from the process down to the current level. A
 * source for produced parts is then appended for every object except a piece selection. The local
 * functions all add to the same list, so the list order follows the call order.
 */
using System.Collections.Generic;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Фабрика создания списка возможных источников данных для черчений.
    /// </summary>
    public static class DraftSourcesCollectionFactory
    {
        /// <summary>
        /// Фабричный метод, создающий список возможных источников данных для черчений.
        /// </summary>
        /// <param name="currentObject">Технологический объект.</param>
        public static IList<ISketchDataProvider> Create(ITechnologicalObjectParametersProvider currentObject)
        {
            var draftSources = new List<ISketchDataProvider>();

            // Only the first matching case runs. A type outside these cases adds no level sources,
            // only the produced parts source below.
            switch (currentObject)
            {
                case ITechnologicalProcessParametersProvider _:
                    PrepareSourcesForTechProcess();
                    break;
                case ITechnologicalOperationParametersProvider operation:
                    PrepareSourcesForOperation();
                    // An assembly operation gets an extra source after the process and operation
                    // sources. For example, it yields TechProcess, Operation, AssemblyNode and
                    // then LinkedProducedProducts.
                    if (operation is IAssemblyTechnologicalOperationParametersProvider)
                    {
                        draftSources.Add(new AssemblyNodeDraftSource());
                    }

                    break;
                case ITechnologicalStepParametersProvider _:
                    PrepareSourcesForStep();
                    break;
                case ITechnologicalGroupDSEParametersProvider groupDse:
                    // The parents are checked in this order and only the first non-null one
                    // counts. A group with no parent gets only the produced parts source.
                    if (groupDse.ParentGroupTP != null)
                    {
                        PrepareSourcesForTechProcess();
                    }
                    else if (groupDse.ParentGroupOperation != null)
                    {
                        PrepareSourcesForOperation();
                    }
                    else if (groupDse.ParentGroupStep != null)
                    {
                        PrepareSourcesForStep();
                    }

                    break;
                case IPieceSelectionParametersProvider _:
                    PrepareSourcesForPieceSelection();
                    break;
            }

            // For example, a step yields TechProcess, Operation, Step and then
            // LinkedProducedProducts. A piece selection yields only PieceSelection.
            if (currentObject is not IPieceSelectionParametersProvider)
            {
                draftSources.Add(new LinkedProducedProductsDraftSource());
            }

            return draftSources;

            void PrepareSourcesForTechProcess()
            {
                draftSources.Add(new TechProcessDraftSource());
            }

            void PrepareSourcesForOperation()
            {
                draftSources.Add(new TechProcessDraftSource());
                draftSources.Add(new OperationDraftSource());
            }

            void PrepareSourcesForStep()
            {
                draftSources.Add(new TechProcessDraftSource());
                draftSources.Add(new OperationDraftSource());
                draftSources.Add(new StepDraftSource());
            }

            void PrepareSourcesForPieceSelection()
            {
                draftSources.Add(new PieceSelectionDraftSource());
            }
        }
    }
}

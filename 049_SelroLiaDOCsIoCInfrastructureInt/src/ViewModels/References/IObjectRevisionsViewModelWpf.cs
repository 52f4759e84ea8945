/*
 * WPF-side contract that adds a view selection to a collection, using a predicate that marks the
 * current object view model.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface IObjectRevisionsViewModelWpf
    {
        void AddViewSelection(IViewSelectionCollection viewSelections, Func<IReferenceObjectViewModel, bool> isCurrentObjectMatch);
    }
}

/*
 * Contract for a column view model that is told when a named set of data-object view models
 * changes and can reset a component's value.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.UI.Client.Common.ViewModels.ViewSelections.Interfaces
{
    public interface IViewSelectionColumnViewModel
    {
        void OnObjectsChanged(String name, IEnumerable<IDataObjectViewModel> uiObjects);
        void ResetColumnValue(Object component);
    }
}

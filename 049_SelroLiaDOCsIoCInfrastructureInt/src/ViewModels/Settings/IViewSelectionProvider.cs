/*
 * Gives view selections access to their owning grid view model and the server connection, a reset
 * operation, and column lookup by field name.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface IViewSelectionProvider
    {
        IGridViewModel Owner { get; }
        ServerConnection Connection { get; }
        
        void Reset();

        IColumnViewModel GetColumn(String fieldName);
    }
}

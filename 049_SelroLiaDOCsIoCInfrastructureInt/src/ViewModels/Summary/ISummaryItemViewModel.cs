/*
 * A summary item view model with a group-header display flag that produces column summary settings
 * on request.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Summary
{
    public interface ISummaryItemViewModel
    {
        Boolean ShowInGroupHeader { get; set; }

        IColumnSummarySettings GetSettings();
    }
}

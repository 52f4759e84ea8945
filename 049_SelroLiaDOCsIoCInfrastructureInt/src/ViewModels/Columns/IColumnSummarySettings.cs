/*
 * Summary settings for one column: summary type, display format and group header visibility.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnSummarySettings
    {
        SummaryType SummaryType { get; set; }

        string DisplayFormat { get; set; }

        bool ShowInGroupHeader { get; set; }
    }
}

/*
 * Pairs a settable icon and tool tip with a read-only index.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IImageWithToolTip
    {
        object Icon { get; set; }
        object ToolTip { get; set; }
        int Index { get; }
    }
}

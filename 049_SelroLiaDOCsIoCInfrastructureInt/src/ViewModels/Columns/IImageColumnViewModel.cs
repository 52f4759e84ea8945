/*
 * Column view model contract that adds a read-only flag for whether a caption is shown.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IImageColumnViewModel : IColumnViewModel
    {
        bool ShowCaption { get; }
    }

}

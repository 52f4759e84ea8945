/*
 * Common column contract extended with an untyped, settable display template.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnViewModelWpf : ICommonColumnViewModel
    {
        object DisplayTemplate { get; set; }
    }
}

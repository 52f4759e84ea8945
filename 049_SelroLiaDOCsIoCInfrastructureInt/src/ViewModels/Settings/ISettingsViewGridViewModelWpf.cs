/*
 * Contract for a settings grid view model that creates view selections, given a view selection
 * collection.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface ISettingsViewGridViewModelWpf
    {
        void CreateViewSelections(ViewSelections.IViewSelectionCollection viewSelections);
    }
}

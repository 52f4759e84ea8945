/*
 * Panel support: a switch that allows panels, a reload call, and the inherited cancel for panel
 * editing.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportPanels : IPanelsAction
    {
        bool AllowPanels { get; set; }
        void ReloadPanels();
    }
}

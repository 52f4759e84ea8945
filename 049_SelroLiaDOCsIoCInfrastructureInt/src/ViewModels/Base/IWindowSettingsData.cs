/*
 * Window settings that combine control and copyable settings data with position, window state and
 * a CheckWindowState call.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IWindowSettingsData : IControlSettingsData, ISettingsData
    {
        double Left { get; set; }
        double Top { get; set; }
        
        WindowState WindowState { get; set; }

        void CheckWindowState();

    }
}

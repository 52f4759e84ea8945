/*
 * Reports through a bool whether the settings view command collection may be shown.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportSettingsViewCommandCollection
    {
        bool CanShowSettingsViewCommandCollection();
    }
}

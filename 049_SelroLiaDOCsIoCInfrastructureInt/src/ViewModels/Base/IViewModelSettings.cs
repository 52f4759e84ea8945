/*
 * Settings container that is also control settings and points back to its owning
 * ISettingsContainerOwner.
 */
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IViewModelSettings : IControlSettings, ISettingsContainer
    {
        ISettingsContainerOwner ViewModel { get; }        
    }
}

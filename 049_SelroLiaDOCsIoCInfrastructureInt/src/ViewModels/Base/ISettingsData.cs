/*
 * Settings data that can copy its values from another ISettingsData instance.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISettingsData
    {
        void CopyFrom(ISettingsData source);
    }
}

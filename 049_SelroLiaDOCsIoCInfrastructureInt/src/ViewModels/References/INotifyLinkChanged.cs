/*
 * Lets a view model be told that a one-to-one link changed.
 */
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface INotifyLinkChanged
    {
        void NotifyLinkChanged(OneToOneLink link);
    }
}

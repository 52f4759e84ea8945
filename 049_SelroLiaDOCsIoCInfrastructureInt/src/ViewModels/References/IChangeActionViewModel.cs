/*
 * Data object view model for a change action. It exposes its current desktop object, whether that
 * object is a hierarchy link, and a settable applicability-changed flag.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления действия изменения
    /// </summary>
    public interface IChangeActionViewModel :
        IDataObjectViewModel,
        IDialogOwnerWindowSource
    {
        bool IsHierarchyLink { get; }

        DesktopObject CurrentObject { get; }

        bool ApplicabilityChanged { get; set; }
    }
}

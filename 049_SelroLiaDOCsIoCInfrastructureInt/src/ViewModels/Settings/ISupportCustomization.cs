/*
 * Marks a view model that exposes a customization repository.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface ISupportCustomization
    {
        ICustomizationRepository CustomizationRepository { get; }
    }
}

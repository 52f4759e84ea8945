/*
 * Holds a settable user context string for the implementing view model.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportUserContext
    {
        string UserContext { get; set; }
    }
}

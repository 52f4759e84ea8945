/*
 * Editor with one call, UpdateDisplayText; IRepositoryItem.GetDisplayValueObject can be handed
 * one.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
    public interface IAsyncEditor
    {
        void UpdateDisplayText();
    }
}

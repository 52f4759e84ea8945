using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Panel action that abandons unsaved panel edits asynchronously.
    /// </summary>
    public interface IPanelsAction
    {
        /// <summary>
        /// Выполняет отмену редактирования панелей
        /// </summary>
        Task CancelPanelsEditing(CancellationToken token);
    }
}

/*
 * Clipboard contract: copy and cut return a bool and paste is awaitable over an untyped data
 * object. The matching checks take a cancellation token, and CanPaste returns a ValueTask.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportClipboard
    {
        bool CopyToClipboard();
        bool CutToClipboard();

        Task<bool> PasteAsync(object dataObject, CancellationToken cancellationToken);

        bool CanCopy(CancellationToken cancellationToken);
        bool CanCut(CancellationToken cancellationToken);

        ValueTask<bool> CanPaste(CancellationToken cancellationToken);
    }
}

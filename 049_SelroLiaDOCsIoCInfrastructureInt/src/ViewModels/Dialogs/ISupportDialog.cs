/*
 * A view model hosted in a dialog: it holds dialog properties, is initialized, and answers button
 * clicks with an async nullable bool.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;

public interface ISupportDialog
{
    IDialogProperties DialogProperties { get; set; }
    Task<bool?> OnButtonClick(DialogResult dialogResult, CancellationToken cancellationToken);

    void Initialize();
}

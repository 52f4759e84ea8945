/*
 * Dialog view model for a single process variable. The dialog is prepared with a cancellation
 * token.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcessVariableViewModel : ISupportDialog
    {
        Variable Variable { get; }

        void InitializeDialog(CancellationToken token);
    }
}

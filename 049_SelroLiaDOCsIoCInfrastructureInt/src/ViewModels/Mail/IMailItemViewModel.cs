/*
 * Hierarchical data object view model that wraps a MailItem and is also a dialog owner window
 * source.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface IMailItemViewModel : IHierarchicalDataObjectViewModel, IDialogOwnerWindowSource
{
	MailItem Model { get; }
}

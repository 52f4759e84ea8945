/*
 * Mail item view model whose Model is a MailTask, hiding the inherited Model that is typed
 * MailItem.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface IMailTaskViewModel : IMailItemViewModel, IHierarchicalDataObjectViewModel, IDialogOwnerWindowSource
{
	MailTask Model { get; }
}

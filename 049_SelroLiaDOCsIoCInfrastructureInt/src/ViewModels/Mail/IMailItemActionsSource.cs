/*
 * Exposes the provider of mail item actions.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface IMailItemActionsSource
{
	ISupportMailItemActions MailItemActionsProvider { get; }
}

/*
 * Exposes the provider of message actions.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface IMessageActionsSource
{
	ISupportMessageActions MessageActionsProvider { get; }
}

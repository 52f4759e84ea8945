/*
 * Exposes the provider of task actions.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface ITaskActionsSource
{
	ISupportTaskActions TaskActionsProvider { get; }
}

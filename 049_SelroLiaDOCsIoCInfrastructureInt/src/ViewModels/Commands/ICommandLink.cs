/*
 * Wraps a read-only reference to one base command.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandLink
{
	IBaseCommand Command { get; }
}

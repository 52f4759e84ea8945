/*
 * Command info that carries a context string and the info of the command it wraps.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IContextCommandInfo : ICommandInfo
{
	string Context { get; }
	ICommandInfo Command { get; }
}

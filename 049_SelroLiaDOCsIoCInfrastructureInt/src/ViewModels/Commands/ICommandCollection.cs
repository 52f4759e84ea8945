/*
 * A command that is itself a settable collection of commands, with a flat flag.
 */
using System.Windows.Input;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandCollection : IBaseCommand, ICommand
{
	System.Collections.Generic.ICollection<IBaseCommand> Commands { get; set; }
	bool IsFlat { get; set; }
}

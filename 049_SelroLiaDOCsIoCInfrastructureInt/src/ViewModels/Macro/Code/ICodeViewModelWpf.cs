/*
 * WPF side of a code view model: it is initialized with its layout view model and adds commands to
 * a list.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Macro.Code;

public interface ICodeViewModelWpf
{
	void Initialize(ILayoutViewModel baseClass);
	void AddCommands(ICommandsList commands);
}

/*
 * Toolbar with a main menu, a status bar, a context menu and an observable collection of bars,
 * plus a dictionary of commands keyed by CommandKey. Commands are fetched by type through a
 * parameterless constructor, constructor arguments or IoC, and one toolbar can be overridden by
 * another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Structs.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IToolbarViewModel
{
    bool IsVisible { get; set; }

    IBarViewModel MainMenu { get; }
    IBarViewModel StatusBar { get; }
    IBarViewModel ContextMenu { get; }
    ObservableCollection<IBarViewModel> Bars { get; }

    IToolbarViewModel ActiveToolbar { get; }

    // ReSharper disable once CollectionNeverQueried.Global
    Dictionary<CommandKey, IBaseCommand> CommandsManager { get; }
    IBarViewModel RegisterBar(BarType barType, bool isVisible = true);
    bool RemoveCommand(IBaseCommand command);

    /// <summary>
    /// The new() constraint lets an implementation create the command with its parameterless
    /// constructor; the overload that takes arguments requires class instead.
    /// </summary>
    T GetCommand<T>() where T : IBaseCommand, new();

    T GetCommand<T>(params object[] args) where T : class, IBaseCommand;

	T GetCommandByIoC<T>() where T : class, IBaseCommand;

	bool ContainsCommand(Type commandType, params object[] args);

	void OverrideToolbar(IToolbarViewModel mainToolbar);

	void ClearCommands();
}

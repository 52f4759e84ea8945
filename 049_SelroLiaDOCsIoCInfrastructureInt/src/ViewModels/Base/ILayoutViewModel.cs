/*
 * Layout view model contract that combines initialization, dialog ownership, a default command and
 * read-only state with a hosted view and a command layer. Commands are reached through a settings
 * manager and a toolbar, looked up by type, listed per bar type and removed. After a command runs,
 * it is reported with its bool result through OnCommandExecuted and the CommandExecuted event.
 * ViewChanged reports the current and previous view.
 */
using System;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Search;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ILayoutViewModel : IViewModelWithInitialization, IDialogOwnerWindowSource, ISupportDefaultCommand, ISupportReadOnly
    {
        #region View

        /// <summary>
        /// Форма в которой расположена форма представления модели.
        /// </summary>
        IView View { get; }

        /// <summary>
        /// Событие, возникает при изменении формы, при использовании дочерних вкладок.
        /// </summary>
        event Action<IViewChangedArgs> ViewChanged;

        #endregion View

        #region Commands

        #region CommandsSettingsManager..

        ICommandsSettingsManagerBase CommandsSettingsManager { get; }
        IToolbarViewModel Toolbar { get; }

        void UpdateCommands(); 
        void OnCommandExecuted(IBaseCommand command, bool result);

        /// <summary>
        /// The new() constraint lets this overload create T without arguments. The next two
        /// overloads instead require a reference type: one takes an args array, and the other goes
        /// through GetCommandByIoC.
        /// </summary>
        T GetCommand<T>()
            where T : IBaseCommand, new();

        T GetCommand<T>(params object[] args)
            where T : class, IBaseCommand;

        T GetCommandByIoC<T>()
            where T : class, IBaseCommand;

        ICommandsList GetCommandsInternal(ICommandCollection parentCommand, Enums.Commands.BarType barType, CancellationToken cancellationToken);
        bool RemoveCommand(IBaseCommand command);

        event Action<IBaseCommand, bool> CommandExecuted;
        #endregion CommandsSettingsManager...

        ICommandInfo[] GetRestrictiveCommandsList();
        bool ShowAllCommands { get; set; }

        #endregion Commands
    }
}

/*
 * Supplies what process commands need: the server connection, the procedures reference, the
 * condition path, a closed flag and the owning layout view model. It also fills command lists.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcessCommandProvider
    {
        ServerConnection Connection { get; }

        Reference ProceduresReference { get; }

        ReferencePath ConditionPath { get; }

        bool IsClosed { get; }

        ILayoutViewModel Owner { get; }


        /// <summary>
        /// Adds commands to the given list under the parent command collection for the bar type
        /// passed in. The token allows the work to be cancelled.
        /// </summary>
        void FillCommands(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
    }
}

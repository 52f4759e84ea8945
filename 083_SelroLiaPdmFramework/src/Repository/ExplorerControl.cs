/*
 * Declares the file repository explorer control: a refreshable WinForms control that is also a
 * command repository, reports selection changes and command picks through settable delegates, and
 * tracks a current folder.
 */
using SelroLia.PdmFramework.Commands;

namespace SelroLia.PdmFramework.Repository
{
    /// <summary>
    /// Delegate IExplorerCommand for ExplorerControl
    /// </summary>
    /// <param name="copy"></param>
    /// <param name="reason"></param>
    /// <returns></returns>
    public delegate bool ExplorerCommandHandler(IWorkingCopy copy, SelectionChangeReason reason);

    /// <summary>API PDMFileRepository.dll</summary>
    public interface IExplorerControl : IExplorerView, IPdmCommandsRepository
    {
        System.Windows.Forms.Control Control { get; }

        System.Drawing.Icon Icon { get; }

        [System.Obsolete]
        bool SupportOnIdle { get; set; }

        [System.Obsolete("Will be removed in next version. To add commands use IPdmCommandsRepository.CreateCommands event.")]
        void AddCommand(IRepositoryCommand command, PDMCommandType type, bool addOnlyNotSupported);

        [System.Obsolete("Will be removed in next version. To work with commands type use PdmCommandType.")]
        bool IsSupported(PDMCommandType type);

        /// <summary>
        /// These are settable delegates, not events, so assigning one replaces the previous
        /// handler. Each delegate receives the working copy and a SelectionChangeReason and returns
        /// a Boolean.
        /// </summary>
        ExplorerCommandHandler SelectCommand { get; set; }
        ExplorerCommandHandler SelectionChanged { get; set; }

        IRepositoryFolder CurrentFolder { get; set; }

        void Close();
    }

    public interface IExplorerView
    {
        void Refresh();
    }
}

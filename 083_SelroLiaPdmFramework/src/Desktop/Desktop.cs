/*
 * Declares the desktop API and its embeddable control. Check-out, check-in and undo check-out each
 * come in two forms: one takes a single working copy, the other takes file paths together with an
 * explicit service set. The control is also a command repository, so it raises CreateCommands and
 * answers IsSupported.
 */
using System.Collections.Generic;
using SelroLia.PdmFramework.Commands;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Desktop
{
    /// <summary>API PDMDesktop.dll</summary>
    public interface IDesktop
    {
        IDesktopControl CreateControl();

        void CheckOut(IReferenceItem workingCopy, bool delete);
        void CheckOut(IEnumerable<string> paths, IServiceSet service, bool delete);

        void CheckIn(IReferenceItem workingCopy, string comment, bool executeCallBack);
        void CheckIn(IEnumerable<string> paths, IServiceSet service, string comment, bool executeCallBack);

        void UndoCheckOut(IReferenceItem workingCopy);
        void UndoCheckOut(IEnumerable<string> paths, IServiceSet service);
    }

    /// <summary>
    /// Визуальная часть рабочего окна, в котором отображается перечень объектов,
    /// относящихся к текущему проекту.
    /// </summary>
    public interface IDesktopControl : IPdmCommandsRepository
    {
        System.Windows.Forms.Control Control { get; }

        System.Drawing.Icon Icon { get; }

        void Close();
        void Refresh();
    }
}

/*
 * Finds the interactive CAD control behind a window handle and carries a SynchronizationContext
 * for it. InteractiveCADs numbers the supported CAD programs with fixed values from 0 to 4.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Model.FilePreview.Contract;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    public interface IInteractiveCadControlProvider
    {
        IInteractiveCADControl FindInteractiveControl(IntPtr ptr);
        SynchronizationContext SynchronizationContext { get; set; }
        bool LoadApi();
    }

    public enum InteractiveCADs
    {
        SelroLiaCAD = 0,
        AutoDeskInventor = 1,
        EDrawings = 2,
        AutoCAD = 3,
        KOMPAS = 4,
    }
}

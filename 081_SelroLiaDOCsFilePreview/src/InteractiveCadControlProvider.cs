/*
 * Resolves window handles to interactive CAD controls and loads the CAD API, remembering the
 * synchronization context of the thread that loaded it.
 */
using System.Threading;
using System.Windows.Forms;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.DOCsFilePreview
{
    public class InteractiveCadControlProvider : IInteractiveCadControlProvider
    {
        public IInteractiveCADControl FindInteractiveControl(System.IntPtr ptr)
        {
            // Returns null when the handle belongs to no WinForms control or the control is not an
            // IInteractiveCADControl.
            var control = Control.FromHandle(ptr);
            return control as IInteractiveCADControl;
        }


        public SynchronizationContext SynchronizationContext { get; set; }
        public bool LoadApi()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext = context;
            return APILoader.Initialize(false, false, true);
        }
    }
}

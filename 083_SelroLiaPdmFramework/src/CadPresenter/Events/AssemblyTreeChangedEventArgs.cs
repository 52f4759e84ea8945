/*
 * Declares event data and a handler delegate for assembly-tree changes; ApplyDate is nullable, so
 * it can stay unset, unlike IsLaunchedPdm.
 */
using System;

namespace SelroLia.PdmFramework.CadPresenter.Events
{
    [Serializable]
    public class AssemblyTreeChangedEventArgs : EventArgs
    {
        public string Filter { get; set; }
        public bool? ApplyDate { get; set; }
        public bool IsLaunchedPdm { get; set; }
    }
    public delegate void AssemblyTreeChangedEventHandler(object sender, AssemblyTreeChangedEventArgs e);
}

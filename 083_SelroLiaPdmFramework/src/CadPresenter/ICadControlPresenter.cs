/*
 * Declares a CAD control presenter that reports selection, focus and assembly-tree changes outward
 * and accepts a selection pushed in through SetSelection.
 */
using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.CadPresenter.Events;
using SelroLia.PdmFramework.CadPresenter.Model;

namespace SelroLia.PdmFramework.CadPresenter
{
    public interface ICadControlPresenter
    {
        /// <summary>
        /// This is a settable delegate, not an event, so assigning a handler replaces any earlier
        /// one.
        /// </summary>
        SelectionChangedDelegate SelectionChanged { get; set; }

        event EventHandler<StateControlArgs> StateChanged;

        event AssemblyTreeChangedEventHandler AssemblyTreeChanged;

        void SetSelection(IEnumerable<AssemblyItem> assemblyItems);
    }
}

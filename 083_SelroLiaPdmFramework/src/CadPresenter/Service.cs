/*
 * Holds the data passed between a CAD presenter and its host: measurement results, selection
 * changes and focus changes, plus the IDocsCallback contract for opening an item, setting the
 * selection and reporting measurements. Each argument class takes its values in its constructor
 * and exposes them read-only afterwards.
 */
using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.CadPresenter.Events;
using SelroLia.PdmFramework.CadPresenter.Model;

namespace SelroLia.PdmFramework.CadPresenter
{
    [Serializable]
    public class ObjectsMeasuredEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the given list references without copying or checking them, so null lists or lists
        /// of unequal length pass straight through.
        /// </summary>
        public ObjectsMeasuredEventArgs(IList<string> values, IList<string> modelObjects)
        {
            Values = values;
            ModelObjects = modelObjects;
        }

        public IList<String> Values { get; }

        public IList<String> ModelObjects { get; }
    }

    public delegate void SelectionChangedDelegate(SelectionChangedArgs args);

    public class SelectionChangedArgs
    {
        public IEnumerable<AssemblyItem> SelectedItems { get; private set; }

        public SelectionChangedArgs(IEnumerable<AssemblyItem> items)
        {
            SelectedItems = items;
        }
    }

    public enum StateControl
    {
        GotFocus,
        LostFocus,
    }

    public class StateControlArgs : EventArgs
    {
        public StateControlArgs(StateControl stateControl)
        {
            StateControl = stateControl;
        }

        public StateControl StateControl { get; }
    }

    public interface IDocsCallback
    {
        void Open(AssemblyItem item);
        void SetSelected(IEnumerable<AssemblyItem> items);
        void ObjectsMeasured(ObjectsMeasuredEventArgs argfs);
    }
}

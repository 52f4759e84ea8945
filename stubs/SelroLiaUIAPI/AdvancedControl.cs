// Stand-in for SelroLiaUIAPI (the CAD program's UI assembly): its advanced document control (the
// document view with the CAD's own tree, measuring and editing commands) and its events. Like the
// API's control it draws nothing and holds what it is given: documents need a session, which the
// CAD stand-in refuses.
using System;
using System.Collections.Generic;
using SelroLia.Model;

namespace SelroLia.UI
{
    public class AdvancedControl : Control
    {
        public ViewStyleMode ViewStyle { get; set; }

        public bool CanEditDocuments { get; set; }

        /// <summary>
        /// Objects were measured by the user's measuring command.
        /// </summary>
        public event EventHandler<ObjectsMeasuredEventArgs> ObjectsMeasured;

        /// <summary>
        /// The selection of the shown document changed.
        /// </summary>
        public event EventHandler<DocumentEventArgs> SelectionChanged;
    }

    public class ObjectsMeasuredEventArgs : EventArgs
    {
        public ObjectsMeasuredEventArgs(IList<ModelObject> objects, IList<Measure.Value> values)
        {
            Objects = objects;
            Values = values;
        }

        public IList<ModelObject> Objects { get; }

        public IList<Measure.Value> Values { get; }

        /// <summary>
        /// Set by a handler to keep the measuring command running after the event.
        /// </summary>
        public bool KeepCommandRunning { get; set; }
    }
}

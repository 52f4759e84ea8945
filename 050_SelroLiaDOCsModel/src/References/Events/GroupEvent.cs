/*
 * Event arguments carrying a group event and its macro context; the Raising variant adds a Cancel
 * flag that handlers set to stop the event.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.References.Events
{
    public class GroupEventRaiseEventArgs : EventArgs
    {
        public GroupEventRaiseEventArgs() { }

        public ParameterGroupEvent Event { get; set; }
        public MacroContext Context { get; set; }
    }

    public class GroupEventRaisingEventArgs : GroupEventRaiseEventArgs
    {
        public GroupEventRaisingEventArgs() { }

        public Boolean Cancel { get; set; }
    }
}

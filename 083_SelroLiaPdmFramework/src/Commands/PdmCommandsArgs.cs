/*
 * Event data whose Commands list starts empty for handlers to add to; only code in the same
 * assembly can replace the list, because its setter is internal.
 */
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Commands
{
    public delegate void CreatePdmCommandsEventHandler(CreatePdmCommandsArgs args);

    public sealed class CreatePdmCommandsArgs
    {
        public CreatePdmCommandsArgs()
        {
            Commands = new List<IPdmCommand>();
        }

        public List<IPdmCommand> Commands { get; internal set; }
        public object FocusedObject { get; set; }
        public bool AddOnlyNotSupported { get; set; }
    }
}

/*
 * A captioned, typed command with an icon key. It executes to an ICommandResult and may hold child
 * commands, so commands can nest.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.PdmFramework.WorkSession
{
    public interface IWorkSessionCommand
    {
        string Caption { get; }
        WorkSessionCommandType CommandType { get; }
        Guid IconKey { get; }

        ICommandResult Execute();
        IEnumerable<IWorkSessionCommand> Children { get; }
    }
}

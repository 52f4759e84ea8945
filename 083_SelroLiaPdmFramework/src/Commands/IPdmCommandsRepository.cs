/*
 * Declares a command source that raises CreateCommands and answers whether it supports a given
 * command type.
 */
using System;

namespace SelroLia.PdmFramework.Commands
{
    public interface IPdmCommandsRepository
    {
        event CreatePdmCommandsEventHandler CreateCommands;
        
        Boolean IsSupported(PdmCommandType type);
    }
}

/*
 * The outcome of a command: a success flag, a message and an untyped data payload.
 */
using System;

namespace SelroLia.PdmFramework.WorkSession
{
    public interface ICommandResult
    {
        bool Success { get; }
        String Message { get; }
        Object Data { get; }
    }
}

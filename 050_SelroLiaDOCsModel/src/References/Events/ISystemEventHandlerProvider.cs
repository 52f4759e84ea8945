/*
 * Entry-point provider identified by a GUID and a name that runs a named entry point in a macro
 * context with arguments and tells which parameter groups it supports.
 */
using System;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Events
{
    public interface ISystemEventHandlerProvider : IEntryPointProvider
    {
        Guid Guid { get; }

        string HandlerName { get; }

        object Run(MacroContext context, string entryPoint, params object[] args);

        bool SupportsParameterGroup(Guid parameterGroupGuid);
    }
}

/*
 * Describes a callable entry point: its name, title, return type and parameters, each parameter
 * giving its name, title, type, whether it is optional and its default value.
 */
using System;

namespace SelroLia.DOCs.Model.References.Events
{
    public interface IEntryPoint
    {
        string Name { get; }

        string Title { get; }

        Type ReturnType { get; }

        IEntryPointParameter[] GetParameters();
    }

    public interface IEntryPointParameter
    {
        string Name { get; }

        string Title { get; }

        Type Type { get; }

        bool IsOptional { get; }

        object DefaultValue { get; }
    }
}

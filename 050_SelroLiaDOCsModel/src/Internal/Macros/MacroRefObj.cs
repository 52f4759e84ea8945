/*
 * Wraps a loaded macro assembly and its guid as a MarshalByRefObject, so it can be called by
 * reference across a remoting boundary. Runs go through MacroManager with the assembly's exported
 * types, and the result is then passed through NonGenericTaskExecutor. When the run succeeds, an
 * enumerable result that is not a string, not an IList and not a transparent proxy is turned into
 * a list by CastListTypeOrNull.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Events;
using static SelroLia.DOCs.Model.Internal.Macros.MacroManager;

namespace SelroLia.DOCs.Model.Internal.Macros
{
    internal sealed class MacroRefObj : MarshalByRefObject
    {
        private readonly Assembly _assembly;
        private readonly Guid _guid;

        public MacroRefObj(Assembly assembly, Guid guid)
        {
            _assembly = assembly;
            _guid = guid;
        }

        public bool Run(MacroContext context, string entryPoint, object?[] args, out object? result)
        {
            // Exported types are read from the assembly on every call, not cached.
            var status = RunMacroCore(_guid, context, entryPoint, args, _assembly.GetExportedTypes(), out result);

            result = SelroLia.DOCs.Common.Helpers.NonGenericTaskExecutor.Run(result);

            // Strings are enumerable, so they are excluded explicitly, and proxies are left
            // untouched. Only a successful run has its result converted.
            if (status && !System.Runtime.Remoting.RemotingServices.IsTransparentProxy(result) &&
                result is not string &&
                result is not IList
                && result is IEnumerable value
                )
            {
                result = value.CastListTypeOrNull();
            }

            return status;
        }

        public async Task<(bool, object?)> RunAsync(MacroContext context, string entryPoint, object?[] args)
        {
            // Same flow as Run, but with the core run and the task handling both awaited.
            var (isCompleted, result) = await RunMacroCoreAsync(_guid, context, entryPoint, args, _assembly.GetExportedTypes()).ConfigureAwait(false);

            result = await NonGenericTaskExecutor.RunAsync(result).ConfigureAwait(false);

            if (isCompleted && !System.Runtime.Remoting.RemotingServices.IsTransparentProxy(result) &&
               result is not string &&
               result is not IList
               && result is IEnumerable value
               )
            {
                result = value.CastListTypeOrNull();
            }

            return (isCompleted, result);
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so it is not released while
        /// callers still hold it.
        /// </summary>
        public override object? InitializeLifetimeService()
        {
            return null;
        }

        internal IEntryPoint[] GetEntryPoints()
        {
            return MacroManager.GetEntryPoints(_assembly.GetExportedTypes());
        }

        internal Type? GetMacroProviderType()
        {
            return MacroManager.GetMacroProviderType(_assembly);
        }
    }
}

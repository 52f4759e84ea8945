/*
 * Creates a run-and-save dynamic assembly with one module and exposes both, together with the
 * module name, to code that emits types.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace SelroLia.DOCs.Common.DynamicAssembly
{
    public class DynamicAssemblyBuilder
    {
        public DynamicAssemblyBuilder(string moduleName) : this(moduleName, moduleName)
        {
        }

        public DynamicAssemblyBuilder(string assemblyName, string moduleName)
        {
            // Blank or whitespace names are rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(assemblyName))
                throw new ArgumentNullException(nameof(assemblyName));
            if (string.IsNullOrWhiteSpace(moduleName))
                throw new ArgumentNullException(nameof(moduleName));

            ModuleName = moduleName;
            // The AssemblyName is built from moduleName, and the module then takes the assembly's
            // resulting name.
            Assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(moduleName),
                AssemblyBuilderAccess.RunAndSave);
            Module = Assembly.DefineDynamicModule(Assembly.GetName().Name);
        }

        public AssemblyBuilder Assembly { get; }

        public string ModuleName { get; }

        public ModuleBuilder Module { get; }

        public override string ToString() => ModuleName;
    }
}

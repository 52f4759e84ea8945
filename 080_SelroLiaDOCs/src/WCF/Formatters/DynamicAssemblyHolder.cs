/*
 * Holds one dynamic assembly builder, shared by every generated formatter and interface type,
 * whose module they are defined in.
 */
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class DynamicAssemblyHolder
    {
        private static readonly DynamicAssemblyBuilder _instance = new(ModuleName);

        public const string ModuleName = "SelroLia.DOCs.WCF.Service";

        internal static ModuleBuilder Builder => _instance.Module;
    }
}

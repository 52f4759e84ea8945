/*
 * Keeps one shared dynamic module, named by ModuleName, and hands its ModuleBuilder to code that
 * emits types at run time.
 */
using System.Reflection;
using System.Reflection.Emit;
using SelroLia.DOCs.Common.DynamicAssembly;

namespace ZeroFormatter.Internal
{
    internal static class DynamicAssemblyHolder
    {
        public const string ModuleName = "ZeroFormatter.Segments";

        internal static ModuleBuilder Builder
        {
            get { return _instance.Module; }
        }

        static readonly DynamicAssemblyBuilder _instance = new DynamicAssemblyBuilder(ModuleName);
    }
}

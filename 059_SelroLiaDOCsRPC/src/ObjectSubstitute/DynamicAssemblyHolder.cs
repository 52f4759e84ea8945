/*
 * Keeps one shared dynamic assembly builder named ModuleName. Builder exposes its module, so the
 * emitted object-substitute types share one dynamic module.
 */
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.DynamicAssembly;

namespace SelroLia.DOCs.RPC.ObjectSubstitute
{
	internal static class DynamicAssemblyHolder
	{
		public const string ModuleName = "SelroLia.DOCs.ObjectSubstitute";

		private static readonly DynamicAssemblyBuilder _instance = new DynamicAssemblyBuilder(ModuleName);

		public static ModuleBuilder Builder => _instance.Module;
	}
}

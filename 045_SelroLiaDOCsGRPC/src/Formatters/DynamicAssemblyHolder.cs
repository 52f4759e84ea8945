/*
 * Holds one dynamic assembly for the process; its module receives the emitted formatter types, and
 * ModuleName also prefixes their class names.
 */
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;

namespace SelroLia.DOCs.GRPC.Formatters
{
	internal static class DynamicAssemblyHolder
	{
		public const string ModuleName = "SelroLia.DOCs.GRPC.Service";

		private static readonly DynamicAssemblyBuilder _instance = new DynamicAssemblyBuilder(ModuleName);

		internal static ModuleBuilder Builder => _instance.Module;
	}
}

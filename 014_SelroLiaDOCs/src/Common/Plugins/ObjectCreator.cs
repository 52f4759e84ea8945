using System;

namespace SelroLia.DOCs.Common.Plugins
{
	/// <summary>
	/// Creates an object of the first class of an optional product assembly that implements an
	/// interface (see AssemblyLoader).
	/// </summary>
	public static class ObjectCreator
	{
		/// <summary>
		/// A new instance (through its parameterless constructor) of the class of the assembly that
		/// implements T; null when the assembly is absent or has no such class.
		/// </summary>
		public static T CreateObject<T>(string assemblyFileName) where T : class
		{
			var type = new AssemblyLoader(assemblyFileName).GetInterfaceInAssembly<T>(false);

			return type == null ? null : (T)Activator.CreateInstance(type);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.DOCs.Common.Plugins
{
	/// <summary>
	/// A cache of the assemblies loaded through a loader: Add keeps each assembly (once, by full
	/// name) and hands it to the derived class's LoadAssembly together with the loader.
	/// </summary>
	public abstract class AssemblyCacheExtension
	{
		/// <summary>
		/// The assemblies added so far, by full name.
		/// </summary>
		protected Dictionary<string, AssemblyInfo> LoadedAssemblyes { get; } = new Dictionary<string, AssemblyInfo>();

		public void Add(AssemblyLoader loader, Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			lock (LoadedAssemblyes)
			{
				if (!LoadedAssemblyes.TryGetValue(assembly.FullName, out var assemblyInfo))
				{
					assemblyInfo = new AssemblyInfo(assembly);
					LoadedAssemblyes.Add(assembly.FullName, assemblyInfo);
				}

				LoadAssembly(loader, assemblyInfo);
			}
		}

		public abstract void LoadAssembly(AssemblyLoader loader, AssemblyInfo assemblyInfo);

		public abstract void Remove(Assembly assembly);

		public abstract void Clear();
	}
}

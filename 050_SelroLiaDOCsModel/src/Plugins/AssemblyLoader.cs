using System.Reflection;
using SelroLia.DOCs.Model.Internal.Plugins;

namespace SelroLia.DOCs.Model.Plugins
{
	/// <summary>
	/// The model's loader of application assemblies: each assembly it loads is handed to the
	/// model's assembly cache, which registers the plugin library the assembly holds.
	/// </summary>
	public class AssemblyLoader : SelroLia.DOCs.Common.Plugins.AssemblyLoader
	{
		public AssemblyLoader(string fileName)
			: base(fileName)
		{
		}

		internal static ModelAssemblyCache Cache { get; } = new ModelAssemblyCache();

		public new Assembly LoadAssembly()
		{
			var assembly = base.LoadAssembly();
			if (assembly != null)
				Cache.Add(this, assembly);

			return assembly;
		}
	}
}

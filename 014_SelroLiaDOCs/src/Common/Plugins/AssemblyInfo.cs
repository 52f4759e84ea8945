using System;
using System.Reflection;

namespace SelroLia.DOCs.Common.Plugins
{
	/// <summary>
	/// An assembly kept by an assembly cache (see AssemblyCacheExtension).
	/// </summary>
	public class AssemblyInfo
	{
		public AssemblyInfo(Assembly assembly)
		{
			Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
		}

		public Assembly Assembly { get; }
	}
}

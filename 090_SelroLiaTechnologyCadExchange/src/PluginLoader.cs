/*
 * Loads the CAD plugin assembly from the entry executable's folder and instantiates its control
 * provider, or returns null if none is exported.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Technology.CadExchange
{
	public class PluginLoader
	{
		private const string s_SelroLiaCad = "SelroLia.FilePreview.Cad";

		public IInteractiveCadControlProvider Load()
		{
			var filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + $"\\{s_SelroLiaCad}.dll";
			var assembly = Assembly.LoadFrom(filePath);

			// Takes the first exported matching class, which CreateInstance needs to have a public
			// parameterless constructor.
			var provider = assembly.ExportedTypes.FirstOrDefault(t => t.IsClass && typeof(IInteractiveCadControlProvider).GetTypeInfo().IsAssignableFrom(t.GetTypeInfo()));
			if (provider == null)
				return null;

			return (IInteractiveCadControlProvider)Activator.CreateInstance(provider);
		}
	}
}

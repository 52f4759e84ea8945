/*
 * Tracks one IPluginLibrary instance per plugin type found in assemblies that the base cache has
 * loaded, exposing them through a read-only view. LoadAssembly finds, creates and registers the
 * plugin and then stores it. Remove drops the plugin whose type matches an assembly, and Clear
 * drops them all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.Model.Internal.Plugins
{
	internal sealed class ModelAssemblyCache : AssemblyCacheExtension
	{
		private readonly List<IPluginLibrary> _plugins = new List<IPluginLibrary>();
		
		public ModelAssemblyCache()
		{
			// The wrapper reflects later changes to _plugins, so callers see additions and
			// removals without getting the mutable list.
			Plugins = _plugins.AsReadOnly();
		}

		public ReadOnlyCollection<IPluginLibrary> Plugins { get; }

		public override void LoadAssembly(SelroLia.DOCs.Common.Plugins.AssemblyLoader loader, AssemblyInfo assemblyInfo)
		{
			var pluginType = loader.GetInterfaceInAssembly(typeof(IPluginLibrary), true);

			// Assemblies without the interface, or whose plugin type is already held, are skipped
			// before any instance is created.
			if (pluginType == null
				|| _plugins.Any(p => p.GetType() == pluginType))
			{
				return;
			}

			var plugin = assemblyInfo.Assembly.CreateInstance(pluginType.FullName) as IPluginLibrary;

			if (plugin == null)
			{
				return;
			}

			plugin.RegisterPlugin();

			SetPlugin(plugin);
		}

		private void SetPlugin(IPluginLibrary plugin)
		{
			if (plugin == null)
			{
				throw new ArgumentNullException(nameof(plugin));
			}

			var isAdded = false;
			// The plugin's assembly must already be among the base class's LoadedAssemblyes,
			// otherwise an InvalidOperationException is raised.
			foreach (var assembly in LoadedAssemblyes.Values)
			{
				if (assembly.Assembly == plugin.GetType().Assembly)
				{
					isAdded = true;
					break;
				}
			}

			if (!isAdded)
			{
				throw new InvalidOperationException("Execute Add(Assembly assembly) before this.");
			}

			if (!_plugins.Contains(plugin))
			{
				_plugins.Add(plugin);
			}
		}

		public override void Remove(Assembly assembly)
		{
			// A fresh loader built from the assembly's file location finds the plugin type, and
			// then the first held plugin of that type is removed.
			var pluginType = new SelroLia.DOCs.Model.Plugins.AssemblyLoader(assembly.Location).GetInterfaceInAssembly(typeof(IPluginLibrary), true);
			
			if (pluginType == null)
			{
				return;
			}

			var pluginToRemove = _plugins.FirstOrDefault(p => p.GetType() == pluginType);
			if (pluginToRemove != null)
			{
				_plugins.Remove(pluginToRemove);
			}
		}

		public override void Clear()
		{
			_plugins.Clear();
		}
	}
}

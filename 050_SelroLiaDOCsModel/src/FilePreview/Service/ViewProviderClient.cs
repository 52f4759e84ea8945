/*
 * Connects to the preview host over a duplex channel. ViewProviderClient opens the channel with an
 * InstanceContext that holds a ViewProviderCallback, which serves the host's plugin calls. The
 * callback creates a plugin once per module and class name and caches it in a static list shared
 * by all callback instances. It then passes the data to the plugin together with the owner's
 * control, or null when there is no owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelroLia.DOCs.Model.FilePreview.Contract;
using System.ServiceModel.Channels;
using System.IO;
using System.Reflection;
using SelroLia.PdmFramework.Resolve;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
	/// <summary>
	/// Callbacks may arrive concurrently and off the caller's synchronization context. The lock
	/// below therefore serialises both plugin creation and every ExchangeData call.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, MaxItemsInObjectGraph = Int32.MaxValue)]
	internal class ViewProviderCallback : IViewProviderCallback
	{
		private static object _syncRoot = new object();

		private class PluginItem
		{
			public string ModuleName;
			public string ClassName;
			public IFilePreviewPlugin Instance;
		}

		private static List<PluginItem> _plugins = new List<PluginItem>();

		private IViewerServiceOwner _owner = null;

		public ViewProviderCallback(IViewerServiceOwner owner)
		{
			_owner = owner;
		}
		
		public byte[] BackwardExchangePluginData(string pluginModuleName, string pluginClassName, byte[] data)
		{
			try
			{
				lock (_syncRoot)
				{
					var item = _plugins.FirstOrDefault(i => i.ModuleName == pluginModuleName && i.ClassName == pluginClassName);
					if (item == null)
					{
						item = new PluginItem();
						item.ModuleName = pluginModuleName;
						item.ClassName = pluginClassName;

						// If the value names an existing file, it is loaded as an assembly and its
						// directory is registered for dependency resolution. Any other value is
						// treated as an assembly name.
						if (File.Exists(pluginModuleName))
						{
							AssemblyResolver.Instance.AddDirectory(Path.GetDirectoryName(pluginModuleName));
							var assembly = AppDomain.CurrentDomain.Load(new AssemblyName { CodeBase = pluginModuleName });
							item.Instance = (IFilePreviewPlugin)assembly.CreateInstance(pluginClassName);
						}
						else
						{
							item.Instance = (IFilePreviewPlugin)Activator.CreateInstance(pluginModuleName, pluginClassName).Unwrap();
						}
						
						_plugins.Add(item);
					}

					return item.Instance.ExchangeData(_owner == null ? null : _owner.Control, data, null);
				}
			}
			catch (Exception e)
			{
				// Failures, including a failed cast to IFilePreviewPlugin, reach the host as a
				// FaultData fault with code ExchangePluginData.
				throw new FaultException<FaultData>(new FaultData(e), e.Message, new FaultCode("ExchangePluginData"));
			}
		}
	}

	internal class ViewProviderClient : DuplexClientBase<IViewProvider>
	{
		public ViewProviderClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
		{
		}

		public IViewProvider Channel
		{
			get { return base.Channel; }
		}
	}
}

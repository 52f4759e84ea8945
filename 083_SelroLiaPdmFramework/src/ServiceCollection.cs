/*
 * Keeps a process-wide static list of service sets loaded from assembly files.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.PdmFramework
{
	public class ServiceCollection
	{
		
		public static List<IServiceSet> Collection
		{
			get { return _services; }
		}


		/// <summary>
		/// Loads the assembly at path and creates the first exported type that implements
		/// IServiceSet and whose being an IFilePreviewServiceSet equals filePreview. That instance
		/// is added to Collection and returned, and null comes back when no type matches. Loading
		/// the same path twice adds a second instance.
		/// </summary>
		public static IServiceSet Load(string path, bool filePreview)
		{
			Assembly assembly = System.Reflection.Assembly.LoadFrom(path);
			if (assembly == null)
				return null;

			Type[] types = assembly.GetExportedTypes();
			for (int i = 0; i < types.Length; i++)
			{
				if (types[i].GetInterface(typeof(IServiceSet).FullName) != null 
					&& typeof(IFilePreviewServiceSet).IsAssignableFrom(types[i]) == filePreview)
				{

					IServiceSet serviceSet = assembly.CreateInstance(types[i].FullName) as IServiceSet;
					if (serviceSet != null)
					{
						_services.Add(serviceSet);
						return serviceSet;
					}
				}
			}
			return null;
		}

		private static List<IServiceSet> _services = new List<IServiceSet>();
	}



}

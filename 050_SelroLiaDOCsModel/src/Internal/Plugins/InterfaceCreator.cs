namespace SelroLia.DOCs.Model.Internal.Plugins
{
	using System;

	using SelroLia.DOCs.Model.Plugins;
	using SelroLia.DOCs.Common.Plugins;

	/// <summary>
	/// This class is used to create an interface.
	/// <br/>
	/// <b>Необходимо заменить на PluginManager.</b>
	/// </summary>
	/// <typeparam name="T">Тип создаваемого класса</typeparam>
	internal class InterfaceCreator<T> : InterfaceCreatorBase
	{
		#region Constructors
		/// <summary>
		/// The private constructor means instances come only from the CreateInstance factories.
		/// </summary>
		private InterfaceCreator() { }
		#endregion

		#region CreateInstance
		/// <summary>
		/// Создает экземпляр объекта
		/// </summary>
		public static InterfaceCreator<T> CreateInstance()
		{
			return CreateInstance(null);
		}

		/// <summary>
		/// Создает экземпляр объекта
		/// </summary>
		public static InterfaceCreator<T> CreateInstance(Context context)
		{
			// A null context is replaced by Context.Empty, so the cache and map lookups always
			// receive a context.
			InterfaceCreator<T> result = new InterfaceCreator<T>() { Context = context ?? Context.Empty };
			result.AssemblyLoader = result.FindInterfaceInRepository();
			return result;
		}

		/// <summary>
		/// Создает экземпляр объекта для указанной сборки и класса и загружает его из этой сборки.
		/// </summary>
		/// <param name="assemblyFileName">Имя файла, в котором находится сборка</param>
		/// <param name="assemblyClassName">Имя класса, который нужно загрузить</param>
		/// <returns>Объект, созданный по имени класса и имени файла из него был загружен</returns>
		public static InterfaceCreator<T> CreateInstance(string assemblyFileName, string assemblyClassName)
		{
			// This overload sets no context and does not consult the cache or the repositories.
			return new InterfaceCreator<T>() { AssemblyLoader = new AssemblyLoader(assemblyFileName, assemblyClassName) };
		}
		#endregion

		/// <summary>
		/// Creates an object of specified session and class. Loads the object from its assembly.
		/// </summary>
		/// <returns>Ccreated object</returns>
		public sealed override object CreateInterfaceAsObject()
		{
			return CreateInterface();
		}

		/// <summary>
		/// Creates an object of specified type
		/// </summary>
		/// <returns>Created object</returns>
		public T CreateInterface()
		{
			return CreateInterface(true);
		}

		/// <summary>
		/// Searches for an implementation only when no loader or no class name is set, and caches
		/// any loader found.
		/// </summary>
		public void FindAndSetAssemblyLoader(bool findInAllAssemblies, bool throwOnNotFound = false)
		{
			Type interfaceType = null;
			if (AssemblyLoader == null || String.IsNullOrEmpty(AssemblyLoader.ClassName))
			{
				interfaceType = typeof(T);
				// With a null loader the call resolves to the static search over all assemblies;
				// otherwise the current loader's assembly is searched.
				Type loadedType = findInAllAssemblies || AssemblyLoader == null
					? AssemblyLoader.FindInterfaceInAllAssembliesInternal(interfaceType)
					: AssemblyLoader.GetInterfaceInAssembly(interfaceType, true);

				if (loadedType != null)
				{
					AssemblyLoader = new AssemblyLoader(loadedType.Assembly.Location, loadedType.FullName);
				}

				if (AssemblyLoader != null)
				{
					InterfaceCreatorCache.Instance.AddToCache(interfaceType, Context, AssemblyLoader);
				}
			}

			// Without a loader this throws only when asked to; otherwise the caller gets a null
			// loader.
			if (AssemblyLoader == null && throwOnNotFound)
			{
				throw new AssemblyLoaderNotFoundException(interfaceType != null ? interfaceType.Assembly.Location : null);
			}
		}

		/// <summary>
		/// Creates an object of specified type
		/// </summary>
		/// <param name="findInAllAssemblies">Определяет, нужно ли искать реализацию интерфейса во всех сборках, в которых он может быть.</param>
		/// <returns>Created object</returns>
		public T CreateInterface(bool findInAllAssemblies)
		{
			// Throws when no implementation is found, so the loader used on the next line is set.
			FindAndSetAssemblyLoader(findInAllAssemblies, true);
			return AssemblyLoader.GetClassObject<T>();
		}

		#region FindInterfaceInRepository
		/// <summary>
		/// Поиск библиотеки с реализовацией интерфейса, которая должна быть использована
		/// </summary>
		/// <returns>Загрузчик сборки</returns>
		private AssemblyLoader FindInterfaceInRepository()
		{
			Type interfaceType = typeof(T);
			// The cache key is the interface type together with the context.
			AssemblyLoader assemblyLoader = InterfaceCreatorCache.Instance.GetFromCache(interfaceType, Context);
			if (assemblyLoader == null)
			{
				assemblyLoader = FindInterfaceByContextInServer();
				if (assemblyLoader == null)
				{
					// The server lookup always returns null, so the plugin map decides in
					// practice.
					assemblyLoader = FindInterfaceByContextInUIMap();
				}

				if (assemblyLoader != null)
				{
					InterfaceCreatorCache.Instance.AddToCache(interfaceType, Context, assemblyLoader);
				}
			}

			IsFoundInterfaceInReposytories = assemblyLoader != null;

			return assemblyLoader;
		}

		/// <summary>
		/// Поиск библиотеки с реализовацией интерфейса, которая должна быть использована
		/// <i>в карте реализаций модулей</i>
		/// </summary>
		/// <returns>Загрузчик сборки</returns>
		private AssemblyLoader FindInterfaceByContextInUIMap()
		{
			Type loadedType;
			// The map indexer is read without a check, so the interface type must have an entry
			// there.
			if (PluginInterfacesMap.Map[typeof(T)].TryGetValue(Context, out loadedType))
			{
				return new AssemblyLoader(loadedType.Assembly.Location, loadedType.FullName);
			}

			return null;
		}

		/// <summary>
		/// Поиск библиотеки с реализовацией интерфейса, которая должна быть использована
		/// <i>в базе данных на сервере</i>
		/// </summary>
		/// <returns>Загрузчик сборки</returns>
		private static AssemblyLoader FindInterfaceByContextInServer()
		{
			return null;
		}
		#endregion
	}
}

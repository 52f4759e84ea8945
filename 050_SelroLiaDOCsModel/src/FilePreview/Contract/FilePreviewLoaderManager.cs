using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using System.IO;
using SelroLia.PdmFramework.Resolve;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Представляет статический класс для обработки файлов предварительного просмотра.
    /// </summary>
    public static class FilePreviewLoaderManager
    {
        /// <summary>
        /// Словарь сборок, загруженных в домен
        /// </summary>
        private static Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Создает обработчик файлов предварительного просмотра по типу.
        /// </summary>
        /// <param name="type">Тип обработчика. Возможные варианты: icon, picture.</param>
        /// <returns>Обработчик файлов предварительного просмотра.</returns>
        public static IFilePreviewManager CreatePreviewByType(string type)
        {
            // Both supported types get the same built-in raster manager; any other value returns
            // null rather than throwing.
            if (type == "icon" || type == "picture")
            {
                return new FilePreviewManager();
            }

            return null;
        }

        /// <summary>
        /// Создает обработчик файлов предварительного просмотра из сборки.
        /// </summary>
        /// <param name="assemblyPath">Путь к сборке (директории).</param>
        /// <param name="assemblyName">Имя сборки.</param>
        /// <returns>Обработчик файлов предварительного просмотра.</returns>
        public static IFilePreviewManager CreatePreviewFromAssembly(string assemblyPath, string assemblyName)
        {
            // No base type or preview key is passed, so every exported class implementing
            // IFilePreviewManager is a candidate.
            return FilePreviewLoaderManager.CreateHandler<IFilePreviewManager>(assemblyPath, assemblyName);
        }

        /// <summary>
        /// Получить сборку из кэша. Если в кэш её ещё не успели помещать - загрузить.
        /// </summary>
        /// <param name="assemblyPath">Путь к сборке (директории).</param>
        /// <param name="assemblyName">Имя сборки.</param>
        /// <returns>Объект сборки.</returns>
        private static Assembly GetAssembly(string assemblyPath, string assemblyName)
        {
            Assembly assembly;
            // The cache key is the lower-cased assembly name alone, so two directories holding an
            // assembly of the same name share the first one loaded.
            if (_assemblies.TryGetValue(assemblyName.ToLower(), out assembly))
            {
                return assembly;
            }

            try
            {
                // The assembly name may include subfolders, so the directory to register is taken
                // from the combined path.
                assemblyPath = Path.Combine(assemblyPath, assemblyName);
                string directory = Path.GetDirectoryName(assemblyPath);

                // The directory is registered before loading so that the plugin's own dependencies
                // can be resolved next to it.
                SelroLia.PdmFramework.Resolve.AssemblyResolver.Instance.AddDirectory(directory);

                // LoadFrom loads into the load-from context; a failure goes on to the finally
                // block and then propagates to the caller.
                assembly = Assembly.LoadFrom(assemblyPath);
            }
            finally
            {
                // NOTE: Добавляем просто null в list, чтобы больше не пытаться загрузить информацию об этой сборке.
                _assemblies.Add(assemblyName.ToLower(), assembly);
            }

            // Null when loading failed, and every later call then gets that null from the cache.
            return assembly;
        }

        /// <summary>
        /// Создание обработчика
        /// </summary>
        /// <typeparam name="T">Тип создаваемого экземпляра</typeparam>
        /// <param name="assemblyPath">Путь к сборке (директории)</param>
        /// <param name="assemblyName">Имя сборки</param>
        /// <param name="baseType">Ограничение типа создаваемого объекта (null - не ограничивать)</param>
        /// <returns>Созданный экземпляр или null</returns>
        public static T CreateHandler<T>(string assemblyPath, string assemblyName,
			Type baseType = null, string previewKey = null) where T : class
        {
            try
            {
                // An empty or one-character path means the plugins are next to this assembly.
                if (assemblyPath.Length <= 1)
                {
                    assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                Assembly assembly = GetAssembly(assemblyPath, assemblyName);

                // Covers a name that failed to load on an earlier call and is cached as null.
                if (assembly == null)
                    return null;

                List<Type> types = GetControls<T>(assembly, baseType, previewKey);

                if (!types.Any())
                {
                    return null;
                }

                // A single candidate is created directly, whatever its IsDefault flag says.
                if (types.Count == 1)
                {
                    return assembly.CreateInstance(types[0].FullName) as T;
                }

				// The attribute is read without a null check; a candidate without it throws and is
				// caught below, so the method returns null.
				Type type = types.FirstOrDefault(o => ((FilePreviewerDescriptionAttribute) Attribute.GetCustomAttribute(o, typeof (FilePreviewerDescriptionAttribute))).IsDefault)
						    ?? types.First();

				return assembly.CreateInstance(type.FullName) as T;
            }
            catch (Exception)
            {
            }

            // Any failure while loading or creating the instance gives null, so callers cannot
            // tell missing from broken.
            return null;
        }

        /// <summary>
        /// Получение типов каждого экземпляра из сборки
        /// </summary>
        /// <typeparam name="T">Тип создаваемого экземпляра</typeparam>
        /// <param name="assembly">Сборка</param>
        /// <param name="baseType">Ограничение типа создаваемого объекта (null - не ограничивать)</param>
        /// <param name="previewKey">Строковый ключ плагина предварительного просмотра. Если он задан, то фильтруем плагины по нему, если нет - работаем без фильтрации</param>
        /// <returns>Список типов</returns>
        private static List<Type> GetControls<T>(Assembly assembly, Type baseType = null, string previewKey = null)
        {
            // Only public types are considered.
            Type[] asmTypes = assembly.GetExportedTypes();

            Type asmType = typeof(T);

            List<Type> availableTypesWithKey = new List<Type>();
            List<Type> availableTypeByDefault = new List<Type>();

            foreach (Type unknownType in asmTypes)
            {
                if (!unknownType.IsClass || unknownType.IsAbstract)
                    continue;

                if (!asmType.IsAssignableFrom(unknownType))
                    continue;

				if(baseType != null && !baseType.IsAssignableFrom(unknownType))
					continue;

				// With a key, types whose attribute key matches are collected apart, but every
				// type also goes into the fallback list.
				if (!string.IsNullOrEmpty(previewKey))
				{
					// With a key set, a type without the attribute throws here and the whole
					// lookup fails.
					FilePreviewerDescriptionAttribute attribute = (FilePreviewerDescriptionAttribute)
						Attribute.GetCustomAttribute(unknownType, typeof(FilePreviewerDescriptionAttribute));

					//если задан ключ плагина предварительного просмотра,
					//то возвращаем только актуальный плагин,
					//если такой не нашелся - работаем без фильтрации
					if (previewKey.Equals(attribute.Key))
					{
						availableTypesWithKey.Add(unknownType);
					}

					availableTypeByDefault.Add(unknownType);
					continue;
				}

				availableTypeByDefault.Add(unknownType);
			}

			// Types with a matching key win; if none match, all candidates are returned
			// unfiltered.
			if (availableTypesWithKey.Any())
			{
				return availableTypesWithKey;
			}
            
            return availableTypeByDefault;
        }

        /// <summary>
        /// Возвращает тип класса, чьим базовым классом является тип, название которого передается в качестве параметра
        /// </summary>
        /// <param name="assemblyPath">Путь к сборке</param>
        /// <param name="assemblyName">Имя сборки</param>
        /// <param name="baseServiceName">Имя базового класса для искомого класса</param>
        /// <returns>Тип искомого класса или null</returns>
        public static Type GetTypeByServiceBase(string assemblyPath, string assemblyName, string baseServiceName)
        {
            try
            {
                if (assemblyPath.Length <= 1)
                {
                    assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                Assembly assembly = GetAssembly(assemblyPath, assemblyName);

                // Only the direct base type is compared by full name, so classes further down the
                // hierarchy do not match.
                return assembly?.GetTypes().FirstOrDefault( t => t.BaseType != null && t.BaseType.FullName == baseServiceName);
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Получение уникального пути для временной картинки
        /// </summary>
        public static string GetImageTempPath()
        {
            // GetTempFileName creates an empty .tmp file that is left behind; only the returned
            // path has the png extension.
            return Path.ChangeExtension(Path.GetTempFileName(), "png");
        }
        /// <summary>
        /// Загружает файл как растровое изображение и преобразует в массив байтов.
        /// </summary>
        /// <param name="filePath">Путь к растровому файлу (картинке).</param>
        /// <returns>Картинка в виде массива байтов.</returns>
        public static byte[] LoadImageFromFile(string filePath)
        {
            // The image is disposed after conversion; Image.FromFile keeps the file locked while
            // the image is open.
            using (Image image = Image.FromFile(filePath))
            {
                return ImageOperations.ConvertImageToByteArray(image);
            }
        }
    }
}

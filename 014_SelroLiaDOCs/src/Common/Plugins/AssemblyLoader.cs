using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common.Plugins
{
	/// <summary>
	/// Loads an assembly by file name (a bare name is looked up beside this assembly) and finds a
	/// class in it that implements an interface.
	/// </summary>
	public class AssemblyLoader
	{
		public AssemblyLoader(string fileName)
			: this(fileName, null)
		{
		}

		public AssemblyLoader(string fileName, string className)
		{
			if (String.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));

			FileName = fileName;
			ClassName = className;
		}

		public string FileName { get; }

		public string ClassName { get; }

		/// <summary>
		/// Full path of the file: rooted names are kept, bare names are taken from the directory of
		/// SelroLia.DOCs.Common.dll.
		/// </summary>
		public string FilePath => GetFilePath(FileName);

		public Assembly LoadAssembly()
		{
			return LoadAssembly(FileName);
		}

		/// <summary>
		/// Returns the already loaded assembly of that name, else loads the file; null when the
		/// file does not exist.
		/// </summary>
		public static Assembly LoadAssembly(string fileName)
		{
			if (String.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));

			string path = GetFilePath(fileName);
			string name = Path.GetFileNameWithoutExtension(path);

			var loaded = AppDomain.CurrentDomain.GetAssemblies()
				.FirstOrDefault(a => !a.IsDynamic && String.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
			if (loaded != null)
				return loaded;

			if (!File.Exists(path))
				return null;

			return Assembly.LoadFrom(path);
		}

		public Type GetInterfaceInAssembly<T>(bool throwOnNotFound)
		{
			return GetInterfaceInAssembly(typeof(T), throwOnNotFound);
		}

		/// <summary>
		/// The class named ClassName when one is given, else the first public non-abstract class
		/// that implements (or derives from) interfaceType; null when the assembly has none. A
		/// missing assembly file gives null too, unless throwOnNotFound is set.
		/// </summary>
		public Type GetInterfaceInAssembly(Type interfaceType, bool throwOnNotFound)
		{
			if (interfaceType == null)
				throw new ArgumentNullException(nameof(interfaceType));

			var assembly = LoadAssembly();
			if (assembly == null)
			{
				if (throwOnNotFound)
					throw new FileNotFoundException($"Assembly not found: {FilePath}", FilePath);
				return null;
			}

			Type type;
			if (!String.IsNullOrEmpty(ClassName))
			{
				type = assembly.GetType(ClassName, false);
				if (type != null && !interfaceType.IsAssignableFrom(type))
					type = null;
			}
			else
			{
				type = GetLoadableTypes(assembly).FirstOrDefault(t => t.IsClass && !t.IsAbstract && IsAssignableFrom(interfaceType, t));
			}

			return type;
		}

		/// <summary>
		/// The assembly's types but those that can't be loaded here (such as ones built on WPF under Mono).
		/// </summary>
		public static Type[] GetLoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		/// <summary>
		/// A type whose parent class or fields can't be loaded here (such as one built on WPF under
		/// Mono) is not the one looked for.
		/// </summary>
		private static bool IsAssignableFrom(Type interfaceType, Type type)
		{
			try
			{
				return interfaceType.IsAssignableFrom(type);
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}

		/// <summary>
		/// The directory bare file names are taken from: that of SelroLia.DOCs.Common.dll.
		/// </summary>
		public static string CurrentAssemblyDirectory =>
			Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location) ?? AppDomain.CurrentDomain.BaseDirectory;

		private static string GetFilePath(string fileName)
		{
			if (Path.IsPathRooted(fileName))
				return fileName;

			return Path.Combine(CurrentAssemblyDirectory, fileName);
		}

		public override string ToString()
		{
			return String.IsNullOrEmpty(ClassName) ? FileName : $"{FileName}: {ClassName}";
		}
	}
}

/*
 * Finds and reads resources embedded in an assembly by a case-insensitive name. LoadResourceStream
 * builds, once per assembly, a map from keys that StringsHelper.ExtractFrom derives from each
 * lowercased manifest name to the real name, and keeps that map in a shared static cache. It then
 * opens the stream for the matching name, and GetFile reads that stream to text and can format it.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static class ResourcesRepository
	{
		public static string GetFile(Assembly assembly, string name, params object[] formatArgs)
		{
			Stream stream = LoadResourceStream(assembly, name);

			string str = null;
			if (stream != null)
			{
				using (StreamReader streamReader = new StreamReader(stream))
				{
					str = streamReader.ReadToEnd();
				}
			}

			// Formatting happens only when the text is not empty and at least one argument is
			// given; with no arguments, braces in the text are returned as they are.
			if (!string.IsNullOrEmpty(str) && formatArgs != null && formatArgs.Length > 0)
			{
				return string.Format(str, formatArgs);
			}

			return str;
		}

		public static Stream LoadResourceStream(Assembly assembly, string name)
		{
			Assembly executingAssembly = GetAssembly(assembly);
			string resourceNameWithoutPrefix = name.ToLowerInvariant();
			string assemblyName = executingAssembly.GetName().Name.ToLowerInvariant() + ".";

			var assemblyResourceNames = GetResourceNames(executingAssembly);

			// Map keys must be distinct or ToDictionary throws; a name that is not in the map
			// gives null rather than an exception.
			if (!_assemblyResources.GetOrAdd(executingAssembly, () => new Dictionary<string, string>(assemblyResourceNames.ToDictionary(c => StringsHelper.ExtractFrom(c.ToLowerInvariant(), assemblyName, ""), g => g))).TryGetValue(resourceNameWithoutPrefix, out string resourceName))
			{
				return null;
			}

			return executingAssembly.GetManifestResourceStream(resourceName);
		}

		private static Assembly GetAssembly(Assembly assembly)
		{
			return assembly ?? Assembly.GetExecutingAssembly();
		}

		private static List<string> GetResourceNames(Assembly assembly)
		{
			return assembly.GetManifestResourceNames().ToList();
		}

		private static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> _assemblyResources = new ConcurrentDictionary<Assembly, Dictionary<string, string>>();
	}
}

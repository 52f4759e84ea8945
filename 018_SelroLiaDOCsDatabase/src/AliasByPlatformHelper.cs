using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provides methods for working with <see cref="AliasByPlatformAttribute"/>.
	/// </summary>
	public static class AliasByPlatformHelper
	{
		/// <summary>
		/// Assemblies registered but not yet scanned; they are scanned lazily on the next alias
		/// lookup.
		/// </summary>
		private static readonly HashSet<Assembly> _needLoadAssemblies = new HashSet<Assembly>();
		private static readonly HashSet<Assembly> _assemblies = new HashSet<Assembly>();
		/// <summary>
		/// Keys are member values, or value plus partial key; later attributes with the same key
		/// overwrite earlier ones.
		/// </summary>
		private static readonly Dictionary<string, string> _oracleAliases = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> _postgreAliases = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> _sqlAliases = new Dictionary<string, string>();

		/// <summary>
		/// Adds assemblies to search for <see cref="AliasByPlatformAttribute"/> attributes.
		/// </summary>
		/// <param name="assembly">Сборка.</param>
		public static void AddAssembly(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			// Unlocked fast-path read; the check is repeated under the lock before adding.
			if (_needLoadAssemblies.Contains(assembly) || _assemblies.Contains(assembly))
				return;

			lock (_needLoadAssemblies)
			{
				if (!_needLoadAssemblies.Contains(assembly) && !_assemblies.Contains(assembly))
					_needLoadAssemblies.Add(assembly);
			}
		}

		/// <summary>
		/// Returns a platform-specific alias/
		/// </summary>
		/// <param name="sourceValue">Source value by which the alias is searched.</param>
		/// <param name="databaseServerType">Database type.</param>
		/// <param name="partialKey"></param>
		/// <returns>Platform-specific alias or the original value, if no alias is defined.</returns>
		public static string GetPlatformAlias(this string sourceValue, DatabaseServerType databaseServerType, string partialKey = null)
		{
			// Null or empty input returns null, not the input.
			if (string.IsNullOrEmpty(sourceValue))
				return null;

			lock (_needLoadAssemblies)
			{
				// Scans all pending assemblies under the lock so concurrent lookups never see a
				// half-filled dictionary. GetTypes can throw if a type fails to load, leaving the
				// pending set uncleared.
				// A static member read while scanning may add another assembly: the scan repeats
				// on the pending set taken at each pass until none is left.
				while (_needLoadAssemblies.Count > 0)
				{
					var pending = _needLoadAssemblies.ToList();
					foreach (var assembly in pending)
					{
						foreach (var type in assembly.GetTypes())
							AddAssemblyType(type);
					}
					_assemblies.AddRange(pending);
					_needLoadAssemblies.ExceptWith(pending);
				}

				// Must match the key built in AddAttribute: value "Doc" with partial key "_X" looks up
				// "Doc_X".
				string key = partialKey == null ? sourceValue : sourceValue + partialKey;
				switch (databaseServerType)
				{
					case DatabaseServerType.SqlServer:
						return _sqlAliases.TryGetValue(key, out var sqlAlias) ? sqlAlias : sourceValue;
					case DatabaseServerType.PostgreSql:
						return _postgreAliases.TryGetValue(key, out var postgreAlias) ? postgreAlias : sourceValue;
					case DatabaseServerType.Oracle:
						return _oracleAliases.TryGetValue(key, out var oraAlias) ? oraAlias : sourceValue;
					// Only the three listed server types have alias tables.
					default: throw new NotSupportedException();
				}
			}
		}

		private static void AddAssemblyType(Type type)
		{
			// Open generic types cannot be read statically, so they are skipped.
			if (type == null || type.ContainsGenericParameters)
				return;

			FieldInfo[] staticPublicFields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
			PropertyInfo[] staticPublicProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Static);

			foreach (var fieldInfo in staticPublicFields)
			{
				// Each static member's current value, not its name, becomes the key; null or empty
				// values register nothing.
				string key = ValuesHelper.GetStringValue(fieldInfo.GetValue(null));
				if (!string.IsNullOrEmpty(key))
				{
					var attributes = (AliasByPlatformAttribute[])fieldInfo.GetCustomAttributes(typeof(AliasByPlatformAttribute), false);
					foreach (AliasByPlatformAttribute attribute in attributes)
						AddAttribute(attribute, key);
				}
			}

			foreach (var propertyInfo in staticPublicProperties)
			{
				string key = ValuesHelper.GetStringValue(propertyInfo.GetValue(null, null));
				if (!string.IsNullOrEmpty(key))
				{
					var attributes = (AliasByPlatformAttribute[])propertyInfo.GetCustomAttributes(typeof(AliasByPlatformAttribute), false);
					foreach (AliasByPlatformAttribute attribute in attributes)
						AddAttribute(attribute, key);
				}
			}
		}

		private static void AddAttribute(AliasByPlatformAttribute attr, string key)
		{
			// Each engine flag set on the attribute writes to its own table, so one attribute can
			// feed several tables.
			bool isPartialKey = attr.PartialKey != null;
			string fullKey = isPartialKey ? key + attr.PartialKey : key;

			if ((attr.DatabaseEngine & DatabaseEngine.Oracle) != 0)
			{
				if (isPartialKey)
					_oracleAliases[fullKey] = attr.Alias;
				else
					_oracleAliases[key] = attr.Alias;
			}

			if ((attr.DatabaseEngine & DatabaseEngine.MSSQL) != 0)
			{
				if (isPartialKey)
					_sqlAliases[fullKey] = attr.Alias;
				else
					_sqlAliases[key] = attr.Alias;
			}

			if ((attr.DatabaseEngine & DatabaseEngine.PostgreSql) != 0)
			{
				if (isPartialKey)
					_postgreAliases[fullKey] = attr.Alias;
				else
					_postgreAliases[key] = attr.Alias;
			}
		}
	}
}

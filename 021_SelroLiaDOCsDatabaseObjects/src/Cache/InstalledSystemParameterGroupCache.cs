/*
 * Remembers a true/false answer per Guid; Get returns null for a Guid that was never Set, so
 * callers can tell an unknown key from a stored false.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class InstalledSystemParameterGroupCache
	{
		private static readonly Dictionary<Guid, bool> _systemReferences = new Dictionary<Guid, bool>();

		public static bool? Get(Guid key)
		{
			if (_systemReferences.TryGetValue(key, out bool value))
				return value;

			return null;
		}

		public static void Set(Guid key, bool value)
		{
			_systemReferences[key] = value;
		}

		public static void Clear()
		{
			_systemReferences.Clear();
		}
	}
}

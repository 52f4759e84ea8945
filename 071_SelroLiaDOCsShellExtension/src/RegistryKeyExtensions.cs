using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SelroLia.DOCs.ShellExtension
{
	public static class RegistryKeyExtensions
	{
		/// <summary>
		/// Every key below <paramref name="key"/> (at any depth) that matches the predicate, opened
		/// for reading; the caller disposes them. Keys that do not match are closed here; keys that
		/// cannot be opened are skipped. A null key gives an empty list.
		/// </summary>
		public static List<RegistryKey> RecursiveEnumKeys(this RegistryKey key, Func<RegistryKey, bool> predicate)
		{
			var result = new List<RegistryKey>();
			if (key != null)
				Collect(key, predicate, result);
			return result;
		}

		private static void Collect(RegistryKey key, Func<RegistryKey, bool> predicate, List<RegistryKey> result)
		{
			foreach (string name in key.GetSubKeyNames())
			{
				RegistryKey child;
				try
				{
					child = key.OpenSubKey(name);
				}
				catch (Exception)
				{
					continue;
				}
				if (child == null)
					continue;

				Collect(child, predicate, result);
				if (predicate(child))
					result.Add(child);
				else
					child.Dispose();
			}
		}
	}
}

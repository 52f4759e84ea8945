/*
 * Maps a setting parameter's type and name to a numeric id. On a miss it calls the supplied
 * callback and keeps positive results in a dictionary guarded by a single lock.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class SettingParameterNameCache
	{
		private static readonly object _syncRoot = new object();
		private static readonly Dictionary<SettingParameterName, int> _names =
			new Dictionary<SettingParameterName, int>(1024);

		public delegate int ReadNameIdCallback(SettingParameterNameType type, string name);

		public static int GetNameId(SettingParameterNameType type, string name, ReadNameIdCallback callback)
		{
			int result = 0;
			lock (_syncRoot)
			{
				var parameter = new SettingParameterName(type, name);
				if (!_names.TryGetValue(parameter, out result))
				{
					// The callback runs inside the lock, so concurrent lookups of any key wait for
					// it. A zero or negative result is returned but not cached, so the next call
					// asks the callback again.
					result = callback(type, name);
					if (result > 0)
					{
						_names.Add(parameter, result);
					}
				}
			}

			return result;
		}
		private readonly struct SettingParameterName
		{
			public SettingParameterName(SettingParameterNameType type, string name)
			{
				Type = type;
				Name = name;
			}

			public SettingParameterNameType Type { get; }
			public string Name { get; }
			public override int GetHashCode()
			{
				// The key combines the enum value and the name's hash with XOR. Equals compares
				// both the type and the name string.
				return (int)Type ^ Name.GetHashCode();
			}
			public override bool Equals(object obj)
			{
				if (obj is SettingParameterName parameter)
				{
					return Type == parameter.Type && Name == parameter.Name;
				}

				return base.Equals(obj);
			}

			public override string ToString() => $"{Type}:{Name}";
		}
	}
}

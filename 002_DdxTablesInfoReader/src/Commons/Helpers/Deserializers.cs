/*
 * Keeps a process-wide table of string-to-object deserializers keyed by a type's full name.
 * Readers register their handlers here, and TryDeserialize looks them up when XML fragments are
 * parsed.
 */
using System;
using System.Collections.Generic;

namespace DdxTablesInfoReader.Commons.Helpers
{
	/// <summary>
	/// Фабрика обработчиков десериализации.
	/// </summary>
	public static class Deserializers
	{
		#region Поля

		/// <summary>
		/// Static and shared by every caller, so a later registration for the same full type name
		/// replaces the earlier one.
		/// </summary>
		private static readonly Dictionary<String, Func<String, Object>> _deserializers =
			new Dictionary<String, Func<String, Object>>();

		#endregion

		#region Методы

		public static void RegisterDeserializer(Type type, Func<String, Object> deserializer)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			if (deserializer == null)
			{
				throw new ArgumentNullException(nameof(deserializer));
			}

			_deserializers[type.FullName] = deserializer;
		}

		public static void RegisterDeserializer<T>(Func<String, Object> deserializer)
		{
			if (deserializer == null)
			{
				throw new ArgumentNullException(nameof(deserializer));
			}

			Type type = typeof(T);
			_deserializers[type.FullName] = deserializer;
		}

		public static Object TryDeserialize(Type type, String value)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// Null or empty text, or a type with no registered handler, yields null rather than an
			// exception.
			if (!String.IsNullOrEmpty(value))
			{
				if (_deserializers.TryGetValue(type.FullName, out Func<String, Object> deserializer))
				{
					return deserializer(value);
				}
			}

			return null;
		}

		public static T TryDeserialize<T>(String value)
		{
			return (T)TryDeserialize(typeof(T), value);
		}

		#endregion
	}
}

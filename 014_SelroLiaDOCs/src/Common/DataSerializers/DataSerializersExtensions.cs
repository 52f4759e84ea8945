using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// Data contract facts about types, as the serializers and the date-time formatters read them.
	/// </summary>
	public static class DataSerializersExtensions
	{
		private const BindingFlags StaticMethodFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		public static bool HasDataContractAttribute(this Type type)
			=> type != null && type.IsDefined(typeof(DataContractAttribute), false);

		public static bool HasCollectionDataContractAttribute(this Type type)
			=> type != null && type.IsDefined(typeof(CollectionDataContractAttribute), false);

		public static bool HasInternalDataContractAttribute(this Type type)
			=> type != null && type.IsDefined(typeof(InternalDataContractAttribute), false);

		/// <summary>
		/// Whether the type or one of its base types carries a KnownType attribute.
		/// </summary>
		public static bool HasKnownTypes(this Type type)
			=> type != null && type.IsDefined(typeof(KnownTypeAttribute), true);

		/// <summary>
		/// The types named by the KnownType attributes of the type and its base types (directly or
		/// through their static methods); null when none of them carries the attribute, so an
		/// empty array means the attribute is there but names nothing yet.
		/// </summary>
		public static Type[] GetKnownTypes(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			List<Type> result = null;
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (KnownTypeAttribute attribute in current.GetCustomAttributes(typeof(KnownTypeAttribute), false))
				{
					result = result ?? new List<Type>();
					if (attribute.Type != null)
					{
						result.Add(attribute.Type);
					}
					else if (attribute.MethodName != null)
					{
						var method = current.GetMethod(attribute.MethodName, StaticMethodFlags, null, Type.EmptyTypes, null);
						if (method?.Invoke(null, null) is IEnumerable<Type> types)
							result.AddRange(types);
					}
				}
			}

			return result?.Where(t => t != null).Distinct().ToArray();
		}

		/// <summary>
		/// A dynamic type is a data contract whose value may be one of several subtypes chosen at
		/// run time: a non-sealed class (abstract, or with KnownType attributes), or a type
		/// generated at run time from a contract.
		/// </summary>
		public static bool IsDynamicType(this Type type)
		{
			if (type == null || !type.IsClass || type == typeof(string))
				return false;
			if (type.HasInternalDataContractAttribute())
				return true;
			if (type.IsSealed)
				return false;
			return type.IsAbstract || type.HasKnownTypes();
		}

		/// <summary>
		/// The data contract behind a type: the type itself or, for a type generated at run time
		/// from a contract (a subclass without the attribute of its own), the nearest base type
		/// that carries DataContract; the type itself when none does.
		/// </summary>
		public static Type GetRealDataContractType(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				if (current.HasDataContractAttribute() || current.HasCollectionDataContractAttribute())
					return current;
			}

			return type;
		}

		public static bool IsDynamicType<T>()
			=> IsDynamicType(typeof(T));
	}
}

/*
 * Describes one kind of macro object accessor and answers lookups over a sequence of such
 * descriptions. Each instance ties together an accessor class (TypeClass), the class it is matched
 * by (SubClass), the model class it wraps (RealClass), a DefaultSupportedType tag and optional
 * cast delegates. The static helpers search a sequence supplied by the caller with FirstOrDefault,
 * so when several entries match, the earliest one in the sequence wins. Lookups by tag, by
 * accessor type or by real type give null, or None, when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	public class AccessorDefaultType(string name, Type typeClass, Func<object, object> castObjectFunc, Type subClass, Type realClass, DefaultSupportedType defaultType = DefaultSupportedType.Custom, string iconName = null, Guid? reference = null, Guid[] classes = null, Func<MacroContext, ReferenceObject, ObjectAccessor> castFunc = null, DefaultSupportedType enumerableDefaultType = DefaultSupportedType.None)
	{
		/// <summary>
		/// Derives SubClass from typeClass instead of taking it as an argument: SubClass becomes
		/// the direct base class, reduced to its open generic definition when that base is generic.
		/// For example, a typeClass deriving from Foo&lt;Bar&gt; gets SubClass Foo&lt;&gt;.
		/// </summary>
		public AccessorDefaultType(string name, Type typeClass, Func<object, object> castObjectFunc, Type realClass, DefaultSupportedType defaultType = DefaultSupportedType.Custom, string iconName = null, Guid? reference = null, Guid[] classes = null, Func<MacroContext, ReferenceObject, ObjectAccessor> castFunc = null, DefaultSupportedType enumerableDefaultType = DefaultSupportedType.None)
			: this(name, typeClass, castObjectFunc, null, realClass, defaultType, iconName, reference, classes, castFunc, enumerableDefaultType)
		{
			Type baseType = typeClass.BaseType;

			if (baseType.IsGenericType)
			{
				baseType = baseType.GetGenericTypeDefinition();
			}
			// The body runs after the chained constructor, so this assignment replaces the null
			// passed there for subClass.
			SubClass = baseType;
		}

		public string Name { get; protected set; } = name;
		public Type TypeClass { get; protected set; } = typeClass;
		public Type SubClass { get; protected set; } = subClass;
		public Type RealClass { get; protected set; } = realClass;
		public DefaultSupportedType DefaultType { get; private set; } = defaultType;
		public DefaultSupportedType EnumerableDefaultType { get; private set; } = enumerableDefaultType;
		public string IconName { get; private set; } = iconName;
		public object Image { get; set; }
		public Guid Reference { get; private set; } = reference ?? default;
		public Guid[] Classes { get; private set; } = classes;
		public Func<MacroContext, ReferenceObject, ObjectAccessor> CastFunc { get; private set; } = castFunc;
		public Func<object, object> CastObjectFunc { get; private set; } = castObjectFunc;

		public static List<Type> GetTypeClasses(IEnumerable<AccessorDefaultType> types) =>
			[.. types.Select(t => t.TypeClass)];

		public static string GetDefaultTypeName(IEnumerable<AccessorDefaultType> types, DefaultSupportedType defaultType) =>
			GetAccessorType(types, defaultType)?.Name;

		public static Type GetDefaultTypeClass(IEnumerable<AccessorDefaultType> types, DefaultSupportedType defaultType) =>
			GetAccessorType(types, defaultType)?.TypeClass;

		/// <summary>
		/// With strongType false and an EnumerableDefaultType above zero, the method looks up the
		/// entry for that second tag and returns IEnumerable&lt;&gt; over that entry's SubClass.
		/// For example, if the tag points at an entry with SubClass X, the result is
		/// IEnumerable&lt;X&gt;. If no entry has that tag, the method falls back to the first
		/// entry's own SubClass.
		/// </summary>
		public static Type GetDefaultSubClass(IEnumerable<AccessorDefaultType> types, DefaultSupportedType defaultType, bool strongType = true)
		{
			AccessorDefaultType at = GetAccessorType(types, defaultType);

			if (at == null)
			{
				return null;
			}
			else if (!strongType && at.EnumerableDefaultType > 0)
			{
				AccessorDefaultType eat = GetAccessorType(types, at.EnumerableDefaultType);

				if (eat != null)
				{
					return typeof(IEnumerable<>).MakeGenericType(eat.SubClass);
				}
			}

			return at.SubClass;
		}

		public static DefaultSupportedType GetDefaultSupportedType(IEnumerable<AccessorDefaultType> types, Type type)
		{
			AccessorDefaultType accessorDefaultType = GetAccessorType(types, type);

			if (accessorDefaultType != null)
			{
				return accessorDefaultType.DefaultType;
			}

			return DefaultSupportedType.None;
		}

		public static Type GetRealType(IEnumerable<AccessorDefaultType> types, DefaultSupportedType defaultType) =>
			GetAccessorType(types, defaultType)?.RealClass;

		public static Type GetRealType(IEnumerable<AccessorDefaultType> types, Type type) =>
			GetAccessorType(types, type)?.RealClass;

		/// <summary>
		/// Unlike the other lookups, this returns realType unchanged rather than null when no
		/// entry's RealClass matches.
		/// </summary>
		public static Type GetTypeByRealType(IEnumerable<AccessorDefaultType> types, Type realType)
		{
			var accessorDefaultType = GetAccessorTypeByRealType(types, realType);

			if (accessorDefaultType != null)
			{
				return accessorDefaultType.TypeClass;
			}
			return realType;
		}

		public static AccessorDefaultType GetAccessorType(IEnumerable<AccessorDefaultType> types, DefaultSupportedType defaultType) =>
			types.FirstOrDefault(t => t.DefaultType == defaultType);

		/// <summary>
		/// Matching takes two steps. The first tries type itself against each entry's SubClass. The
		/// second tries the direct base type, reduced to its open generic definition when it is
		/// generic. Deeper ancestors are not walked here.
		/// </summary>
		public static AccessorDefaultType GetAccessorType(IEnumerable<AccessorDefaultType> types, Type type)
		{
			if (type == null)
			{
				return null;
			}

			AccessorDefaultType accessorDefaultType = types.FirstOrDefault(t => type.IsInherit(t.SubClass));
			if (accessorDefaultType != null)
			{
				return accessorDefaultType;
			}

			Type baseType = type.BaseType;
			if (baseType == null)
			{
				return null;
			}

			var defenitionType = baseType.IsGenericType ? baseType.GetGenericTypeDefinition() : baseType;
			return types.FirstOrDefault(t => defenitionType.IsInherit(t.SubClass));
		}

		public static AccessorDefaultType GetAccessorTypeByRealType(IEnumerable<AccessorDefaultType> types, Type realType)
		{
			if (realType == null)
			{
				return null;
			}
			return types.FirstOrDefault(t => realType.IsInherit(t.RealClass));
		}

		/// <summary>
		/// Looks up the entry for the type argument that GetGenericArgumentType extracts. Returns
		/// null when type is null or no argument is found.
		/// </summary>
		public static AccessorDefaultType GetEnumerableAccessorType(IEnumerable<AccessorDefaultType> types, Type type)
		{
			if (type == null)
			{
				return null;
			}

			Type argument = type.GetGenericArgumentType();
			if (argument != null)
			{
				return GetAccessorType(types, argument);
			}

			return null;
		}

		public object Convert(object value)
		{
			if (value == null)
			{
				return null;
			}

			// The comparison is by exact type, so an instance of a subclass of TypeClass still
			// goes through CastObjectFunc. Without a cast delegate, the value comes back as is.
			if (value.GetType() == TypeClass || CastObjectFunc == null)
			{
				return value;
			}
			return CastObjectFunc(value);
		}

		public override string ToString() =>
			string.Format("Type: {0}, Name: {1}", TypeClass, Name);
	}
}

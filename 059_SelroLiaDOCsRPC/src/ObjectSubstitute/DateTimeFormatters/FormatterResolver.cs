/*
 * Picks, for a type T, a formatter object whose Convert and Modify methods take a value together
 * with a DateTimeKind, or returns null when no part of T needs one. GetBuiltinFormatter dispatches
 * on the shape of T: object, DateTime, arrays, known generic collections, tuples, dictionary or
 * collection implementations, and data-contract classes. HasBuiltinFormatter answers the same
 * question without building anything and guards its recursion with a visited set. For
 * data-contract classes a sealed Formatter or DynamicFormatter subclass is emitted at runtime into
 * DynamicAssemblyHolder.Builder. The emitted class names are kept distinct through the shared
 * _typeNames set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers;

namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
	internal static class FormatterResolver
	{
		/// <summary>
		/// Each branch either returns a ready formatter or null, and null means values of T pass
		/// through untouched. Container branches first ask HasBuiltinFormatter whether an element
		/// can carry a DateTime, so for example List&lt;int&gt; yields null while
		/// List&lt;DateTime&gt; yields ListFormatter&lt;TResolver, DateTime&gt;.
		/// </summary>
		internal static object GetBuiltinFormatter<TResolver, T>() where TResolver : Resolver
		{
			Type type = typeof(T);
			var resolverType = typeof(TResolver);
			// Checked before the type code because object reports TypeCode.Object and would
			// otherwise reach the default branch.
			if (type == typeof(object))
			{
				return new ObjectFormatter<TResolver>();
			}

			var typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Boolean:
				case TypeCode.Char:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.String:
					// Scalars and strings can hold no DateTime, so they get no formatter.
					return null;
				case TypeCode.DateTime:
					return new DateTimeFormatter<TResolver>();
				default:
					if (type.IsArray)
					{
						var elementType = type.GetElementType();
						// An array of scalars such as int[] gets no formatter, while DateTime[]
						// becomes ArrayFormatter<TResolver, DateTime>.
						if (!HasBuiltinFormatter(elementType))
						{
							return null;
						}

						return Create(typeof(ArrayFormatter<,>), resolverType, elementType);
					}

					if (type.IsGenericType)
					{
						var genericTypeDefinition = type.GetGenericTypeDefinition();
						var genericTypes = type.GetGenericArguments();
						if (genericTypeDefinition == typeof(Nullable<>))
						{
							return CreateGeneric(typeof(NullableFormatter<,>), resolverType, genericTypes);
						}
						else if (genericTypeDefinition == typeof(List<>))
						{
							return CreateGeneric(typeof(ListFormatter<,>), resolverType, genericTypes);
						}
						else if (genericTypeDefinition == typeof(Dictionary<,>))
						{
							return CreateGeneric(typeof(DictionaryFormatter<,,>), resolverType, genericTypes);
						}
						else if (genericTypeDefinition == typeof(IList<>))
						{
							// Interface types are bound to a concrete class that can be built,
							// here List<T>; CreateGenericWithType passes both the interface and
							// that class to the formatter.
							return CreateGenericWithType(typeof(ICollectionFormatter<,,,>), typeof(List<>), resolverType, type);
						}
						else if (genericTypeDefinition == typeof(IDictionary<,>))
						{
							return CreateGenericWithType(typeof(IDictionaryFormatter<,,,,>), typeof(Dictionary<,>), resolverType, type);
						}
						else if (genericTypeDefinition == typeof(KeyValuePair<,>))
						{
							return CreateGeneric(typeof(KeyValuePairFormatter<,,>), resolverType, genericTypes);
						}
						else if (genericTypeDefinition == typeof(ICollection<>))
						{
							return CreateGenericWithType(typeof(ICollectionFormatter<,,,>), typeof(List<>), resolverType, type);
						}
						else if (genericTypeDefinition == typeof(IEnumerable<>))
						{
							return CreateGenericWithType(typeof(IEnumerableFormatter<,,,>), typeof(List<>), resolverType, type);
						}
						else if (genericTypeDefinition == typeof(ISet<>))
						{
							return CreateGenericWithType(typeof(ICollectionFormatter<,,,>), typeof(HashSet<>), resolverType, type);
						}
						else if (genericTypeDefinition.FullName.StartsWith(typeof(Tuple).FullName))
						{
							switch (genericTypes.Length)
							{
								case 1:
									return CreateGeneric(typeof(TupleFormatter<,>), resolverType, genericTypes);
								case 2:
									return CreateGeneric(typeof(TupleFormatter<,,>), resolverType, genericTypes);
								case 3:
									return CreateGeneric(typeof(TupleFormatter<,,,>), resolverType, genericTypes);
								case 4:
									return CreateGeneric(typeof(TupleFormatter<,,,,>), resolverType, genericTypes);
								case 5:
									return CreateGeneric(typeof(TupleFormatter<,,,,,>), resolverType, genericTypes);
								case 6:
									return CreateGeneric(typeof(TupleFormatter<,,,,,,>), resolverType, genericTypes);
								case 7:
									return CreateGeneric(typeof(TupleFormatter<,,,,,,,>), resolverType, genericTypes);
								default:
									return null;
							}
						}
						else
						{
							// Other generic types are recognised by the interfaces they implement.
							// Dictionaries are tested before collections because a dictionary also
							// implements ICollection of KeyValuePair and would otherwise be
							// treated as a plain collection.
							if (IsGenericDictionatyType(type))
							{
								var genericDictionatyArgTypes = GetGenericDictionatyArgTypes(type);

								if (!HasBuiltinFormatters(genericDictionatyArgTypes))
								{
									return null;
								}

								// The concrete type is passed both as the declared type and as the
								// type to construct, followed by the key and value types, which
								// fills the five parameters of IDictionaryFormatter.
								return Create(typeof(IDictionaryFormatter<,,,,>), new Type[] { resolverType, type, type }.Merge(genericDictionatyArgTypes));
							}

							if (IsGenericCollectionType(type))
							{
								var genericCollectionArgType = GetGenericCollectionArgType(type);
								if (!HasBuiltinFormatter(genericCollectionArgType))
								{
									return null;
								}

								return Create(typeof(ICollectionFormatter<,,,>), resolverType, type, type, genericCollectionArgType);
							}
						}
					}

					// A generic type that matched none of the branches above falls through to the
					// data-contract checks. When the type carries the internal data-contract
					// attribute, its base type is examined and formatted instead.
					var checkType = type.HasInternalDataContractAttribute() ? type.BaseType : type;

					if (checkType.HasDataContractAttribute())
					{
						// Only the dynamic resolver builds a subtype-aware formatter. Any other
						// resolver, or a type whose knownTypes stays null, gets the plain emitted
						// formatter at the end of this block.
						if (resolverType == typeof(DynamicResolver))
						{
							var knownTypes = checkType.GetKnownTypes();
							// Если knownTypes пустой массив значит в типе есть атрибут KnownType, но нет элементов в этом атрибуте, то это динамичный тип, собирающийся из сбоек
							// Если knownTypes = null значит в типе и его базовых классах нет атрибура KnownType, то это тип, после десериализации которого известен его 
							if (knownTypes == null)
							{
								// Walks up to the topmost base class below object. An empty array
								// is substituted only when that class reports no known types, so
								// knownTypes stays null when it does report some.
								var base_type = checkType;
								while (base_type.BaseType != typeof(object))
								{
									base_type = base_type.BaseType;
								}

								if (!base_type.HasKnownTypes())
								{
									// здесь получается, что это тип данных после десериализация. То есть для этого типа будет высчитываться тип динамического типа. Функционал DynamicResolver.
									knownTypes = new Type[] { };
								}
							}

							// The subtype list is the known types followed by the type itself
							// unless it is abstract. For example, an abstract base with two known
							// types gives two entries, and a concrete one gives three.
							if (knownTypes != null)
							{
								var subTypes = new List<Type>(knownTypes);
								if (!checkType.IsAbstract)
								{
									subTypes.Add(checkType);
								}

								// At most 254 entries are accepted. This count is taken before
								// CreateDynamicObjectFormatter drops the subtypes that have no
								// emittable properties.
								if (subTypes.Count >= 255)
								{
									throw new NotSupportedException($"DataContact DynamicUnion '{type.FullName}' subtypes count: {knownTypes.Length}");
								}

								return CreateDynamicObjectFormatter(checkType, subTypes);
							}
						}

						// This returns null when the class has no data-member property that needs
						// a formatter.
						return CreateObjectFormatter(checkType);
					}

					// Collection data contracts reuse the dictionary and collection formatters. A
					// type that implements neither interface ends at the null below.
					if (checkType.HasCollectionDataContractAttribute())
					{
						var genericDictionatyArgTypes = GetGenericDictionatyArgTypes(type);
						if (genericDictionatyArgTypes != null)
						{
							if (!HasBuiltinFormatters(genericDictionatyArgTypes))
							{
								return null;
							}

							return Create(typeof(IDictionaryFormatter<,,,,>), new Type[] { resolverType, type, type }.Merge(genericDictionatyArgTypes));
						}

						var genericCollectionArgType = GetGenericCollectionArgType(type);
						if (genericCollectionArgType != null)
						{
							if (!HasBuiltinFormatter(genericCollectionArgType))
							{
								return null;
							}

							return Create(typeof(ICollectionFormatter<,,,>), resolverType, type, type, genericCollectionArgType);
						}
					}

					return null;
			}
		}

		/// <summary>
		/// Holds every class name handed out by CreateClassName for the lifetime of the process, so
		/// that two emitted formatters never share a name.
		/// </summary>
		private static readonly HashSet<string> _typeNames = new HashSet<string>();

		/// <summary>
		/// Mirrors the dispatch in GetBuiltinFormatter but only reports whether some part of the
		/// type can hold a DateTime. existingTypes is shared along one query, and a type already in
		/// it counts as false, which ends cycles such as a class with a property that lists its own
		/// type.
		/// </summary>
		internal static bool HasBuiltinFormatter(Type type, HashSet<Type> existingTypes = null)
		{
			if (type == typeof(object))
			{
				return true;
			}

			var typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Boolean:
				case TypeCode.Char:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.String:
					return false;
				case TypeCode.DateTime:
					return true;
				default:
					// Scalars are answered above without being recorded, so only composite types
					// enter the visited set.
					if (existingTypes == null)
					{
						existingTypes = new HashSet<Type> { type };
					}
					else
					{
						if (existingTypes.Contains(type))
						{
							return false;
						}
						existingTypes.Add(type);
					}

					if (type.IsArray)
					{
						var elementType = type.GetElementType();

						return HasBuiltinFormatter(elementType, existingTypes);
					}

					if (type.IsGenericType)
					{
						var genericTypeDefinition = type.GetGenericTypeDefinition();
						// Known generic definitions and tuples need a formatter exactly when at
						// least one of their type arguments does.
						if (_genericTypes.Contains(genericTypeDefinition) || genericTypeDefinition.FullName.StartsWith(typeof(Tuple).FullName))
						{
							return HasBuiltinGenericFormatter(type, existingTypes);
						}
						else
						{
							if (IsGenericDictionatyType(type))
							{
								return HasBuiltinFormatters(GetGenericDictionatyArgTypes(type), existingTypes);
							}

							if (IsGenericCollectionType(type))
							{
								return HasBuiltinFormatter(GetGenericCollectionArgType(type), existingTypes);
							}
						}
					}

					var checkType = type.HasInternalDataContractAttribute() ? type.BaseType : type;

					if (checkType.HasDataContractAttribute())
					{
						// HasEmittableProperties is given the original type while the attribute is
						// read from checkType. A class qualifies as soon as one data-member
						// property needs a formatter.
						if (HasEmittableProperties(type, existingTypes))
						{
							return true;
						}

						// A dynamic type that has no such property of its own still qualifies when
						// any of its known types has one. The known-type lookup repeats the one in
						// GetBuiltinFormatter.
						if (checkType.IsDynamicType())
						{
							var knownTypes = checkType.GetKnownTypes();
							// Если knownTypes пустой массив значит в типе есть атрибут KnownType, но нет элементов в этом атрибуте, то это динамичный тип, собирающийся из сбоек
							// Если knownTypes = null значит в типе и его базовых классах нет атрибура KnownType, то это тип, после десериализации которого известен его 
							if (knownTypes == null)
							{
								var base_type = checkType;
								while (base_type.BaseType != typeof(object))
								{
									base_type = base_type.BaseType;
								}

								if (!base_type.HasKnownTypes())
								{
									// здесь получается, что это тип данных после десериализация. То есть для этого типа будет высчитываться тип динамического типа. Функционал DynamicResolver.
									knownTypes = new Type[] { };
								}
							}

							if (knownTypes != null)
							{
								return knownTypes.Any(t => HasEmittableProperties(t, existingTypes));
							}
						}

						return false;
					}

					if (checkType.HasCollectionDataContractAttribute())
					{
						var genericDictionatyArgTypes = GetGenericDictionatyArgTypes(type);
						if (genericDictionatyArgTypes != null)
						{
							return HasBuiltinFormatters(genericDictionatyArgTypes, existingTypes);
						}

						var genericCollectionArgType = GetGenericCollectionArgType(type);
						if (genericCollectionArgType != null)
						{
							return HasBuiltinFormatter(genericCollectionArgType, existingTypes);
						}
					}

					return false;
			}
		}

		/// <summary>
		/// These are the generic definitions that GetBuiltinFormatter handles by explicit branches.
		/// The two lists must stay in step, or the check and the construction will disagree.
		/// </summary>
		private static readonly HashSet<Type> _genericTypes = new HashSet<Type>
		{
			typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>), typeof(IList<>), typeof(IDictionary<,>), typeof(KeyValuePair<,>),typeof(ICollection<>),typeof(IEnumerable<>),typeof(ISet<>)
		};

		private static bool HasBuiltinGenericFormatter(Type type, HashSet<Type> existingTypes = null)
		{
			return HasBuiltinFormatters(type.GetGenericArguments(), existingTypes);
		}

		/// <summary>
		/// Returns true when at least one of the types needs a formatter and false for an empty
		/// array. The visited set is shared, so a type seen in an earlier argument counts as false
		/// in a later one.
		/// </summary>
		private static bool HasBuiltinFormatters(Type[] genericTypes, HashSet<Type> existingTypes = null)
		{
			if (existingTypes == null)
			{
				existingTypes = new HashSet<Type>();
			}

			foreach (var genericType in genericTypes)
			{
				if (HasBuiltinFormatter(genericType, existingTypes))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Closes collectionType over the interface's type arguments. For example,
		/// IDictionary&lt;string, DateTime&gt; produces IDictionaryFormatter&lt;TResolver,
		/// IDictionary&lt;string, DateTime&gt;, Dictionary&lt;string, DateTime&gt;, string,
		/// DateTime&gt;. The result is null when no argument needs a formatter.
		/// </summary>
		private static object CreateGenericWithType(Type type, Type collectionType, Type resolverType, Type genericType)
		{
			var genericTypes = genericType.GetGenericArguments();
			if (collectionType.IsGenericTypeDefinition)
			{
				collectionType = collectionType.MakeGenericType(genericTypes);
			}

			if (!HasBuiltinFormatters(genericTypes))
			{
				return null;
			}

			return Create(type, new Type[] { resolverType, genericType, collectionType }.Merge(genericTypes));
		}

		/// <summary>
		/// Prepends the resolver to the type arguments. For example, KeyValuePair&lt;int,
		/// DateTime&gt; becomes KeyValuePairFormatter&lt;TResolver, int, DateTime&gt;.
		/// </summary>
		private static object CreateGeneric(Type type, Type resolverType, Type[] genericTypes)
		{
			var types = new Type[1 + genericTypes.Length];
			types[0] = resolverType;
			for (int i = 0; i < genericTypes.Length; i++)
			{
				types[i + 1] = genericTypes[i];
			}

			if (!HasBuiltinFormatters(genericTypes))
			{
				return null;
			}

			return Create(type, types);
		}

		/// <summary>
		/// MakeGenericType throws ArgumentException when the count of type arguments does not match
		/// the definition. The instance is built through its parameterless constructor.
		/// </summary>
		private static object Create(Type type, params Type[] genericTypes)
		{
			var genericType = type.MakeGenericType(genericTypes);

			return Activator.CreateInstance(genericType);
		}

		/// <summary>
		/// Only implemented interfaces are searched, so an interface type such as
		/// IDictionary&lt;,&gt; itself is not found here. That case is handled by the explicit
		/// branches in GetBuiltinFormatter.
		/// </summary>
		private static bool IsGenericDictionatyType(Type type)
		{
			return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
		}

		/// <summary>
		/// Returns the key and value types of the first IDictionary&lt;,&gt; in the interface list,
		/// or null when there is none.
		/// </summary>
		private static Type[] GetGenericDictionatyArgTypes(Type type)
		{
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				{
					return i.GetGenericArguments();
				}
			}

			return null;
		}

		private static bool IsGenericCollectionType(Type type)
		{
			return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
		}

		/// <summary>
		/// Returns the element type of the first ICollection&lt;&gt; in the interface list, or null
		/// when there is none.
		/// </summary>
		private static Type GetGenericCollectionArgType(Type type)
		{
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
				{
					return i.GetGenericArguments()[0];
				}
			}

			return null;
		}

		/// <summary>
		/// Looks for DataMember on the property itself. If it is absent and the getter is virtual,
		/// the search walks base classes by property name and takes the first DataMember found, so
		/// an override without the attribute keeps its base declaration's membership.
		/// </summary>
		private static DataMemberAttribute FindDataMember(Type type, PropertyInfo propertyInfo)
		{
			var dataMemberAttribute = propertyInfo.GetAttribute<DataMemberAttribute>();
			if (dataMemberAttribute == null)
			{
				var getMethod = propertyInfo.GetGetMethod();
				if (getMethod != null && getMethod.IsVirtual)
				{
					Type checkType = type.BaseType;
					while (checkType != null)
					{
						PropertyInfo pi = checkType.GetProperty(propertyInfo.Name);
						if (pi != null)
						{
							dataMemberAttribute = pi.GetAttribute<DataMemberAttribute>();
							if (dataMemberAttribute != null)
							{
								break;
							}
						}
						checkType = checkType.BaseType;
					}
				}
			}
			return dataMemberAttribute;
		}

		/// <summary>
		/// Describes one data-member property of the class being formatted. Type is that class, and
		/// IsSelf marks a property whose type is the class itself.
		/// </summary>
		private sealed class EmittableProperty
		{
			public readonly Type Type;
			public readonly PropertyInfo PropertyInfo;
			public bool IsSelf;

			public EmittableProperty(Type type, PropertyInfo propertyInfo)
			{
				Type = type;
				PropertyInfo = propertyInfo;
			}

			public override string ToString()
			{
				return PropertyInfo?.ToString();
			}
		}

		/// <summary>
		/// Collects the data-member properties that BuildClassFormatter will handle. The result is
		/// null for non-classes and when nothing but self-typed properties remains, and
		/// CreateObjectFormatter relies on that.
		/// </summary>
		private static List<EmittableProperty> GetEmittableProperties(Type type)
		{
			var checkClass = type.IsClass;

			var emittableProperties = new List<EmittableProperty>();
			if (!checkClass)
			{
				return null;
			}

			foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				var dataMemberAttribute = FindDataMember(type, p);

				if (dataMemberAttribute != null)
				{
					// A self-typed property is kept without calling HasBuiltinFormatter on its
					// type, so the check does not recurse into the class being built.
					if (p.PropertyType == type)
					{
						emittableProperties.Add(new EmittableProperty(type, p) { IsSelf = true });
					}
					else if (!HasBuiltinFormatter(p.PropertyType))
					{
						continue;
					}
					else
					{
						emittableProperties.Add(new EmittableProperty(type, p));
					}

					var getter = p.GetGetMethod(true);
					var setter = p.GetSetMethod(true);
					// Only the properties that were kept reach this check, and each must have a
					// getter and a setter that are not private, since the emitted code has to call
					// both. Skipped properties go through unchecked.
					if (checkClass && (getter == null || setter == null || getter.IsPrivate || setter.IsPrivate))
					{
						throw new InvalidOperationException("Public property must needs both public / protected get and set accessor " + type.Name + "." + p.Name);
					}
				}
			}

			// For example, a class whose only data member is a property of its own type returns
			// null here.
			if (emittableProperties.Count == 0 || emittableProperties.All(p => p.IsSelf))
			{
				return null;
			}

			return emittableProperties;
		}

		/// <summary>
		/// Same selection as GetEmittableProperties, but it stops at the first match, ignores
		/// self-typed properties and does not check accessors.
		/// </summary>
		private static bool HasEmittableProperties(Type type, HashSet<Type> existingTypes = null)
		{
			var checkClass = type.IsClass;

			var hasAnyEmittableProperties = false;
			if (!checkClass)
			{
				return false;
			}

			foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				var dataMemberAttribute = FindDataMember(type, p);
				if (dataMemberAttribute != null)
				{
					if (p.PropertyType == type)
					{
						continue;
					}
					else if (!HasBuiltinFormatter(p.PropertyType, existingTypes))
					{
						continue;
					}

					hasAnyEmittableProperties = true;

					break;
				}
			}

			if (!hasAnyEmittableProperties)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// For example, type A.B gives "SelroLia.DOCs.ObjectSubstitute.A_B$Converter". A second
		/// request for A.B gives the same name with 2 appended, then 3, and so on.
		/// </summary>
		private static string CreateClassName(Type type, bool isDynamic = false)
		{
			var converter = isDynamic ? "$DynamicConverter" : "$Converter";

			var typeName = "SelroLia.DOCs.ObjectSubstitute." + type.FullName.Replace(".", "_") + converter;
			if (_typeNames.Add(typeName))
			{
				return typeName;
			}

			var originalTypeName = typeName;
			var count = 1;
			do
			{
				count++;
				typeName = originalTypeName + count;
			}
			while (!_typeNames.Add(typeName));

			return typeName;
		}

		/// <summary>
		/// GetEmittableProperties is never empty when non-null, so the emitted Modify always has a
		/// last property that ends in ret.
		/// </summary>
		private static object CreateObjectFormatter(Type type)
		{
			var emittableProperties = GetEmittableProperties(type);
			if (emittableProperties == null)
			{
				return null;
			}

			return Activator.CreateInstance(BuildClassFormatter(type, emittableProperties));
		}

		/// <summary>
		/// The emitted class always derives from Formatter&lt;Resolver, type&gt;, whatever resolver
		/// asked for it.
		/// </summary>
		private static Type BuildClassFormatter(Type type, List<EmittableProperty> properties)
		{
			var baseType = typeof(Formatter<,>).MakeGenericType(typeof(Resolver), type);
			var typeName = CreateClassName(type);
			var typeBuilder = DynamicAssemblyHolder.Builder.DefineType(typeName, TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.Public | TypeAttributes.BeforeFieldInit, baseType);

			typeBuilder.BuildDefaultCtor(baseType);

			// The Mode getter is overridden to return the constant 1, which is the value the
			// emitted Modify code tests on other formatters to choose in-place modification.
			var propertyInfo = baseType.GetProperty("Mode");
			var propertyBuilder = typeBuilder.DefineProperty(propertyInfo.Name, PropertyAttributes.None, propertyInfo.PropertyType, Type.EmptyTypes);

			var getMethod = propertyInfo.GetGetMethod();
			var modeMethod = typeBuilder.DefineMethod(getMethod.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final, getMethod.ReturnType, Type.EmptyTypes);
			var modeIL = modeMethod.GetILGenerator();
			modeIL.Emit(OpCodes.Ldc_I4_1); // FormatterMode = Emittable
			modeIL.Emit(OpCodes.Ret);
			propertyBuilder.SetGetMethod(modeMethod);

			var convertMethod = typeBuilder.DefineMethod("Convert", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final, type, new Type[] { type, typeof(DateTimeKind) });
			var convertIL = convertMethod.GetILGenerator();
			// за счёт mode == Emittable метод должен быть перегружен с нуля, преобразовывать здесь нечего
			convertIL.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
			convertIL.Emit(OpCodes.Throw);

			// Modify(instance, kind) first returns at once when the instance is null. Then, for
			// each property, it asks the property type's Default formatter for its Mode. A
			// non-zero Mode sends the current value to Default.Modify in place, and zero stores
			// Default.Convert of the value back through the setter.
			var modifyMethod = typeBuilder.DefineMethod("Modify", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final, null, new Type[] { type, typeof(DateTimeKind) });
			var modifyIL = modifyMethod.GetILGenerator();
			var returnLabel = modifyIL.DefineLabel();
			modifyIL.Emit(OpCodes.Ldarg_1);
			modifyIL.Emit(OpCodes.Brtrue_S, returnLabel);
			modifyIL.Emit(OpCodes.Ret);
			modifyIL.MarkLabel(returnLabel);

			var accessors = new List<(string Name, Type Type, MethodInfo Accessor)>();

			// Short-form branches are used, and their offsets must fit in one signed byte, so each
			// per-property block of IL has to stay small.
			for (var i = 0; i < properties.Count; i++)
			{
				var prop = properties[i];
				var isLast = i + 1 == properties.Count;
				var propType = prop.PropertyInfo.PropertyType;

				// Property types that are dynamic are formatted through the DynamicResolver
				// variant of the Default formatter.
				var genericResolverType = propType.IsDynamicType() ? typeof(DynamicResolver) : typeof(Resolver);
				var dateTimeFormatterType = typeof(Formatter<,>).MakeGenericType(genericResolverType, propType);
				var dateTimeFormatterTypePropDefault = dateTimeFormatterType.GetMethod("get_Default");
				var dateTimeFormatterTypePropMode = dateTimeFormatterType.GetMethod("get_Mode");

				var addLabel = modifyIL.DefineLabel();
				var returnLabel2 = isLast ? default : modifyIL.DefineLabel();

				modifyIL.Emit(OpCodes.Call, dateTimeFormatterTypePropDefault);
				modifyIL.Emit(OpCodes.Callvirt, dateTimeFormatterTypePropMode);
				modifyIL.Emit(OpCodes.Brtrue_S, addLabel);

				// The emitted type may not call a protected getter or setter itself, so such an
				// accessor is called through a delegate kept in a static field of the emitted type.
				var getter = prop.PropertyInfo.GetGetMethod(true);
				var getterField = getter.IsPublic ? null : typeBuilder.DefineField("getter" + i, typeof(Func<,>).MakeGenericType(type, propType), FieldAttributes.Public | FieldAttributes.Static);
				var getterCall = getterField == null ? prop.Type.GetMethod("get_" + prop.PropertyInfo.Name) : getterField.FieldType.GetMethod("Invoke");
				if (getterField != null)
				{
					accessors.Add((getterField.Name, getterField.FieldType, getter));
				}

				var setter = prop.PropertyInfo.GetSetMethod(true);
				var setterField = setter.IsPublic ? null : typeBuilder.DefineField("setter" + i, typeof(Action<,>).MakeGenericType(type, propType), FieldAttributes.Public | FieldAttributes.Static);
				if (setterField != null)
				{
					accessors.Add((setterField.Name, setterField.FieldType, setter));
					// The setter delegate is pushed first because it is the receiver of Invoke,
					// and its arguments, the instance and the converted value, must sit above it
					// on the stack.
					modifyIL.Emit(OpCodes.Ldsfld, setterField);
				}

				modifyIL.Emit(OpCodes.Ldarg_1);
				modifyIL.Emit(OpCodes.Call, dateTimeFormatterTypePropDefault);
				if (getterField != null)
				{
					modifyIL.Emit(OpCodes.Ldsfld, getterField);
				}
				modifyIL.Emit(OpCodes.Ldarg_1);
				modifyIL.Emit(OpCodes.Callvirt, getterCall);
				modifyIL.Emit(OpCodes.Ldarg_2);
				modifyIL.Emit(OpCodes.Callvirt, dateTimeFormatterType.GetMethod("Convert"));
				// The stack now holds, from the bottom, the setter delegate if there is one, the
				// instance, and the value returned by Convert.
				modifyIL.Emit(OpCodes.Callvirt, setterField == null ? setter : setterField.FieldType.GetMethod("Invoke"));
				if (isLast)
				{
					modifyIL.Emit(OpCodes.Ret);
				}
				else
				{
					// Jumps over the in-place branch to the label that is marked at its end, which
					// is where the next property's block begins.
					modifyIL.Emit(OpCodes.Br_S, returnLabel2);
				}

				modifyIL.MarkLabel(addLabel);
				modifyIL.Emit(OpCodes.Call, dateTimeFormatterTypePropDefault);
				if (getterField != null)
				{
					modifyIL.Emit(OpCodes.Ldsfld, getterField);
				}
				modifyIL.Emit(OpCodes.Ldarg_1);
				modifyIL.Emit(OpCodes.Callvirt, getterCall);
				modifyIL.Emit(OpCodes.Ldarg_2);
				modifyIL.Emit(OpCodes.Callvirt, dateTimeFormatterType.GetMethod("Modify"));
				if (isLast)
				{
					modifyIL.Emit(OpCodes.Ret);
				}
				else
				{
					modifyIL.MarkLabel(returnLabel2);
				}
			}

			// The accessor fields can only be filled once the type exists. They are filled before
			// the caller creates an instance, so every delegate is set before Modify can run.
			var formatterType = typeBuilder.CreateType();

			// Each field receives an open-instance delegate over the protected accessor, so the
			// instance passed to Invoke becomes the accessor's this.
			foreach (var (name, fieldType, accessor) in accessors)
				formatterType.GetField(name).SetValue(null, Delegate.CreateDelegate(fieldType, accessor));

			return formatterType;
		}

		/// <summary>
		/// Each candidate is checked with its own fresh visited set, and the filtered list may end
		/// up empty.
		/// </summary>
		private static object CreateDynamicObjectFormatter(Type type, List<Type> subTypes)
		{
			subTypes = subTypes.Where(t => HasEmittableProperties(t)).ToList();

			return Activator.CreateInstance(BuildDynamicClassFormatter(type, subTypes));
		}

		/// <summary>
		/// Emits a subclass of DynamicFormatter&lt;type&gt; whose parameterless constructor first
		/// calls the base constructor and then calls Add&lt;subType&gt;() on itself for each
		/// subtype, in list order.
		/// </summary>
		private static Type BuildDynamicClassFormatter(Type type, List<Type> subTypes)
		{
			var baseType = typeof(DynamicFormatter<>).MakeGenericType(type);
			var typeName = CreateClassName(type, true);

			var typeBuilder = DynamicAssemblyHolder.Builder.DefineType(typeName, TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.Public | TypeAttributes.BeforeFieldInit, baseType);

			var addMethodInfo = baseType.GetMethod("Add");
			var ctorIL = typeBuilder
				.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, Type.EmptyTypes)
				.GetILGenerator();
			ctorIL.Emit(OpCodes.Ldarg_0);
			ctorIL.Emit(OpCodes.Call, baseType.GetConstructor(Type.EmptyTypes));
			for (var i = 0; i < subTypes.Count; i++)
			{
				ctorIL.Emit(OpCodes.Ldarg_0);
				ctorIL.Emit(OpCodes.Call, addMethodInfo.MakeGenericMethod(subTypes[i]));
			}

			ctorIL.Emit(OpCodes.Ret);

			return typeBuilder.CreateType();
		}
	}
}

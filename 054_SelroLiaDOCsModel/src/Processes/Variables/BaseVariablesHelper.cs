/*
 * Converts process-variable values between CLR types through the TypeConverter table
 * ProcessVariable.ValueConverters, and reads procedure and state context for process variables.
 * The Can… checks pair with the Convert… methods: they try the source type's converter, then the
 * destination type's converter, matched exactly or by the first registered key type it derives
 * from. The array variants fall back to wrapping a single value in a one-element array or
 * converting an enumerable element by element. Every converter call passes the invariant culture.
 * The context part builds a collection holding one cloned variable set per procedure context,
 * recursing through process-initiation states, and composes bracketed unique names from the
 * context, state and owner GUIDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Holds only static members, so the abstract modifier just prevents direct instantiation.
	/// </summary>
	public abstract class BaseVariablesHelper
	{
		/// <summary>
		/// Gives what an unassigned field of the type holds: a zero-initialized instance for value
		/// types (0 for int, false for bool) and null for reference types.
		/// </summary>
		private static object GetDefaultValue(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			return null;
		}

		#region Конвертация

		#region To

		/// <summary>
		/// Public entry that enables the one-level fallback to the element type of an enumerable
		/// destination.
		/// </summary>
		public static bool CanConvertTo(ITypeDescriptorContext context, Type sourceType, Type destinationType)
		{
			// сонаправленная
			return CanConvertTo(context, sourceType, destinationType, true);
		}
		private static bool CanConvertTo(ITypeDescriptorContext context, Type sourceType, Type destinationType, bool tryConvertToArrayElement)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			// First choice is the source type's own converter, found only by exact key.
			TypeConverter converter;
			if (ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter) &&
				converter != null && converter.CanConvertTo(context, destinationType))
			{
				return true;
			}

			// Second choice is the destination's converter, by exact key or else the first
			// registered key type the destination is assignable to; when nothing matches,
			// FirstOrDefault yields a default pair whose Value is null. A found converter's answer
			// is final, even if false, so the enumerable fallback is not reached.
			if (!ProcessVariable.ValueConverters.TryGetValue(destinationType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(destinationType)).Value;
			if (converter != null)
				return converter.CanConvertFrom(context, sourceType);

			// A scalar source may satisfy a collection destination if it converts to one of the
			// element types; the recursion passes false, so it goes one level deep and int is not
			// matched against IEnumerable<IEnumerable<int>>.
			if (tryConvertToArrayElement && typeof(IEnumerable).IsAssignableFrom(destinationType))
			{
				// GetInterfaces on the IEnumerable<T> interface itself does not list
				// IEnumerable<T>, so that case reads T directly.
				if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return CanConvertTo(context, sourceType, destinationType.GetGenericArguments()[0], false);
				}

				// For concrete collections every closed IEnumerable<T> they implement is a
				// candidate, and Any succeeds at the first element type that converts.
				return destinationType.GetInterfaces()
					.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
					.Select(t => t.GetGenericArguments()[0])
					.Distinct()
					.Any(t => CanConvertTo(context, sourceType, t, false));
			}

			return false;
		}

		public static object ConvertTo(ITypeDescriptorContext context, Type sourceType, Type destinationType, object value)
		{
			// сонаправленная
			return ConvertTo(context, sourceType, destinationType, value, true);
		}
		private static object ConvertTo(ITypeDescriptorContext context, Type sourceType, Type destinationType, object value, bool tryConvertToArrayElement)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			// Null short-circuits before any converter lookup: null to int gives 0, null to string
			// gives null.
			if (value == null)
				return GetDefaultValue(destinationType);

			TypeConverter converter;
			if (ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter) &&
				converter != null && converter.CanConvertTo(context, destinationType))
			{
				return converter.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType);
			}

			// Unlike CanConvertTo, a destination converter that refuses sourceType does not end
			// the search; the enumerable fallback below is still tried.
			if (!ProcessVariable.ValueConverters.TryGetValue(destinationType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(destinationType)).Value;
			if (converter != null && converter.CanConvertFrom(context, sourceType))
				return converter.ConvertFrom(context, CultureInfo.InvariantCulture, value);

			// The result is a one-element array typed by the element type, so a value accepted as
			// int for an IEnumerable<int> destination comes back as an int[] of length 1.
			if (tryConvertToArrayElement && typeof(IEnumerable).IsAssignableFrom(destinationType))
			{
				if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					var type = destinationType.GetGenericArguments()[0];
					if (CanConvertTo(context, sourceType, type, false))
					{
						var array = Array.CreateInstance(type, 1);
						array.SetValue(ConvertTo(context, sourceType, type, value, false), 0);
						return array;
					}
				}
				else
				{
					var types = destinationType.GetInterfaces()
						.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
						.Select(t => t.GetGenericArguments()[0])
						.Distinct().ToArray();
					// Element types are tried in interface order, and the first one the scalar
					// converts to decides the array's element type.
					foreach (var type in types)
					{
						if (CanConvertTo(context, sourceType, type, false))
						{
							var array = Array.CreateInstance(type, 1);
							array.SetValue(ConvertTo(context, sourceType, type, value, false), 0);
							return array;
						}
					}
				}
			}
			// Reached when neither converter accepts the pair and no element type fits.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Answers whether an enumerable destination can take the elements of a source collection,
		/// all treated as sourceType. A destination with its own converter counts as scalar and is
		/// refused here.
		/// </summary>
		public static bool CanConvertArrayTo(ITypeDescriptorContext context, Type sourceType, Type destinationType)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			if (ProcessVariable.ValueConverters.ContainsKey(destinationType) ||
				ProcessVariable.ValueConverters.Any(c => c.Key.IsAssignableFrom(destinationType)))
			{
				return false;
			}

			if (typeof(IEnumerable).IsAssignableFrom(destinationType))
			{
				Type[] destinationTypes = null;
				if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					destinationTypes = new []{destinationType.GetGenericArguments()[0]};
				}
				else
				{
					destinationTypes = destinationType.GetInterfaces()
						.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
						.Select(t => t.GetGenericArguments()[0])
						.Distinct().ToArray();
				}

				if (destinationTypes != null)
				{
					foreach (Type type in destinationTypes)
					{
						// The source converter is read through the indexer, unlike the TryGetValue
						// lookup used for the element type just below.
						if (ProcessVariable.ValueConverters[sourceType].CanConvertTo(context, type))
							return true;

						TypeConverter converter;
						if (!ProcessVariable.ValueConverters.TryGetValue(type, out converter))
							converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(type)).Value;
						// A found element converter ends the loop with its answer, so later
						// element types are not tried once one has a converter.
						if (converter != null)
							return converter.CanConvertFrom(context, sourceType);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Converts every element of value, each treated as sourceType, and returns them in source
		/// order as an object[] rather than an array typed by the element type. A value that is not
		/// IEnumerable, null included, raises ArgumentException first.
		/// </summary>
		public static object ConvertArrayTo(ITypeDescriptorContext context, Type sourceType, Type destinationType, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));
			if (!(value is IEnumerable))
				throw new ArgumentException("!(value is IEnumerable)");

			if (value == null)
				return GetDefaultValue(destinationType);

			// Same scalar rule as CanConvertArrayTo, but this path throws instead of returning
			// false.
			if (ProcessVariable.ValueConverters.ContainsKey(destinationType) ||
				ProcessVariable.ValueConverters.Any(o => o.Key.IsAssignableFrom(destinationType)))
			{
				throw new InvalidOperationException();
			}

			var array = value as IEnumerable;
			if (array != null)
			{
				Type[] destinationTypes = null;
				if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					destinationTypes = new[] { destinationType.GetGenericArguments()[0] };
				}
				else
				{
					destinationTypes = destinationType.GetInterfaces()
						.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
						.Select(t => t.GetGenericArguments()[0])
						.Distinct().ToArray();
				}

				// One source converter serves every element; the element-type search is repeated
				// per element but depends only on types, so every element takes the same path.
				var sourceConverter = ProcessVariable.ValueConverters[sourceType];
				var result = new List<object>();
				foreach (var o in array)
				{
					bool done = false;
					foreach (Type type in destinationTypes)
					{
						if (sourceConverter.CanConvertTo(context, type))
						{
							result.Add(sourceConverter.ConvertTo(context, CultureInfo.InvariantCulture, o, type));
							done = true;
							break;
						}

						TypeConverter converter;
						if (!ProcessVariable.ValueConverters.TryGetValue(type, out converter))
							converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(type)).Value;
						if (converter != null && converter.CanConvertFrom(context, sourceType))
						{
							result.Add(converter.ConvertFrom(context, CultureInfo.InvariantCulture, o));
							done = true;
							break;
						}
					}
					// One element without a path aborts the whole call and no partial result is
					// returned.
					if (!done)
						throw new InvalidOperationException();
				}
				return result.ToArray();
			}
			throw new InvalidOperationException();
		}

		#endregion

		#region From

		/// <summary>
		/// Reverses the order of CanConvertTo: the destination converter, read through the indexer,
		/// is asked first, then the source converter, exact or by the first registered key type it
		/// is assignable to. There is no enumerable fallback.
		/// </summary>
		public static bool CanConvertFrom(ITypeDescriptorContext context, Type destinationType, Type sourceType)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));

			if (ProcessVariable.ValueConverters[destinationType].CanConvertFrom(context, sourceType))
				return true;

			TypeConverter converter;
			if (!ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(sourceType)).Value;
			if (converter != null)
				return converter.CanConvertTo(context, destinationType);
			return false;
		}

		/// <summary>
		/// The source type is the runtime type of value, so a derived instance with no exact entry
		/// is matched through the assignable-key search.
		/// </summary>
		public static object ConvertFrom(ITypeDescriptorContext context, Type destinationType, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			if (value == null)
				return GetDefaultValue(destinationType);

			var destinationConverter = ProcessVariable.ValueConverters[destinationType];
			var sourceType = value.GetType();
			if (destinationConverter.CanConvertFrom(context, sourceType))
				return destinationConverter.ConvertFrom(context, CultureInfo.InvariantCulture, value);

			TypeConverter converter;
			if (!ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(sourceType)).Value;
			if (converter != null && converter.CanConvertTo(context, destinationType))
				return converter.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType);
			throw new InvalidOperationException();
		}

		public static bool CanConvertArrayFrom(ITypeDescriptorContext context, Type destinationType, Type sourceType)
		{
			// сонаправленная
			return CanConvertArrayFrom(context, destinationType, sourceType, true);
		}
		/// <summary>
		/// Extends CanConvertFrom with a one-level fallback: a collection source qualifies when any
		/// of its element types converts to the destination. The fallback runs only when no source
		/// converter is found; a found one's answer is final.
		/// </summary>
		private static bool CanConvertArrayFrom(ITypeDescriptorContext context, Type destinationType, Type sourceType, bool tryConvertFromArrayElement)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			if (ProcessVariable.ValueConverters[destinationType].CanConvertFrom(context, sourceType))
				return true;

			TypeConverter converter;
			if (!ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(sourceType)).Value;
			if (converter != null)
				return converter.CanConvertTo(context, destinationType);

			if (tryConvertFromArrayElement && typeof(IEnumerable).IsAssignableFrom(sourceType))
			{
				if (sourceType.IsGenericType && sourceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return CanConvertArrayFrom(context, destinationType, sourceType.GetGenericArguments()[0], false);
				}

				return sourceType.GetInterfaces()
					.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
					.Select(t => t.GetGenericArguments()[0])
					.Distinct()
					.Any(t => CanConvertArrayFrom(context, destinationType, t, false));
			}

			return false;
		}

		public static object ConvertArrayFrom(ITypeDescriptorContext context, Type destinationType, object value)
		{
			// сонаправленная
			return ConvertArrayFrom(context, destinationType, value, true);
		}
		/// <summary>
		/// Returns an array in every successful case except null, which yields the destination's
		/// default. A single convertible value becomes a one-element array typed by
		/// destinationType; otherwise an enumerable value is converted element by element.
		/// </summary>
		private static object ConvertArrayFrom(ITypeDescriptorContext context, Type destinationType, object value, bool tryConvertFromArrayElement)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			if (value == null)
				return GetDefaultValue(destinationType);

			var destinationConverter = ProcessVariable.ValueConverters[destinationType];
			var sourceType = value.GetType();
			if (destinationConverter.CanConvertFrom(context, sourceType))
			{
				var array = Array.CreateInstance(destinationType, 1);
				array.SetValue(destinationConverter.ConvertFrom(context, CultureInfo.InvariantCulture, value), 0);
				return array;
			}

			TypeConverter converter;
			if (!ProcessVariable.ValueConverters.TryGetValue(sourceType, out converter))
				converter = ProcessVariable.ValueConverters.FirstOrDefault(c => c.Key.IsAssignableFrom(sourceType)).Value;
			if (converter != null && converter.CanConvertTo(context, destinationType))
			{
				var array = Array.CreateInstance(destinationType, 1);
				array.SetValue(converter.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType), 0);
				return array;
			}

			if (tryConvertFromArrayElement)
			{
				var array = value as IEnumerable;
				if (array != null)
				{
					var list = new List<object>();
					foreach (var element in array)
					{
						// Null elements become the destination's default, 0 for int, instead of
						// failing.
						if (element == null)
							list.Add(GetDefaultValue(destinationType));
						else if (CanConvertArrayFrom(context, destinationType, element.GetType(), false))
						{
							// The non-recursive call returns a one-element array whose item is
							// appended, so a source of three convertible items yields three
							// entries; an element that is itself a collection without a converter
							// throws rather than being flattened.
							list.AddRange(((Array)ConvertArrayFrom(context, destinationType, element, false)).OfType<object>());
						}
						else
						{
							throw new InvalidOperationException();
						}
					}					
					// конвертация "здесь"
					var result = Array.CreateInstance(destinationType, list.Count);
					int index = 0;
					foreach (var el in list)
						result.SetValue(el, index++);

					return list.ToArray();
				}
			}
			throw new InvalidOperationException();
		}

		#endregion

		#endregion

		#region Context

		/// <summary>
		/// Walks variable, then its collection, then that collection's context, giving null if any
		/// link is null; the public getters below build on it.
		/// </summary>
		private static ProcessVariableCollectionContext GetCollectionContext(ProcessVariable variable)
		{
			return variable?.Variables?.Context;
		}

		public static string GetContextProcedureName(ProcessVariableCollection collection)
		{
			return collection?.Context?.ContextProcedureName;
		}

		public static string GetContextProcedureName(ProcessVariable variable)
		{
			return GetCollectionContext(variable)?.ContextProcedureName;
		}

		public static Guid GetContextProcedureGuid(ProcessVariableCollection collection)
		{
			return GetContextProcedureGuid(collection?.Context);
		}

		public static Guid GetContextProcedureGuid(ProcessVariable variable)
		{
			return GetContextProcedureGuid(GetCollectionContext(variable));
		}

		/// <summary>
		/// A missing context maps to Guid.Empty, which GetUniName then writes into the name.
		/// </summary>
		private static Guid GetContextProcedureGuid(ProcessVariableCollectionContext context)
		{
			return context?.ContextProcedureID ?? Guid.Empty;
		}

		public static string GetContextStateName(ProcessVariableCollection collection)
		{
			return collection?.Context?.ContextStateName;
		}

		public static string GetContextStateName(ProcessVariable variable)
		{
			return GetCollectionContext(variable)?.ContextStateName;
		}

		public static Guid GetContextStateGuid(ProcessVariableCollection collection)
		{
			return GetContextStateGuid(collection?.Context);
		}

		public static Guid GetContextStateGuid(ProcessVariable variable)
		{
			return GetContextStateGuid(GetCollectionContext(variable));
		}

		private static Guid GetContextStateGuid(ProcessVariableCollectionContext context)
		{
			return context?.ContextStateID ?? Guid.Empty;
		}

		public static string GetOwnerProcedureName(ProcessVariable variable)
		{
			return GetCollectionContext(variable)?.OwnerProcedureName;
		}

		public static string GetOwnerProcedureName(ProcessVariableCollection collection)
		{
			return collection?.Context?.OwnerProcedureName;
		}

		public static Guid GetOwnerProcedureGuid(ProcessVariable variable)
		{
			return GetOwnerProcedureGuid(GetCollectionContext(variable));
		}

		public static Guid GetOwnerProcedureGuid(ProcessVariableCollection collection)
		{
			return GetOwnerProcedureGuid(collection?.Context);
		}

		private static Guid GetOwnerProcedureGuid(ProcessVariableCollectionContext context)
		{
			return context?.OwnerProcedureID ?? Guid.Empty;
		}

		/// <summary>
		/// Builds a new collection on the procedure's connection whose related collections hold a
		/// cloned variable set for the procedure and for each procedure reached through its
		/// process-initiation states.
		/// </summary>
		public static ProcessVariableCollection GetVariablesCollection(ProcedureReferenceObject procedure)
		{
			if (procedure == null)
				throw new ArgumentNullException(nameof(procedure));

			var contextCollection = new ProcessVariableCollection(procedure.Reference.Connection);
			CreateVariablesCollection(contextCollection, procedure);
			return contextCollection;
		}

		/// <summary>
		/// Registers one cloned variable set per context, then recurses into the storage procedure
		/// of each process-initiation state, passing the current procedure and that state as the
		/// new context.
		/// </summary>
		internal static void CreateVariablesCollection(ProcessVariableCollection collection, ProcedureReferenceObject procedure,
			ProcedureReferenceObject contextProcedure = null, StateObject contextState = null)
		{
			// A state with no storage procedure ends that branch without error.
			if (procedure == null) return;
			var context = new ProcessVariableCollectionContext(procedure, contextProcedure, contextState);
			// A context already present, as judged by the key comparison of RelatedCollections, is
			// skipped and its branch is not walked again.
			if (collection.RelatedCollections.ContainsKey(context)) return;
			var relatedCollection = procedure.Variables.Clone();
			relatedCollection.Context = context;
			collection.RelatedCollections.Add(context, relatedCollection);
			// The states are materialized with ToArray before any recursive call runs.
			foreach (var initiationState in procedure.ProcedureStatesReference.FindByClass<ProcessInitiationObject>(StateTypes.Keys.ProcessInitiation).ToArray())
			{
				CreateVariablesCollection(collection, initiationState.StorageProcedure, procedure, initiationState);
			}
		}

		#endregion

		/// <summary>
		/// Null gives null. Registered parameter types use their ParameterType name, the
		/// process-variable types listed below get a localized resource text, and anything else its
		/// CLR short name.
		/// </summary>
		public static string GetTypeName(Type type)
		{
			if (type == null)
				return null;

			var parameterType = ParameterType.GetType(type);
			if (parameterType != null)
				return parameterType.Name;

			return GetNameForExtendedType(type);
		}

		private static string GetNameForExtendedType(Type type)
		{
			if (type == ProcessVariable.Types.ReferenceObject)
				return Texts.ReferenceObject;
			if (type == ProcessVariable.Types.HierarchyLink)
				return Texts.HierarchyLinkText;
			if (type == ProcessVariable.Types.DateTimeParameterOffset)
				return Texts.DurationText;
			if (type == ProcessVariable.Types.ReferenceInfo)
				return Texts.Reference;
			if (type == ProcessVariable.Types.ClassObject)
				return Texts.ObjectType;
			if (type == ProcessVariable.Types.Stage)
				return Texts.Stage;
			if (type == ProcessVariable.Types.SignatureType)
				return Texts.SignatureTypeColumnText;
			if (type == ProcessVariable.Types.AccessGroup)
				return Texts.AccessCategoryNameText;
			if (type == ProcessVariable.Types.ParameterPath)
				return Texts.ParameterText;
			if (type == ProcessVariable.Types.LinkPath)
				return Texts.Link;
			if (type == ProcessVariable.Types.DynamicType)
				return Texts.DynamicTypeText;
			if (type == ProcessVariable.Types.Filter)
				return Texts.TermFilterText;
			return type.Name;
		}

		/// <summary>
		/// Builds a key shaped [contextProcedure].[contextState].[owner].[name] from GUIDs in their
		/// default format, or only [name] when useCommonContext is set. If the owner equals the
		/// context procedure, both context parts become Guid.Empty, so a variable owned by and seen
		/// in procedure P gives [0000…].[0000…].[P].[name].
		/// </summary>
		public static string GetUniName(ProcessVariable variable, bool useProcedureContext = true, bool useCommonContext = false)
		{
			if (variable == null)
				return null;

			if (useCommonContext)
				return "[" + variable.Name + "]";

			// With useProcedureContext false both context parts start empty, so only the owner
			// GUID and name vary.
			var contextProcedureID = useProcedureContext ? GetContextProcedureGuid(variable) : Guid.Empty;
			var contextStateID = useProcedureContext ? GetContextStateGuid(variable) : Guid.Empty;
			var ownerProcedureGuid = GetOwnerProcedureGuid(variable);

			if (ownerProcedureGuid == contextProcedureID)
			{
				contextProcedureID = Guid.Empty;
				contextStateID = Guid.Empty;
			}

			return string.Format("[{0}].[{1}].[{2}].[{3}]", contextProcedureID, contextStateID, ownerProcedureGuid, variable.Name);
		}

		/// <summary>
		/// Maps unique names to variables, and on a duplicate name the first variable is kept and
		/// later ones dropped. GetUniName receives the negated flag, so with the default true the
		/// keys carry empty context parts, and with false they carry each variable's context
		/// procedure and state.
		/// </summary>
		public static Dictionary<string, ProcessVariable> GetUniNamesMap(ICollection<ProcessVariable> variables, bool useProcedureContext = true)
		{
			var map = new Dictionary<string, ProcessVariable>(variables.Count);
			foreach (var variable in variables)
			{
				string uniName = GetUniName(variable, !useProcedureContext);
				if (!map.ContainsKey(uniName))
					map.Add(uniName, variable);
			}
			return map;
		}
	}
}

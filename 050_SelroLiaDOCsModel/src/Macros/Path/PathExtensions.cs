using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Connection.Sessions;
using SelroLia.DOCs.Model.Lif;
using SelroLia.DOCs.Model.Macros.ObjectModel.DatabaseService;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Path
{
	/// <summary>
	/// Контекст доступа к значению элемента пути
	/// </summary>
	public sealed class StructurePathContext
	{
		internal StructurePathContext(StructurePath path, MacroContext macroContext, ObjectValue parentValue)
		{
			Path = path ?? throw new ArgumentNullException(nameof(path));
			MacroContext = macroContext ?? throw new ArgumentNullException(nameof(macroContext));
			ParentValue = parentValue ?? throw new ArgumentNullException(nameof(parentValue));
		}

/// <summary>
/// Путь
/// </summary>
		public StructurePath Path { get; }
/// <summary>
/// Контекст макроса
/// </summary>
		public MacroContext MacroContext { get; }
/// <summary>
/// Значение родительского элемента
/// </summary>
		public ObjectValue ParentValue { get; }
	}

	/// <summary>
	/// Регистрация типа пути
	/// </summary>
	public sealed class RegisterPathType
	{
		/// <summary>
		/// Регистрация типа пути
		/// </summary>
		/// <param name="key">Ключ пути</param>
		/// <param name="parseFunc">Функция парсинга элемента</param>
		public RegisterPathType(string key, Func<string[], PathElement> parseFunc)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			// A key holding a space could not be matched as one part of the space-split text.
			if (key.Contains(' '))
			{
				throw new InvalidOperationException(nameof(key));
			}

			if (parseFunc == null)
			{
				throw new ArgumentNullException(nameof(parseFunc));
			}

			Key = key;
			ParseFunc = parseFunc;
		}

		/// <summary>
		/// Ключ элемента
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Функция парсинга элемента
		/// </summary>
		public Func<string[], PathElement> ParseFunc { get; }

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Registrations are equal by key alone, so two with the same key and different parse
			// functions count as duplicates.
			return obj is RegisterPathType other && Key == other.Key;
		}

		/// <inheritdoc />
		public override int GetHashCode() => Key.GetHashCode();

		/// <inheritdoc />
		public override string ToString() => Key;
	}

	/// <summary>
	/// Расширения пути
	/// </summary>
	public static class StructurePathExtensions
	{
		/// <summary>
		/// Добавление элемента в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="pathElement">Элемент</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath Add<TStructurePath>(this TStructurePath path, PathElement pathElement)
			where TStructurePath : StructurePath
		{
			if (pathElement == null)
			{
				throw new ArgumentNullException(nameof(pathElement));
			}

			// The first element must be a root; later elements must not be, except a reference
			// directly after a linked object, which may be either.
			if (path.GetItemsInternal().Count == 0)
			{
				if (!pathElement.IsRoot)
				{
					throw new InvalidOperationException("Element is not root element");
				}
			}
			else if (!(path.CurrentElement is LinkedObjectPathElement && pathElement is ReferencePathElement))
			{
				if (pathElement.IsRoot)
				{
					throw new InvalidOperationException("Element is root element");
				}
			}

			// Identity check, not IsEqual: the same instance cannot be added twice, but equal
			// elements may repeat.
			if (path.GetItemsInternal().Any(i => (object)i == pathElement))
			{
				throw new InvalidOperationException("Element is already contains in path");
			}

			// The element may take the place of the current last element; after removal Add runs
			// again so the root and parent rules are rechecked against the new tail.
			if (pathElement.NeedReplaceParentOnAdd(path.CurrentElement))
			{
				path.GetItemsInternal().Remove(path.CurrentElement);

				return path.Add(pathElement);
			}

			// Parent is set only on the final add, so a replaced element never becomes a parent.
			pathElement.Parent = path.CurrentElement;

			path.GetItemsInternal().Add(pathElement);

			return path;
		}

		/// <summary>
		/// Добавление ссылки в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="reference">Ссылка</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddReference<TStructurePath>(this TStructurePath path, Reference reference)
			where TStructurePath : StructurePath =>
			path.Add(new ReferencePathElement(reference));

		/// <summary>
		/// Добавление ссылки в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="referenceInfo">Информация о ссылке</param>
		/// <param name="prototypeMode">Включен ли режим прототипов</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddReference<TStructurePath>(this TStructurePath path, ReferenceInfo referenceInfo, bool prototypeMode = false)
			where TStructurePath : StructurePath =>
			path.Add(new ReferencePathElement(referenceInfo, prototypeMode));

		/// <summary>
		/// Добавление ссылки в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="referenceGroup">Группа ссылок</param>
		/// <param name="prototypeMode">Включен ли режим прототипов</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddReference<TStructurePath>(this TStructurePath path, ParameterGroup referenceGroup, bool prototypeMode = false)
			where TStructurePath : StructurePath =>
			path.Add(new ReferencePathElement(referenceGroup, prototypeMode));

		/// <summary>
		/// Добавление объекта в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="referenceObject">объект-ссылка</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddObject<TStructurePath>(this TStructurePath path, ReferenceObject referenceObject)
			where TStructurePath : StructurePath =>
			path.Add(new ObjectPathElement(referenceObject));

		/// <summary>
		/// Добавление объекта в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="hierarchyLink">Ссылка</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddObject<TStructurePath>(this TStructurePath path, ComplexHierarchyLink hierarchyLink)
			where TStructurePath : StructurePath =>
			path.Add(new ObjectPathElement(hierarchyLink));

		/// <summary>
		/// Добавление группы ссылок в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="parameterGroup">Группа ссылок</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddLinkGroup<TStructurePath>(this TStructurePath path, ParameterGroup parameterGroup)
			where TStructurePath : StructurePath =>
			path.Add(new LinkGroupPathElement(parameterGroup));

		/// <summary>
		/// Добавление переменной в путь
		/// </summary>
		/// <typeparam name="TStructurePath">Тип пути</typeparam>
		/// <param name="path">Путь</param>
		/// <param name="variableInfo">Информация о переменной</param>
		/// <param name="referenceInfo">Информация о ссылке</param>
		/// <returns>Измененный путь</returns>
		public static TStructurePath AddVariable<TStructurePath>(this TStructurePath path, Flowchart.Classes.VariableInfo variableInfo, ReferenceInfo referenceInfo = null)
			where TStructurePath : StructurePath =>
			path.Add(new VariablePathElement(variableInfo, referenceInfo));

	}

	/// <summary>
	/// Элемент пути, который представляет значения переменных
	/// </summary>
	public sealed class VariablePathElement : PathElement
	{
		/// <summary>
		/// Keys end with a colon and hold no space; a serialized element is split on spaces, so
		/// each key arrives as its own part and Parse compares parts against these constants
		/// verbatim.
		/// </summary>
		private const string _contextVariableKey = "ContextVariable:";
		private const string _variableKey = "Variable:";
		private const string _referenceKey = "Reference:";
		private const string _typeKey = "Type:";

		/// <summary>
		/// элемент пути, который представляет значения переменных, по VariableInfo
		/// </summary>
		/// <param name="variableInfo">Информация о переменной</param>
		/// <param name="referenceInfo">Ссылка для селектора</param>
		public VariablePathElement(Flowchart.Classes.VariableInfo variableInfo, ReferenceInfo referenceInfo = null)
		{
			if (variableInfo == null)
			{
				throw new ArgumentNullException(nameof(variableInfo));
			}

			VariableInfoString = variableInfo.Value;
			IsContext = variableInfo.IsContext;
			VariableInfo = variableInfo;

			// A reference stored on the variable wins; referenceInfo is used only when the
			// variable has none.
			if (variableInfo.Reference != Guid.Empty)
			{
				ReferenceGuid = variableInfo.Reference;
			}
			else if (referenceInfo != null)
			{
				ReferenceGuid = referenceInfo.Guid;
			}
		}

		private VariablePathElement(string variableInfoString, Guid referenceGuid, bool isContext, Type variableType)
		{
			VariableInfoString = variableInfoString;

			IsContext = isContext;

			// Context variables resolve through the shared manager and may come back null for an
			// unknown name; chart variables are rebuilt from the name and the parsed type.
			VariableInfo = IsContext
				? Flowchart.Managers.EmbedVariableManager.Instance.GetVariable(variableInfoString)
				: Flowchart.Classes.VariableInfo.Create(variableInfoString, variableType);

			// The variable's own reference takes precedence over the one read from text, matching
			// the public constructor's order.
			if (VariableInfo is not null &&
				VariableInfo.Reference != Guid.Empty)
			{
				ReferenceGuid = VariableInfo.Reference;
			}
			else if (referenceGuid != Guid.Empty)
			{
				ReferenceGuid = referenceGuid;
			}
		}

		/// <summary>
		/// Информация о переменной
		/// </summary>
		public string VariableInfoString { get; }

		/// <summary>
		/// Ссылка для селектора
		/// </summary>
		public Guid ReferenceGuid { get; }

		/// <summary>
		/// Является ли переменной контекста
		/// </summary>
		public bool IsContext { get; }

		/// <summary>
		/// Информация о переменной
		/// </summary>
		public Flowchart.Classes.VariableInfo VariableInfo { get; set; }

		/// <summary>
		/// Является ли переменная - ссылкой
		/// </summary>
		public bool IsContextReference => VariableInfo is not null &&
											VariableInfo.Reference != Guid.Empty;

		/// <inheritdoc />
		internal override bool IsRoot => true;

		/// <inheritdoc />
		public override Model.Macros.ObjectModel.Types.DefaultSupportedType DefaultType =>
			VariableInfo is not null ? VariableInfo.DefaultType : Macros.ObjectModel.Types.DefaultSupportedType.Custom;

		/// <inheritdoc />
		public override Type Type => VariableInfo?.Type;

		/// <inheritdoc />
		protected override string Serialize()
		{
			// Output shape mirrors Parse: key, name, optional reference, optional type, all
			// space-separated; a variable name containing a space would shift every later part.
			var s = $"{(IsContext ? _contextVariableKey : _variableKey)} {VariableInfoString}";

			// A reference that comes from VariableInfo itself is left out, since the parsing
			// constructor restores it from the variable; only a selector reference given
			// separately is written.
			if (!IsContextReference && ReferenceGuid != Guid.Empty)
			{
				s += $" {_referenceKey} {ReferenceGuid}";
			}

			// Context variables are looked up by name and carry their own type, so a type is
			// written only for chart variables.
			if (!IsContext && Type is not null)
			{
				s += " " + _typeKey + " " + Type.GetCompressedTypeName();
			}

			return s;
		}

		/// <inheritdoc />
		protected override string GetDisplayName()
		{
			if (VariableInfo is not null)
			{
				return VariableInfo.DisplayName;
			}

			return base.GetDisplayName();
		}

		/// <summary>
		/// Returns null instead of throwing on a missing or empty name, letting the caller decide
		/// how to treat an unreadable element.
		/// </summary>
		private static VariablePathElement Parse(string[] parts)
		{
			var length = parts.Length;
			if (length < 2 || string.IsNullOrEmpty(parts[1]))
			{
				return null;
			}

			var isContext = parts[0] == _contextVariableKey;

			var referenceStart = 1;
			var referenceGuid = Guid.Empty;

			// Reference part is optional: "Variable: name Reference: guid" gives parts 2 and 3; a
			// malformed Guid rejects the whole element rather than dropping the reference.
			if (length >= 4 && parts[2] == _referenceKey)
			{
				if (!Guid.TryParse(parts[3], out referenceGuid))
				{
					return null;
				}

				referenceStart = 3;
			}

			Type variableType = null;

			// Type follows the reference if present, else the name, so its key sits at
			// referenceStart + 1. Example: with a reference, referenceStart is 3 and the type name
			// is parts[5].
			if (!isContext &&
				length >= referenceStart + 2 &&
				parts[referenceStart + 1] == _typeKey)
			{
				// Type.GetType returns null for an unresolvable name, so the element still parses
				// and the variable is created without a type.
				variableType = Type.GetType(parts[referenceStart + 2]);
			}

			return new VariablePathElement(parts[1], referenceGuid, isContext, variableType);
		}

		/// <inheritdoc />
		public override ObjectValue GetValue(StructurePathContext context)
		{
			if (VariableInfo == null)
			{
				return ObjectValue.Null;
			}

			var parentValueValue = context.ParentValue.Value;

			object variableValue = null;

			// The parent value must be an activity context or a macro context; any other parent
			// value yields Null below.
			if (parentValueValue is System.Activities.ActivityContext activityContext)
			{
				variableValue = VariableInfo.GetValue(activityContext);
			}
			else if (parentValueValue is MacroContext macroContext)
			{
				variableValue = VariableInfo.GetValue(macroContext);
			}

			if (variableValue is ReferenceObject referenceObject)
			{
				return new ReferenceObjectValue(referenceObject);
			}

			// Null entries are dropped from the list, so its count can be less than the source's.
			if (variableValue is IEnumerable<ReferenceObject> referenceObjects)
			{
				return new ListObjectValueCollection(referenceObjects
					.Where(ro => ro is not null)
					.Select(ro => new ReferenceObjectValue(ro))
					.ToList<ObjectValue>());
			}

			// Anything else that is not null, including enumerables of other types, is wrapped as
			// a single plain value.
			if (variableValue is not null)
			{
				return new ObjectValue<object>(variableValue);
			}

			return ObjectValue.Null;
		}

		/// <inheritdoc />
		public override bool IsEqual(PathElement pathElement) =>
			pathElement is VariablePathElement otherVariablePathElement &&
			VariableInfoString == otherVariablePathElement.VariableInfoString;

		/// <summary>
		/// Регистрация <see cref="VariablePathElement"/> по ключу контекстной переменной
		/// </summary>
		public static readonly RegisterPathType ContextVariablePathType =
			new RegisterPathType(_contextVariableKey, Parse);

		/// <summary>
		/// Регистрация <see cref="VariablePathElement"/> по ключу переменной чартов
		/// </summary>
		public static readonly RegisterPathType VariablePathType =
			new RegisterPathType(_variableKey, Parse);
	}
}

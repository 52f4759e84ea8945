/*
 * Builds a fixed table of twelve technology accessor kinds at type initialization, registers it
 * with AccessorManager, and then answers lookups against it. The static constructor first fills a
 * dictionary that maps each TechnologicalDefaultSupportedType value to an accessor Type and
 * factory from AccessorManager.CreateTypeDescription. It then wraps each pair in a
 * TechnologicalAccessorDefaultType together with a name, the enum value, an icon string, a
 * reference id, class Guids and a creation delegate. The lookup methods all search this one shared
 * array, either by enum value through GetAccessorType or by Type through AccessorDefaultType
 * helpers. Because the table is built in the static constructor, it exists before any member of
 * the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.DOCs.References.Instructions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers
{
	public static class TechnologyAccessorManager
	{
		/// <summary>
		/// Assigned once in RegisterAccessorTypes during static construction and never reassigned
		/// in this class; every lookup reads it through AccessorTypes.
		/// </summary>
		private static TechnologicalAccessorDefaultType[] _accessorTypes;
		/// <summary>
		/// Stays null until the first read of DefaultSupportedMacroTypes, which fills it and keeps
		/// the result.
		/// </summary>
		private static List<Type> _defaultSupportedMacroTypes;

		/// <summary>
		/// Returns the shared array itself rather than a copy, so any element a caller replaces is
		/// seen by every later lookup.
		/// </summary>
		public static TechnologicalAccessorDefaultType[] AccessorTypes
		{
			get
			{
				return _accessorTypes;
			}
		}

		/// <summary>
		/// The order matters: RegisterAccessorTypes must fill _accessorTypes first, because
		/// AccessorTypes is still null before it runs and RegisterTypes would receive null. An
		/// exception here, such as a duplicate or missing dictionary key, surfaces as a
		/// TypeInitializationException on every later use of the class.
		/// </summary>
		static TechnologyAccessorManager()
		{
			RegisterAccessorTypes();

			AccessorManager.RegisterTypes(AccessorTypes);
		}

		private static void RegisterAccessorTypes()
		{
			// The capacity is the number of names in the enum, which includes Custom even though
			// Custom is never added. It only presizes the dictionary and neither limits nor fills
			// it.
			Dictionary<TechnologicalDefaultSupportedType, Tuple<Type, Func<object, object>>> types = new Dictionary<TechnologicalDefaultSupportedType, Tuple<Type, Func<object, object>>>(Enum.GetNames(typeof(TechnologicalDefaultSupportedType)).Count());

			var culture = AccessorManager.Culture;

			// This call must run before the array is built, because every entry below reads its
			// Type (Item1) and factory (Item2) from this dictionary.
			RegisterRUAccessorTypes(types);

			// There are twelve entries, one for each value added in RegisterRUAccessorTypes;
			// Custom has no entry, so lookups for it return null. Each entry reads types[...] by
			// key, so a value left out of RegisterRUAccessorTypes would throw KeyNotFoundException
			// here. The input dialog is the one entry that passes
			// SystemParameterGroups.UserDialogs and a null Guid array instead of
			// TechnologicalProcess and a class list, while the equipment and parameter entries
			// each list several Guids.
			_accessorTypes = new TechnologicalAccessorDefaultType[]
			{
				new TechnologicalAccessorDefaultType
				(
					"Техпроцесс",
					types[TechnologicalDefaultSupportedType.TechnologicalProcess].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalProcess].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalProcess,
					"TechnologicalProcessIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.Technology2012Classes.StructuredTechnologicalProcessType },
					TechnologyMacroContextExtensions.CreateTechnologicalProcess
				),
				new TechnologicalAccessorDefaultType
				(
					"Операция",
					types[TechnologicalDefaultSupportedType.TechnologicalOperation].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalOperation].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalOperation,
					"TechnologicalOperationIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.Technology2012Classes.TechnologyOperationType },
                    TechnologyMacroContextExtensions.CreateTechnologicalOperation
				),
				new TechnologicalAccessorDefaultType
				(
					"Переход",
					types[TechnologicalDefaultSupportedType.TechnologicalStep].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalStep].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalStep,
					"TechnologicalStepIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.Technology2012Classes.TechnologyStepType },
                    TechnologyMacroContextExtensions.CreateTechnologicalStep
				),
				new TechnologicalAccessorDefaultType
				(
					"Диалог ввода технологии",
					types[TechnologicalDefaultSupportedType.TechnologicalInputDialog].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalInputDialog].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalInputDialog,
					"Icons.ChangeProperties",
					SystemParameterGroups.UserDialogs,
                    null,
                    TechnologyMacroContextExtensions.CreateTechnologyInputDialog
				),
				new TechnologicalAccessorDefaultType
				(
					"Материал",
					types[TechnologicalDefaultSupportedType.TechnologicalMaterial].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalMaterial].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalMaterial,
					"TechnologicalMaterialIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.TechnologyClasses.TechnologyProcessMaterialType },
                    TechnologyMacroContextExtensions.CreateTechnologicalMaterial
				),
				new TechnologicalAccessorDefaultType
				(
					"Оснащение",
					types[TechnologicalDefaultSupportedType.TechnologicalEquipment].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalEquipment].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalEquipment,
					"TechnologicalEquipmentIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.TechnologyClasses.TechnologyProcessEquipmentType, new Guid(0x8f9c02d9, 0x76c6, 0x4926, 0x94, 0x5c, 0xeb, 0x1f, 0xe8, 0xdd, 0x5d, 0x3) },
                    TechnologyMacroContextExtensions.CreateTechnologicalEquipment
				),
				new TechnologicalAccessorDefaultType
				(
					"Инструкция",
					types[TechnologicalDefaultSupportedType.TechnologicalInstruction].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalInstruction].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalInstruction,
					"TechnologicalInstructionIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ InstructionTypes.Keys.Instruction },
                    TechnologyMacroContextExtensions.CreateTechnologicalInstruction
				),
				new TechnologicalAccessorDefaultType
				(
					"Исполнитель",
					types[TechnologicalDefaultSupportedType.TechnologicalWorker].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalWorker].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalWorker,
					"TechnologicalWorkerIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ SelroLia.Technology.TechnologyClasses.TechnologyOperationWorkerType },
                    TechnologyMacroContextExtensions.CreateTechnologicalWorker
				),
				new TechnologicalAccessorDefaultType
				(
					SelroLia.DOCs.Resources.Strings.Texts.ParameterText,
					types[TechnologicalDefaultSupportedType.TechnologicalParameter].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalParameter].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalParameter,
					"TechnologicalParameterIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ TechnologicalParametersClassTree.Types.TechnologicalParameter, TechnologicalParametersClassTree.Types.DSETechnologicalParameter, TechnologicalParametersClassTree.Types.PieceTechnologicalParameter, TechnologicalParametersClassTree.Types.ListParameter, TechnologicalParametersClassTree.Types.KTEParameter },
                    TechnologyMacroContextExtensions.CreateTechnologicalParameter
				),
				new TechnologicalAccessorDefaultType
				(
					"Режим",
					types[TechnologicalDefaultSupportedType.ProcessingMode].Item1,
					types[TechnologicalDefaultSupportedType.ProcessingMode].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.ProcessingMode,
					"ProcessingModeIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
                    new Guid[]{ ProcessingModeTypes.Types.ProcessingMode },
                    TechnologyMacroContextExtensions.CreateProcessingMode
				),
				new TechnologicalAccessorDefaultType
				(
					"Технологический элемент",
					types[TechnologicalDefaultSupportedType.TechnologicalElement].Item1,
					types[TechnologicalDefaultSupportedType.TechnologicalElement].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.TechnologicalElement,
					"TechnologicalElementIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
					new Guid[]{ SelroLia.Technology.Technology2012Classes.TechnologyElementType },
					TechnologyMacroContextExtensions.CreateTechnologicalElement
				),
				new TechnologicalAccessorDefaultType
				(
					"Выбор заготовки",
					types[TechnologicalDefaultSupportedType.PieceSelection].Item1,
					types[TechnologicalDefaultSupportedType.PieceSelection].Item2,
					typeof(ReferenceObject),
					TechnologicalDefaultSupportedType.PieceSelection,
					"PieceSelectionIcon",
					SelroLia.Technology.TechnologyReferences.TechnologicalProcess,
					new Guid[]{ SelroLia.Technology.Technology2012Classes.PieceSelection },
					TechnologyMacroContextExtensions.CreatePieceSelection
				)
			};
		}

		/// <summary>
		/// Computed from AccessorTypes by AccessorDefaultType.GetTypeClasses on the first read and
		/// cached in the field. Later reads return the same list instance, so any change made to it
		/// persists.
		/// </summary>
		public static List<Type> DefaultSupportedMacroTypes
		{
			get
			{
				if (_defaultSupportedMacroTypes == null)
					_defaultSupportedMacroTypes = AccessorDefaultType.GetTypeClasses(AccessorTypes);

				return _defaultSupportedMacroTypes;
			}
		}

		/// <summary>
		/// Looks up the entry by enum value and returns its Name. For a value with no entry, such
		/// as Custom, GetAccessorType returns null, and so does this method.
		/// </summary>
		public static string GetDefaultTypeName(TechnologicalDefaultSupportedType defaultType)
		{
			var accessorType = GetAccessorType(AccessorTypes, defaultType);

			if (accessorType != null)
				return accessorType.Name;
			else
				return null;
		}

		/// <summary>
		/// Same lookup as GetDefaultTypeName, but returns TypeClass, or null when no entry matches.
		/// </summary>
		public static Type GetDefaultTypeClass(TechnologicalDefaultSupportedType defaultType)
		{
			var accessorType = GetAccessorType(AccessorTypes, defaultType);

			if (accessorType != null)
				return accessorType.TypeClass;
			else
				return null;
		}

		/// <summary>
		/// Same lookup again, but returns SubClass, or null when no entry matches.
		/// </summary>
		public static Type GetDefaultSubClass(TechnologicalDefaultSupportedType defaultType)
		{
			var accessorType = GetAccessorType(AccessorTypes, defaultType);

			if (accessorType != null)
				return accessorType.SubClass;
			else
				return null;
		}

		/// <summary>
		/// Reverse lookup from a Type to its enum value. The as-cast discards a match that is not a
		/// TechnologicalAccessorDefaultType, and both that case and no match at all return Custom,
		/// so callers cannot tell the two apart.
		/// </summary>
		public static TechnologicalDefaultSupportedType GetDefaultSupportedType(Type type)
		{
			var accessorType = AccessorDefaultType.GetAccessorType(AccessorTypes, type) as TechnologicalAccessorDefaultType;

			if (accessorType != null)
				return accessorType.TechnologicalDefaultType;

			return TechnologicalDefaultSupportedType.Custom;
		}

		/// <summary>
		/// OfType skips elements of other accessor kinds, and FirstOrDefault returns the first
		/// entry with the value, or null. Within AccessorTypes each value appears only once, so the
		/// order of the entries does not change the result there.
		/// </summary>
		public static TechnologicalAccessorDefaultType GetAccessorType(IEnumerable<AccessorDefaultType> types, TechnologicalDefaultSupportedType defaultType)
		{
			return types.OfType<TechnologicalAccessorDefaultType>().FirstOrDefault(t => t.TechnologicalDefaultType == defaultType);
		}

		/// <summary>
		/// Delegates to AccessorDefaultType.GetRealType, limited to this class's table.
		/// </summary>
		public static Type GetRealType(Type type)
		{
			return AccessorDefaultType.GetRealType(AccessorTypes, type);
		}

		/// <summary>
		/// Pairs each enum value with the accessor Type and factory that
		/// CreateTypeDescription&lt;T&gt; builds from the given lambda. Each lambda as-casts obj to
		/// the provider type its accessor expects and calls that accessor's CreateInstance, so an
		/// object of another kind is passed on as null instead of failing the cast. Dictionary.Add
		/// throws on a repeated key, so each enum value may be added only once.
		/// </summary>
		private static void RegisterRUAccessorTypes(Dictionary<TechnologicalDefaultSupportedType, Tuple<Type, Func<object, object>>> types)
		{
			types.Add(TechnologicalDefaultSupportedType.TechnologicalProcess, AccessorManager.CreateTypeDescription<ТехнологическийПроцесс>(
				(obj, context) => ТехнологическийПроцесс.CreateInstance(obj as ITechnologicalProcessParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalOperation, AccessorManager.CreateTypeDescription<Операция>(
				(obj, context) => Операция.CreateInstance(obj as ITechnologicalOperationParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalStep, AccessorManager.CreateTypeDescription<Переход>(
				(obj, context) => Переход.CreateInstance(obj as ITechnologicalStepParametersProvider, context)));
			
			// Unlike the other factories, the dialog factory casts to UserDialogObject rather than
			// to a parameters-provider interface.
			types.Add(TechnologicalDefaultSupportedType.TechnologicalInputDialog, AccessorManager.CreateTypeDescription<ДиалогВводаТехнологии>(
                (obj, context) => ДиалогВводаТехнологии.CreateInstance(obj as UserDialogObject, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalMaterial, AccessorManager.CreateTypeDescription<Материал>(
                (obj, context) => Материал.CreateInstance(obj as ITechnologicalMaterialParametersProvider, context)));
			
			types.Add(TechnologicalDefaultSupportedType.TechnologicalEquipment, AccessorManager.CreateTypeDescription<Оснащение>(
                (obj, context) => Оснащение.CreateInstance(obj as ITechnologicalEquipmentParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalInstruction, AccessorManager.CreateTypeDescription<Инструкция>(
				(obj, context) => Инструкция.CreateInstance(obj as ITechnologicalInstructionParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalWorker, AccessorManager.CreateTypeDescription<Исполнитель>(
				(obj, context) => Исполнитель.CreateInstance(obj as ITechnologicalWorkerParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalParameter, AccessorManager.CreateTypeDescription<Параметр>(
				(obj, context) => Параметр.CreateInstance(obj as ITechnologicalParameterParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.ProcessingMode, AccessorManager.CreateTypeDescription<Режим>(
				(obj, context) => Режим.CreateInstance(obj as IProcessingModeParametersProvider, context)));

			types.Add(TechnologicalDefaultSupportedType.TechnologicalElement, AccessorManager.CreateTypeDescription<ТехнологическийЭлемент>(
				(obj, context) => ТехнологическийЭлемент.CreateInstance(obj as ITechnologicalElementParametersProvider, context)));

            // PieceSelection produces ВыборЗаготовки, the same type the PieceSelectionAccessor
            // extension methods cast to.
            types.Add(TechnologicalDefaultSupportedType.PieceSelection, AccessorManager.CreateTypeDescription<ВыборЗаготовки>(
                (obj, context) => ВыборЗаготовки.CreateInstance(obj as IPieceSelectionParametersProvider, context)));

		}		
	}
}

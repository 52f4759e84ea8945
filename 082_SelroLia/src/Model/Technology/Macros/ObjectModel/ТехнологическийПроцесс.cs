/*
 * Wraps a technological process's parameter provider for macros, exposing its sketch, production
 * unit, operations, equipment, materials, instructions, produced parts, common process, elements
 * and parameters as wrapper objects. Wrappers are obtained through CreateInstance, which first
 * asks the macro context for an existing wrapper and builds a new one only when none comes back.
 * Conversions to and from the generic Объект go through CastTo and CastFrom. Creation methods call
 * OnChanging, create the child through the base class, wrap it, and then call OnCreated on the new
 * wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros;
using SelroLia.Model.Technology.Macros.ObjectModel;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	[TypeInfo(Language.RU, "Технологический процесс")]
	public class ТехнологическийПроцесс : TechnologicalProcessAccessor
	{
	#region Объект конструкторов

		/// <summary>
		/// Wraps an existing accessor; reached only through the private CreateInstance used by the
		/// explicit cast.
		/// </summary>
		private ТехнологическийПроцесс(ObjectAccessor source)
			: base(source)
		{
		}

		/// <summary>
		/// Builds a wrapper directly from a provider; reached only through the public
		/// CreateInstance.
		/// </summary>
		private ТехнологическийПроцесс(References.ParametersProvider.ITechnologicalProcessParametersProvider @object, MacroContext context)
			: base(@object, context) { }

	#endregion

	#region Функции и свойства

		#region Функции создания объектов

	#endregion

	#region Стандартные функции

			#region Создание объекта обертки

		/// <summary>
		/// Создает объект обертки с помощью параметров с проверкой значения параметра на null.
		/// </summary>
		public static ТехнологическийПроцесс CreateInstance(References.ParametersProvider.ITechnologicalProcessParametersProvider @object, MacroContext context)
		{
			// A null provider gives null, so navigation properties such as
			// ОбщийТехнологическийПроцесс return null when the provider has no value.
			if (@object == null)
			{
				return null;
			}
			// The provider is cast to ReferenceObject for the context lookup, and a new wrapper is
			// built only when the context returns null.
			return context.GetObjectFromContext<ТехнологическийПроцесс>((ReferenceObject)@object, null) ?? new ТехнологическийПроцесс(@object, context);
		}

			#endregion

			#region Приведение объекта

		/// <summary>
		/// Passed to CastTo as the factory; it uses the same lookup-then-construct order as the
		/// public overload.
		/// </summary>
		private static ТехнологическийПроцесс CreateInstance(ObjectAccessor source, MacroContext context)
		{
			return context.GetObjectFromContext<ТехнологическийПроцесс>(source) ?? new ТехнологическийПроцесс(source);
		}

		[Info(Language.RU)]
		public static explicit operator ТехнологическийПроцесс(Объект @object)
		{
			// Null stays null; otherwise the predicate accepts only objects that implement the
			// technological process provider interface.
			return @object != null
				? @object.CastTo(
					obj => obj is References.ParametersProvider.ITechnologicalProcessParametersProvider,
					CreateInstance)
				: null;
		}

		public static implicit operator Объект(ТехнологическийПроцесс @object)
		{
			// Null stays null; otherwise the wrapper is converted back using Объект.CreateInstance
			// as the factory.
			return @object != null ? @object.CastFrom(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance) : null;
		}

			#endregion

	#endregion

		[Info(Language.RU)]
		public Объект Эскиз { get { return Объект.CreateInstance((ReferenceObject)ParametersProvider.Sketch, Context); } }

		[Info(Language.RU, "Производственное подразделение")]
		public Объект ПроизводственноеПодразделение { get { return Объект.CreateInstance((ReferenceObject)ParametersProvider.ProductionUnit, Context); } }

		#region Параметры класса

		[Info(Language.RU)]
		public Операция[] Операции { get { return ParametersProvider.Operations.Select(o => Операция.CreateInstance(o, Context)).ToArray(); } }

		[Info(Language.RU)]
		public global::SelroLia.Model.Technology.Macros.ObjectModel.Оснащение[] Оснащение { get { return ParametersProvider.Equipments.Select(o => global::SelroLia.Model.Technology.Macros.ObjectModel.Оснащение.CreateInstance(o, Context)).ToArray(); } }

		[Info(Language.RU)]
		public Материал[] Материалы { get { return ParametersProvider.Materials.Select(o => Материал.CreateInstance(o, Context)).ToArray(); } }

		[Info(Language.RU)]
		public Инструкция[] Инструкции { get { return ParametersProvider.Instructions.Select(o => Инструкция.CreateInstance(o, Context)).ToArray(); } }

		[Info(Language.RU, "Изготавливаемые ДСЕ")]
		public Объекты ИзготавливаемыеДСЕ { get { return new Объекты((IEnumerable<ReferenceObject>)ParametersProvider.ProducedDSE, Context); } }

		[Info(Language.RU, "Общий технологический процесс")]
		public ТехнологическийПроцесс ОбщийТехнологическийПроцесс { get { return CreateInstance(ParametersProvider.CommonTechnologicalProcess, Context); } }

		[Info(Language.RU, "Технологические элементы")]
		public ТехнологическийЭлемент[] ТехнологическиеЭлементы { get { return ParametersProvider.TechnologicalElements.Select(o => ТехнологическийЭлемент.CreateInstance(o, Context)).ToArray(); } }

		[Info(Language.RU)]
		public Параметр[] Параметры { get { return ParametersProvider.Parameters.Select(o => global::SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(o, Context)).ToArray(); } }

		#endregion

	#region Методы класса

		[Info(Language.RU, "Создать параметр", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметр() { return СоздатьПараметр((Параметр)null); }

		/// <summary>
		/// Converts the argument with Параметр's explicit operator before delegating.
		/// </summary>
		public Параметр СоздатьПараметр(SelroLia.DOCs.Model.Macros.ObjectModel.Объект параметр) { return СоздатьПараметр((Параметр)параметр); }

		[Info(Language.RU, "Создать параметр (параметр)", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметр(Параметр параметр) { OnChanging(); Параметр e = global::SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(CreateParameter(параметр), Context); e.OnCreated(); return e;}

		[Info(Language.RU, "Создать операцию", EndsWithSemicolon = true)]
		public Операция СоздатьОперацию() { return СоздатьОперацию((Операция)null); }

		public Операция СоздатьОперацию(SelroLia.DOCs.Model.Macros.ObjectModel.Объект операция) { return СоздатьОперацию((Операция)операция); }

		[Info(Language.RU, "Создать операцию (операция)", EndsWithSemicolon = true)]
		public Операция СоздатьОперацию(Операция операция) { OnChanging(); Операция e = Операция.CreateInstance(CreateOperation(операция), Context); e.OnCreated(); return e;}
	#endregion
	#endregion
	}
}

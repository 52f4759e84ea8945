/*
 * Wraps a technological operation's parameters provider as a macro object, exposing its process,
 * sketch, child lists and production-unit links, and letting a macro add steps and equipment.
 * Instances come from CreateInstance, which first asks the MacroContext for an existing wrapper of
 * the same object and constructs a new one only when none is returned. Each getter reads
 * ParametersProvider on every call and wraps what it finds with the same Context, so this instance
 * stores no copies. Setters and create methods call OnChanging before changing the provider, and
 * create methods then call OnCreated on the new child.
 */
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using ObjectsCollection = SelroLia.DOCs.Model.Macros.ObjectModel.Объекты;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	/// <summary>
	/// Представляет операцию технологического процесса.
	/// </summary>
	[TypeInfo(Language.RU)]
	public class Операция : ObjectModel.TechnologicalOperationAccessor
	{
		#region Constructors
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="source">Не обрабатывается.</param>
		private Операция(ObjectAccessor source)
			: base(source)
			{
			}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="object">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		private Операция(SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalOperationParametersProvider @object, MacroContext context)
			: base(@object, context)
			{
			}

		/// <summary>
		/// Создает экземпляр объекта.
		/// </summary>
		/// <param name="object">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		/// <returns>Не обрабатывается.</returns>
		public static Операция CreateInstance(SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalOperationParametersProvider @object, MacroContext context)
		{
			// A null provider gives null rather than a wrapper around nothing.
			if (@object == null)
				return null;

			// The provider is cast to ReferenceObject so the context can be searched by it; a
			// wrapper it returns is reused instead of making a second one for the same object.
			Операция result = context.GetObjectFromContext<Операция>((ReferenceObject)@object, null);
			if (result != null)
				return result;

			return new Операция(@object, context);
		}

		/// <summary>
		/// Создает экземпляр объекта.
		/// </summary>
		/// <param name="source">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		/// <returns>Не обрабатывается.</returns>
		private static Операция CreateInstance(ObjectAccessor source, MacroContext context)
		{
			// This overload is the factory handed to CastTo by the explicit conversion, so its
			// lookup is by accessor rather than by reference object.
			Операция result = context.GetObjectFromContext<Операция>(source);
			if (result != null)
				return result;

			return new Операция(source);
		}
		#endregion
		#region Methods of access to parameters
		/// <inheritdoc/>
		[Info(Language.RU, "Технологический процесс")]
		public ТехнологическийПроцесс ТехнологическийПроцесс
		{
			// Nothing is cached here: each read asks the process type's CreateInstance again,
			// which may return a wrapper already held by the context.
			get { return ObjectModel.ТехнологическийПроцесс.CreateInstance(ParametersProvider.TechnologicalProcess, Context); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объект Эскиз
		{
			get { return SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance((ReferenceObject)ParametersProvider.Sketch, Context); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public ObjectModel.Переход[] Переходы
		{
			// The array is rebuilt on every read, so editing it does not change the provider's
			// steps; an empty Steps sequence gives an empty array.
			get { return ParametersProvider.Steps.Select(o => ObjectModel.Переход.CreateInstance(o, Context)).ToArray(); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public Оснащение[] Оснащение
		{
			get { return ParametersProvider.Equipments.Select(o => ObjectModel.Оснащение.CreateInstance(o, Context)).ToArray(); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public Материал[] Материалы
		{
			get { return ParametersProvider.Materials.Select(o => ObjectModel.Материал.CreateInstance(o, Context)).ToArray(); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public Инструкция[] Инструкции
		{
			get { return ParametersProvider.Instructions.Select(o => ObjectModel.Инструкция.CreateInstance(o, Context)).ToArray(); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public Исполнитель[] Исполнители
		{
			get { return ParametersProvider.Workers.Select(o => ObjectModel.Исполнитель.CreateInstance(o, Context)).ToArray(); }
		}

		/// <inheritdoc/>
		[Info(Language.RU, "Производственные подразделения")]
		public ObjectsCollection ПроизводственныеПодразделения
		{
			// A new collection object is built on each read over the provider's ProductionUnits,
			// with the same Context.
			get { return new ObjectsCollection(ParametersProvider.ProductionUnits, Context); }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объект Цех
		{
			get { return SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance(ParametersProvider.Shop, Context); }
			// OnChanging runs before the assignment; the value is converted to ReferenceObject and
			// then to ProductionUnit, so only objects that convert both ways can be assigned.
			set { OnChanging(); ParametersProvider.Shop = (ProductionUnit)(ReferenceObject)value; }
		}

		/// <inheritdoc/>
		[Info(Language.RU)]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объект Участок
		{
			get { return SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance(ParametersProvider.Area, Context); }
			// Same sequence as Цех, but for the Area link.
			set { OnChanging(); ParametersProvider.Area = (ProductionUnit)(ReferenceObject)value; }
		}

		/// <inheritdoc/>
		[Info(Language.RU, "Рабочее место")]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объект РабочееМесто
		{
			get { return SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance(ParametersProvider.Workplace, Context); }
			// Same sequence as Цех, but for the Workplace link.
			set { OnChanging(); ParametersProvider.Workplace = (ProductionUnit)(ReferenceObject)value; }
		}
		#endregion
		#region Methods of creating and working with children
		/// <inheritdoc/>
		[Info(Language.RU, "Создать переход", EndsWithSemicolon = true)]
		public Переход СоздатьПереход()
		{
			// Delegates with null to the Переход overload; what a null template means is left to
			// CreateStep.
			return СоздатьПереход(null);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		public Переход СоздатьПереход(SelroLia.DOCs.Model.Macros.ObjectModel.Объект переход)
		{
			// The general object goes through Переход's explicit conversion first, so the typed
			// overload does the actual work.
			return СоздатьПереход((Переход)переход);
		}

		/// <inheritdoc/>
		[Info(Language.RU, "Создать переход (переход)", EndsWithSemicolon = true)]
		public Переход СоздатьПереход(Переход переход)
		{
			// Order matters: OnChanging on this operation, then CreateStep makes the provider, it
			// is wrapped with this Context, and only then is OnCreated raised on the new step.
			OnChanging();
			var result = ObjectModel.Переход.CreateInstance(CreateStep(переход), Context);
			result.OnCreated();
			return result;
		}

		/// <inheritdoc/>
		[Info(Language.RU, "Создать оснащение (фильтр)", EndsWithSemicolon = true)]
		public Оснащение СоздатьОснащение(string фильтр)
		{
			OnChanging();
			// The filter text is passed unchanged to CreateEquipment, which produces the provider
			// that gets wrapped.
			var result = ObjectModel.Оснащение.CreateInstance(CreateEquipment(фильтр), Context);
			result.OnCreated();
			return result;
		}

		/// <inheritdoc/>
		[Info(Language.RU, "Создать оснащение (объект сто)", EndsWithSemicolon = true)]
		public Оснащение СоздатьОснащение(SelroLia.DOCs.Model.Macros.ObjectModel.Объект сто)
		{
			OnChanging();
			// Unlike the filter overload, the equipment is made from an existing object via
			// CreateEquipmentObject.
			var result = ObjectModel.Оснащение.CreateInstance(CreateEquipmentObject(сто), Context);
			result.OnCreated();
			return result;
		}
		#endregion
		#region Overriden conversion operators
		/// <inheritdoc/>
		[Info(Language.RU)]
		static public explicit operator Операция(SelroLia.DOCs.Model.Macros.ObjectModel.Объект @object)
		{
			// Casting to object forces a reference null check and bypasses any overloaded == on
			// Объект; CastTo gets a test that the underlying object implements
			// ITechnologicalOperationParametersProvider, plus the private CreateInstance as
			// factory.
			if ((object)@object != null)
				return @object.CastTo<Операция>(obj => { return (obj is SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalOperationParametersProvider); }, CreateInstance);
			return null;
		}

		/// <inheritdoc/>
		static public implicit operator SelroLia.DOCs.Model.Macros.ObjectModel.Объект(Операция @object)
		{
			// Converts back to the general type, using Объект.CreateInstance as the factory; a
			// null operation stays null.
			if ((object)@object != null)
				return @object.CastFrom<SelroLia.DOCs.Model.Macros.ObjectModel.Объект>(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance);
			return null;
		}
		#endregion
	}
}

namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
	using System.Collections.Generic;
	using SelroLia.DOCs.Model;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Macros.ObjectModel;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes.Attributes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
	using SelroLia.DOCs.Model.Permissions;
	using SelroLia.DOCs.Model.Recognition;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Categories;
	using SelroLia.DOCs.Model.References.Documents;
	using SelroLia.DOCs.Model.References.Files;
	using SelroLia.DOCs.Model.References.Fragments;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.Optimization;
	using SelroLia.DOCs.Model.References.PDM;
	using SelroLia.DOCs.Model.References.Sketches;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.References.UserTables;
	using SelroLia.DOCs.Model.References.Variants;
	using SelroLia.DOCs.Model.References.Works;
	using SelroLia.DOCs.Model.Search;

	/// <summary>
	/// Класс, расширяющий функциональность типа <see cref="Операция"/> дополнительными методами.
	/// </summary>
	internal static class TechnologicalOperationAccessorExtensions
	{
		/// <summary>
		/// Возвращает инструкции операции.
		/// </summary>
		/// <returns>Инструкции операции.</returns>
		public static IEnumerable<TechnologicalInstructionAccessor> GetInstructions(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			// Direct cast: the argument must convert to Операция. The collection is passed through
			// as the type exposes it, with no copy made here.
			return ((Операция)technologicalObject).Инструкции;
		}

		/// <summary>
		/// Возвращает исполнителей операции.
		/// </summary>
		/// <returns>Исполнители операции.</returns>
		public static IEnumerable<TechnologicalWorkerAccessor> GetWorkers(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Исполнители;
		}

		/// <summary>
		/// Возвращает материалы операции технологии.
		/// </summary>
		/// <returns>Материалы операции.</returns>
		public static IEnumerable<TechnologicalMaterialAccessor> GetMaterials(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Материалы;
		}

		/// <summary>
		/// Возвращает оснащение операции.
		/// </summary>
		/// <returns>Оснащение операции.</returns>
		public static IEnumerable<TechnologicalEquipmentAccessor> GetEquipments(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Оснащение;
		}

		/// <summary>
		/// Возвращает переходы операции.
		/// </summary>
		/// <returns>Переходы операции.</returns>
		public static IEnumerable<TechnologicalStepAccessor> GetSteps(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Переходы;
		}

		/// <summary>
		/// Возвращает производственные подразделения.
		/// </summary>
		/// <returns>Производственные подразделения.</returns>
		public static IEnumerable<ObjectAccessor> GetProductionUnits(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).ПроизводственныеПодразделения;
		}

		/// <summary>
		/// Возвращает место выполнения операции.
		/// </summary>
		/// <returns>Место выполнения операции.</returns>
		public static ObjectAccessor GetWorkplace(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			// The result is the raw property value. It may be null if the operation has no
			// workplace set.
			return ((Операция)technologicalObject).РабочееМесто;
		}

		/// <summary>
		/// Возвращает технологический процесс.
		/// </summary>
		/// <returns>Технологический процесс.</returns>
		public static ObjectAccessor GetTechnologicalProcess(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).ТехнологическийПроцесс;
		}

		/// <summary>
		/// Возвращает участок.
		/// </summary>
		/// <returns>Участок.</returns>
		public static ObjectAccessor GetArea(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Участок;
		}

		/// <summary>
		/// Возвращает цех.
		/// </summary>
		/// <returns>Цех.</returns>
		public static ObjectAccessor GetShop(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Цех;
		}

		/// <summary>
		/// Возвращает эскиз.
		/// </summary>
		/// <returns>Эскиз.</returns>
		public static ObjectAccessor GetSketch(this TechnologicalOperationAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Операция)technologicalObject).Эскиз;
		}

		/// <summary>
		/// Устанавливает место выполнения операции.
		/// </summary>
		/// <param name="value">Новое место выполнения операции.</param>
		public static void SetWorkplace(this TechnologicalOperationAccessor technologicalObject, ObjectAccessor value)
		{
			var context = AccessorManager.Culture;

			((Операция)technologicalObject).РабочееМесто = (value as SelroLia.DOCs.Model.Macros.ObjectModel.Объект);
		}

		/// <summary>
		/// Устанавливает участок.
		/// </summary>
		/// <param name="value">Новый участок.</param>
		public static void SetArea(this TechnologicalOperationAccessor technologicalObject, ObjectAccessor value)
		{
			var context = AccessorManager.Culture;

			((Операция)technologicalObject).Участок = (value as SelroLia.DOCs.Model.Macros.ObjectModel.Объект);
		}

		/// <summary>
		/// Устанавливает цех.
		/// </summary>
		/// <param name="value">Новый цех.</param>
		public static void SetShop(this TechnologicalOperationAccessor technologicalObject, ObjectAccessor value)
		{
			var context = AccessorManager.Culture;

			((Операция)technologicalObject).Цех = (value as SelroLia.DOCs.Model.Macros.ObjectModel.Объект);
		}

		/// <summary>
		/// Создаёт и возвращает переход по прототипу.
		/// </summary>
		/// <param name="prototype">Прототип перехода.</param>
		/// <returns>Созданный переход.</returns>
		public static TechnologicalStepAccessor CreateStep(this TechnologicalOperationAccessor technologicalObject, ObjectAccessor prototype)
		{
			var context = AccessorManager.Culture;

			// The prototype is converted with CastToRu first. A prototype that is neither a
			// Переход nor an Объект reaches СоздатьПереход as null.
			return ((Операция)technologicalObject).СоздатьПереход(TechnologicalStepAccessorExtensions.CastToRu(prototype));
		}

		/// <summary>
		/// Создаёт и возвращает оснащение, используя указанный фильтр для поиска подходящего объекта СТО.
		/// </summary>
		/// <param name="filter">Фильтр выбора объекта СТО.</param>
		/// <returns>Созданное оснащение.</returns>
		public static TechnologicalEquipmentAccessor CreateEquipment(this TechnologicalOperationAccessor technologicalObject, Filter filter)
		{
			var context = AccessorManager.Culture;

			// The owner is cast once and reused for the change mark, the equipment object and the
			// context of the new accessor.
			Операция self = (Операция)technologicalObject;
			// The operation is marked as changing before the equipment object is created under it,
			// so the new child belongs to an owner that is already being edited.
			self.OnChanging();

			// The new accessor shares the operation's context, so later access to it goes through
			// the same macro context as its owner.
			Оснащение created = Оснащение.CreateInstance(self.CreateEquipmentObject(filter), self.Context);
			// OnCreated runs only after the accessor is built, so it sees a complete object.
			created.OnCreated();
			
			return created;
		}

		/// <summary>
		/// Создаёт и возвращает оснащение, используя указанный объект СТО.
		/// </summary>
		/// <param name="stoEquipment">Объект СТО «Оснащения».</param>
		/// <returns>Созданное оснащение.</returns>
		public static TechnologicalEquipmentAccessor CreateEquipment(this TechnologicalOperationAccessor technologicalObject, ObjectAccessor stoEquipment)
		{
			var context = AccessorManager.Culture;

			Операция self = (Операция)technologicalObject;
			// Same order as the filter overload: mark the owner, create the object, then signal
			// creation.
			self.OnChanging();

			Оснащение created = Оснащение.CreateInstance(self.CreateEquipmentObject(stoEquipment), self.Context);
			created.OnCreated();

			return created;
		}

		/// <summary>
		/// Converts a script object to Операция. It accepts either an existing Операция or an
		/// Объект converted explicitly. Any other input, including null, yields null, not an
		/// exception.
		/// </summary>
		public static Операция CastToRu(SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject)
		{
			// The direct type match is tried first, so an object that is already an Операция is
			// returned as is, without conversion.
			var operation = referenceObject as Операция;
			if (operation != null)
				return operation;

			// An Объект is converted explicitly. That conversion may throw if the object does not
			// describe an operation.
			var transformedObject = referenceObject as SelroLia.DOCs.Model.Macros.ObjectModel.Объект;
			if (transformedObject != null)
				return (Операция)transformedObject;

			return null;
		}
	}
}

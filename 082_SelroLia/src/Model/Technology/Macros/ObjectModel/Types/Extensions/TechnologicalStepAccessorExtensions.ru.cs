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
	/// Класс, расширяющий функциональность типа <see cref="Переход"/> дополнительными методами.
	/// </summary>
	internal static class TechnologicalStepAccessorExtensions
	{
		/// <summary>
		/// Возвращает инструкции.
		/// </summary>
		/// <returns>Инструкции.</returns>
		public static IEnumerable<TechnologicalInstructionAccessor> GetInstructions(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Инструкции;
		}

		/// <summary>
		/// Возвращает материалы.
		/// </summary>
		/// <returns>Материалы.</returns>
		public static IEnumerable<TechnologicalMaterialAccessor> GetMaterials(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Материалы;
		}

		/// <summary>
		/// Возвращает операцию.
		/// </summary>
		/// <returns>Операция.</returns>
		public static ObjectAccessor GetTechnologicalOperation(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Операция;
		}

		/// <summary>
		/// Возвращает оснащение.
		/// </summary>
		/// <returns>Оснащение.</returns>
		public static IEnumerable<TechnologicalEquipmentAccessor> GetEquipments(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Оснащение;
		}

		/// <summary>
		/// Возвращает параметры.
		/// </summary>
		/// <returns> Параметры.</returns>
		public static IEnumerable<TechnologicalParameterAccessor> GetParameters(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Параметры;
		}

		/// <summary>
		/// Возвращает режимы.
		/// </summary>
		/// <returns>Режимы.</returns>
		public static IEnumerable<ProcessingModeAccessor> GetProcessingModes(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Режимы;
		}

		/// <summary>
		/// Возвращает эскиз.
		/// </summary>
		/// <returns>Эскиз.</returns>
		public static ObjectAccessor GetSketch(this TechnologicalStepAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((Переход)technologicalObject).Эскиз;
		}

		/// <summary>
		/// Создаёт и возвращает оснащение, используя указанный фильтр для поиска подходящего объекта СТО.
		/// </summary>
		/// <param name="filter">Фильтр выбора объекта СТО.</param>
		/// <returns>Созданное оснащение.</returns>
		public static TechnologicalEquipmentAccessor CreateEquipment(this TechnologicalStepAccessor technologicalObject, Filter filter)
		{
			var context = AccessorManager.Culture;

			// The step is cast once and reused for the change mark, the equipment object and the
			// context of the new accessor.
			Переход self = (Переход)technologicalObject;
			// The step is marked as changing before the child equipment is created, in the same
			// order as for operations.
			self.OnChanging();

			Оснащение created = Оснащение.CreateInstance(self.CreateEquipmentObject(filter), self.Context);
			created.OnCreated();
			
			return created;
		}

		/// <summary>
		/// Создаёт и возвращает оснащение, используя указанный объект СТО.
		/// </summary>
		/// <param name="stoEquipment">Объект СТО «Оснащения».</param>
		/// <returns>Созданное оснащение.</returns>
		public static TechnologicalEquipmentAccessor CreateEquipment(this TechnologicalStepAccessor technologicalObject, ObjectAccessor stoEquipment)
		{
			var context = AccessorManager.Culture;

			Переход self = (Переход)technologicalObject;
			self.OnChanging();

			// The new accessor is built in the step's context, then OnCreated is signalled on it.
			Оснащение created = Оснащение.CreateInstance(self.CreateEquipmentObject(stoEquipment), self.Context);
			created.OnCreated();

			return created;
		}

		/// <summary>
		/// Создаёт и возвращает параметр по прототипу.
		/// </summary>
		/// <param name="prototype">Прототип параметра.</param>
		/// <returns>Созданный параметр.</returns>
		public static TechnologicalParameterAccessor CreateParameter(this TechnologicalStepAccessor technologicalObject, ObjectAccessor prototype)
		{
			var context = AccessorManager.Culture;

			// An unsuitable prototype reaches СоздатьПараметр as null.
			return ((Переход)technologicalObject).СоздатьПараметр(TechnologicalParameterAccessorExtensions.CastToRu(prototype));
		}

		/// <summary>
		/// Создаёт и возвращает режим обработки по имени.
		/// </summary>
		/// <param name="processingModeName">Имя режима обработки.</param>
		/// <returns>Созданный режим обработки.</returns>
		public static ProcessingModeAccessor CreateProcessingMode(this TechnologicalStepAccessor technologicalObject, string processingModeName)
		{
			var context = AccessorManager.Culture;

			// The name is passed through unchecked. Null or empty names are left to СоздатьРежим.
			return ((Переход)technologicalObject).СоздатьРежим(processingModeName);
		}

		/// <summary>
		/// Converts a script object to Переход. A Переход is returned as is and an Объект is
		/// converted explicitly. Anything else, including null, yields null.
		/// </summary>
		public static Переход CastToRu(SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject)
		{
			var step = referenceObject as Переход;
			if (step != null)
				return step;

			var transformedObject = referenceObject as SelroLia.DOCs.Model.Macros.ObjectModel.Объект;
			if (transformedObject != null)
				return (Переход)transformedObject;

			return null;
		}
	}
}

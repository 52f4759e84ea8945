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
	/// Класс, расширяющий функциональность типа <see cref="ТехнологическийПроцесс"/> дополнительными методами.
	/// </summary>
	internal static class TechnologicalProcessAccessorExtensions
	{
		/// <summary>
		/// Возвращает изготавливаемые ДСЕ.
		/// </summary>
		/// <returns>Изготавливаемые ДСЕ.</returns>
		public static IEnumerable<ObjectAccessor> GetProducedDSE(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).ИзготавливаемыеДСЕ;
		}

		/// <summary>
		/// Возвращает инструкции технологического процесса.
		/// </summary>
		/// <returns>Инструкции технологического процесса.</returns>
		public static IEnumerable<TechnologicalInstructionAccessor> GetInstructions(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Инструкции;
		}

		/// <summary>
		/// Возвращает материалы технологического процесса.
		/// </summary>
		/// <returns>Материалы технологического процесса.</returns>
		public static IEnumerable<TechnologicalMaterialAccessor> GetMaterials(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Материалы;
		}

		/// <summary>
		/// Возвращает операции технологического процесса.
		/// </summary>
		/// <returns>Операции технологического процесса.</returns>
		public static IEnumerable<TechnologicalOperationAccessor> GetOperations(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Операции;
		}

		/// <summary>
		/// Возвращает оснащение технологического процесса.
		/// </summary>
		/// <returns>Оснащение технологического процесса.</returns>
		public static IEnumerable<TechnologicalEquipmentAccessor> GetEquipments(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Оснащение;
		}

		/// <summary>
		/// Возвращает производственное подразделение технологического процесса.
		/// </summary>
		/// <returns>Производственное подразделение технологического процесса.</returns>
		public static ObjectAccessor GetProductionUnit(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).ПроизводственноеПодразделение;
		}

		/// <summary>
		/// Возвращает эскиз технологического процесса.
		/// </summary>
		/// <returns>Эскиз технологического процесса.</returns>
		public static ObjectAccessor GetSketch(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Эскиз;
		}

		/// <summary>
		/// Возвращает параметры технологического процесса.
		/// </summary>
		/// <returns>Параметры технологического процесса.</returns>
		public static IEnumerable<TechnologicalParameterAccessor> GetParameters(this TechnologicalProcessAccessor technologicalObject)
		{
			var context = AccessorManager.Culture;

			return ((ТехнологическийПроцесс)technologicalObject).Параметры;
		}

		/// <summary>
		/// Создаёт и возвращает операцию по прототипу.
		/// </summary>
		/// <param name="prototype">Прототип операции.</param>
		/// <returns>Созданная операция.</returns>
		public static TechnologicalOperationAccessor CreateOperation(this TechnologicalProcessAccessor technologicalObject, ObjectAccessor prototype)
		{
			var context = AccessorManager.Culture;

			// The prototype goes through the operation's CastToRu. An unsuitable prototype is
			// passed on as null rather than rejected here.
			return ((ТехнологическийПроцесс)technologicalObject).СоздатьОперацию(TechnologicalOperationAccessorExtensions.CastToRu(prototype));
		}

		/// <summary>
		/// Создаёт и возвращает параметр по прототипу.
		/// </summary>
		/// <param name="prototype">Прототип параметра.</param>
		/// <returns>Созданный параметр.</returns>
		public static TechnologicalParameterAccessor CreateParameter(this TechnologicalProcessAccessor technologicalObject, ObjectAccessor prototype)
		{
			var context = AccessorManager.Culture;

			// The prototype is converted with the parameter CastToRu. The same null rule applies
			// to an unsuitable prototype.
			return ((ТехнологическийПроцесс)technologicalObject).СоздатьПараметр(TechnologicalParameterAccessorExtensions.CastToRu(prototype));
		}
	}
}

using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	/// <summary>
	/// Maps macro action names to operation properties; several reads return linked objects such as
	/// steps, workers, workshop or sketch.
	/// </summary>
	internal static class TechnologicalOperationPropertyManager
	{
		/// <summary>
		/// indexName is used only by the Step action, to pick one step by its Order.
		/// </summary>
		public static Boolean GetPropertyValue(String actionString, TechnologicalOperationAccessor referenceObject, out Object result, String linkName, String indexName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));
			// Shared object actions are checked first and take priority over operation actions
			// with the same name.
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalOperationActionType actionType))
				return false;
			result = GetPropertyValue(actionType, referenceObject, indexName);

			return true;
		}

		private static Object GetPropertyValue(TechnologicalOperationActionType actionType, TechnologicalOperationAccessor referenceObject, String indexName)
		{
			switch (actionType)
			{
				// Версия указанной технологической операции.
				case TechnologicalOperationActionType.Version:
					return referenceObject.ParametersProvider.Version;

				// Получить технологические инструкции указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Instructions:
                    return referenceObject.GetInstructions();

				// Получить технологических исполнителей указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Workers:
                    return referenceObject.GetWorkers();

				// Код указанной технологической операции.
				case TechnologicalOperationActionType.Code:
					return referenceObject.ParametersProvider.Code;
				
				// Общеклассификационная характеристика.
				case TechnologicalOperationActionType.Koid:
					return referenceObject.ParametersProvider.Koid;

				// Получить технологические материалы указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Materials:
                    return referenceObject.GetMaterials();

				// Наименование указанной технологической операции.
				case TechnologicalOperationActionType.Name:
					return referenceObject.ParametersProvider.Name;

				// Обозначение указанной технологической операции.
				case TechnologicalOperationActionType.Order:
					// Order holds the operation's designation as a string, not a numeric position.
					return referenceObject.ParametersProvider.Order;

				// Получить технологическое оснащение указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Equipments:
                    return referenceObject.GetEquipments();

				// Получить переходы указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Steps:
                    return referenceObject.GetSteps();

				// Получить указанный переход указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Step:
					// Matches the step whose Order equals indexName exactly and returns the first
					// one; null when none matches, for example when indexName is null and every
					// step has an Order.
					return referenceObject.GetSteps().FirstOrDefault(p => p.ParametersProvider.Order == indexName);

				// Управляющая программа указанной технологической операции.
				case TechnologicalOperationActionType.NCProgram:
					return referenceObject.ParametersProvider.NCProgram;

				// Получить производственные подразделения указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.ProductionUnits:
                    return referenceObject.GetProductionUnits();

                // Получить рабочее место указанной технологической операции из технологического справочника.
                case TechnologicalOperationActionType.Workplace:
					return referenceObject.GetWorkplace();

				// Получить технологический процесс указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.TechnologicalProcess:
					return referenceObject.GetTechnologicalProcess();

				// Подготовительно-заключительное время указанной технологической операции.
				case TechnologicalOperationActionType.PrepTime:
					return referenceObject.ParametersProvider.PrepTime;

				// Штучное время указанной технологической операции.
				case TechnologicalOperationActionType.PieceTime:
					return referenceObject.ParametersProvider.PieceTime;

				// Получить участок указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Area:
					return referenceObject.GetArea();

				// Получить цех указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Shop:
					return referenceObject.GetShop();

				// Получить эскиз указанной технологической операции из технологического справочника.
				case TechnologicalOperationActionType.Sketch:
					return referenceObject.GetSketch();

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}

		/// <summary>
		/// Sets one value on all given operations; the action name is parsed once, before the loop.
		/// </summary>
		public static Boolean SetPropertyValue(String actionString, System.Collections.Generic.IEnumerable<TechnologicalOperationAccessor> objects, Object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalOperationActionType actionType))
				return false;
			// A failing write stops the loop and leaves the operations already handled changed.
			foreach (var referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		private static void SetPropertyValue(TechnologicalOperationActionType actionType, TechnologicalOperationAccessor referenceObject, Object value)
		{
			// Collection actions such as Steps, Materials or Sketch are read-only and fall through
			// to NotSupportedException.
			switch (actionType)
			{
				// Версия указанной технологической операции.
				case TechnologicalOperationActionType.Version:
					referenceObject.ParametersProvider.Version = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Код указанной технологической операции.
				case TechnologicalOperationActionType.Code:
					referenceObject.ParametersProvider.Code = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Общеклассификационная характеристика указанной технологической операции.
				case TechnologicalOperationActionType.Koid:
					// Koid is converted to Int32 on write.
					referenceObject.ParametersProvider.Koid = TypeHelper.Convert<Int32>(value);
					break;

				// Наименование указанной технологической операции.
				case TechnologicalOperationActionType.Name:
					referenceObject.ParametersProvider.Name = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Обозначение указанной технологической операции.
				case TechnologicalOperationActionType.Order:
					referenceObject.ParametersProvider.Order = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Управляющая программа указанной технологической операции.
				case TechnologicalOperationActionType.NCProgram:
					referenceObject.ParametersProvider.NCProgram = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

                //Задать рабочее место указанной технологической операции в технологическом справочнике.
                case TechnologicalOperationActionType.Workplace:
					// A value that is not an ObjectAccessor reaches SetWorkplace as null.
					referenceObject.SetWorkplace(value as SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor);
					break;

				// Подготовительно-заключительное время указанной технологической операции.
				case TechnologicalOperationActionType.PrepTime:
					referenceObject.ParametersProvider.PrepTime = TypeHelper.Convert<Double>(value);
					break;

				// Штучное время указанной технологической операции.
				case TechnologicalOperationActionType.PieceTime:
					referenceObject.ParametersProvider.PieceTime = TypeHelper.Convert<Double>(value);
					break;

				//Задать участок указанной технологической операции в технологическом справочнике.
				case TechnologicalOperationActionType.Area:
					// A value that is not an ObjectAccessor reaches SetArea as null.
					referenceObject.SetArea(value as SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor);
					break;

				//Задать цех указанной технологической операции в технологическом справочнике.
				case TechnologicalOperationActionType.Shop:
					referenceObject.SetShop(value as SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor);
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

/*
 * Reads and writes named properties of technological worker accessors for flowchart activities.
 * The shared ObjectPropertyManager gets the first attempt at each action name. A name it declines
 * is parsed as a TechnologicalWorkerActionType and dispatched to a private switch, and false means
 * neither stage recognised it. Apart from Profession, which comes from an accessor extension,
 * every action maps directly to a ParametersProvider value.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	internal static class TechnologicalWorkerPropertyManager
	{
		/// <summary>
		/// There is no indexName parameter because no worker action looks up an item by key. A null
		/// accessor throws ArgumentNullException before either stage runs.
		/// </summary>
		public static bool GetPropertyValue(string actionString, TechnologicalWorkerAccessor referenceObject, out object result, string linkName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Numeric strings parse too; a number outside the defined actions reaches the default
			// branch and throws instead of returning false.
			if (!Enum.TryParse(actionString, out TechnologicalWorkerActionType actionType))
				return false;

			result = GetPropertyValue(actionType, referenceObject);
			return true;
		}

		private static object GetPropertyValue(TechnologicalWorkerActionType actionType, TechnologicalWorkerAccessor referenceObject)
		{
			object result;
			switch (actionType)
			{
				case TechnologicalWorkerActionType.UnitRationing:
					result = referenceObject.ParametersProvider.UnitRationing;
					break;

				case TechnologicalWorkerActionType.NumberOfWorkers:
					result = referenceObject.ParametersProvider.NumberOfWorkers;
					break;

				case TechnologicalWorkerActionType.PieceTimeRatio:
					result = referenceObject.ParametersProvider.PieceTimeRatio;
					break;

				case TechnologicalWorkerActionType.Profession:
					// Profession is the only read that goes through an extension method rather
					// than ParametersProvider, and the only read without a matching write.
					result = referenceObject.GetProfession();
					break;

				case TechnologicalWorkerActionType.CategoryOfWorker:
					result = referenceObject.ParametersProvider.CategoryOfWorker;
					break;

				case TechnologicalWorkerActionType.Mechanization:
					result = referenceObject.ParametersProvider.Mechanization;
					break;

				case TechnologicalWorkerActionType.PrepTime:
					result = referenceObject.ParametersProvider.PrepTime;
					break;

				case TechnologicalWorkerActionType.PieceTime:
					result = referenceObject.ParametersProvider.PieceTime;
					break;

				case TechnologicalWorkerActionType.LabourConditions:
					result = referenceObject.ParametersProvider.LabourConditions;
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}

		/// <summary>
		/// The same value goes to each object in order. An empty sequence returns true without
		/// running the switch, while a non-empty one with Profession throws on its first object.
		/// Any exception leaves the earlier objects already updated.
		/// </summary>
		public static bool SetPropertyValue(string actionString, IEnumerable<TechnologicalWorkerAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			if (!Enum.TryParse(actionString, out TechnologicalWorkerActionType actionType))
				return false;

			foreach (TechnologicalWorkerAccessor referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		/// <summary>
		/// UnitRationing, NumberOfWorkers and CategoryOfWorker are converted to int;
		/// PieceTimeRatio, Mechanization and the two time fields are converted to double.
		/// </summary>
		private static void SetPropertyValue(TechnologicalWorkerActionType actionType, TechnologicalWorkerAccessor referenceObject, object value)
		{
			switch (actionType)
			{
				case TechnologicalWorkerActionType.UnitRationing:
					referenceObject.ParametersProvider.UnitRationing = TypeHelper.Convert<int>(value);
					break;

				case TechnologicalWorkerActionType.NumberOfWorkers:
					referenceObject.ParametersProvider.NumberOfWorkers = TypeHelper.Convert<int>(value);
					break;

				case TechnologicalWorkerActionType.PieceTimeRatio:
					referenceObject.ParametersProvider.PieceTimeRatio = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalWorkerActionType.CategoryOfWorker:
					referenceObject.ParametersProvider.CategoryOfWorker = TypeHelper.Convert<int>(value);
					break;

				case TechnologicalWorkerActionType.Mechanization:
					referenceObject.ParametersProvider.Mechanization = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalWorkerActionType.PrepTime:
					referenceObject.ParametersProvider.PrepTime = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalWorkerActionType.PieceTime:
					referenceObject.ParametersProvider.PieceTime = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalWorkerActionType.LabourConditions:
					// LabourConditions is the only string field; a null conversion becomes an
					// empty string, so it is never set to null.
					referenceObject.ParametersProvider.LabourConditions = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

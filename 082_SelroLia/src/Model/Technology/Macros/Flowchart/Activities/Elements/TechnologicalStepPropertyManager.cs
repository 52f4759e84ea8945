/*
 * Reads and writes named properties of technological step accessors for flowchart activities,
 * using the same two-stage lookup as the process manager. ObjectPropertyManager gets the first
 * chance at each action name. A name it declines is parsed as a TechnologicalStepActionType and
 * dispatched to a private switch. False means neither stage knows the name. Reads cover scalar
 * parameters, the step's operation and child collections, while writes cover five scalars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	internal static class TechnologicalStepPropertyManager
	{
		/// <summary>
		/// Throws on a null accessor; linkName is used only by the shared manager and indexName
		/// only by the Parameter lookup.
		/// </summary>
		public static bool GetPropertyValue(string actionString, TechnologicalStepAccessor referenceObject, out object result, string linkName, string indexName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Numeric text such as "42" also parses, and an undefined value then throws
			// NotSupportedException in the switch instead of returning false.
			if (!Enum.TryParse(actionString, out TechnologicalStepActionType actionType))
				return false;

			result = GetPropertyValue(actionType, referenceObject, indexName);
			return true;
		}

		private static object GetPropertyValue(TechnologicalStepActionType actionType, TechnologicalStepAccessor referenceObject, string indexName)
		{
			object result;
			switch (actionType)
			{
				case TechnologicalStepActionType.Version:
					result = referenceObject.ParametersProvider.Version;
					break;

				case TechnologicalStepActionType.Instructions:
					result = referenceObject.GetInstructions();
					break;

				case TechnologicalStepActionType.Materials:
					result = referenceObject.GetMaterials();
					break;

				case TechnologicalStepActionType.Order:
					result = referenceObject.ParametersProvider.Order;
					break;

				// Unlike the process manager, Operation takes no index here: it returns the single
				// result of GetTechnologicalOperation and ignores indexName.
				case TechnologicalStepActionType.Operation:
					result = referenceObject.GetTechnologicalOperation();
					break;

				case TechnologicalStepActionType.Equipments:
					result = referenceObject.GetEquipments();
					break;

				case TechnologicalStepActionType.Parameters:
					result = referenceObject.GetParameters();
					break;

				case TechnologicalStepActionType.Parameter:
					// Returns the first parameter whose Name equals indexName, or null when none
					// does.
					result = referenceObject.GetParameters().FirstOrDefault(p => p.ParametersProvider.Name == indexName);
					break;

				case TechnologicalStepActionType.ProcessingModes:
					result = referenceObject.GetProcessingModes();
					break;

				case TechnologicalStepActionType.AdditionalTime:
					result = referenceObject.ParametersProvider.AdditionalTime;
					break;

				case TechnologicalStepActionType.Text:
					result = referenceObject.ParametersProvider.Text;
					break;

				case TechnologicalStepActionType.TextTemplate:
					result = referenceObject.ParametersProvider.TextTemplate;
					break;

				case TechnologicalStepActionType.BaseTime:
					result = referenceObject.ParametersProvider.BaseTime;
					break;

				case TechnologicalStepActionType.Sketch:
					result = referenceObject.GetSketch();
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}

		/// <summary>
		/// Every object receives the same value in enumeration order. An empty sequence returns
		/// true even for a read-only action; otherwise a read-only action throws on the first
		/// object.
		/// </summary>
		public static bool SetPropertyValue(string actionString, IEnumerable<TechnologicalStepAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			if (!Enum.TryParse(actionString, out TechnologicalStepActionType actionType))
				return false;

			foreach (TechnologicalStepAccessor referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		/// <summary>
		/// Text is readable but not writable, and only TextTemplate can be set. Collection actions
		/// also reach default and throw.
		/// </summary>
		private static void SetPropertyValue(TechnologicalStepActionType actionType, TechnologicalStepAccessor referenceObject, object value)
		{
			switch (actionType)
			{
				case TechnologicalStepActionType.Version:
					referenceObject.ParametersProvider.Version = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalStepActionType.Order:
					// Order is stored as text, with a null conversion stored as an empty string.
					referenceObject.ParametersProvider.Order = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalStepActionType.AdditionalTime:
					referenceObject.ParametersProvider.AdditionalTime = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalStepActionType.BaseTime:
					referenceObject.ParametersProvider.BaseTime = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalStepActionType.TextTemplate:
					referenceObject.ParametersProvider.TextTemplate = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

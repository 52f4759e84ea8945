/*
 * Static helper that reads and writes properties of processing-mode accessors by action name. It
 * tries ObjectPropertyManager first and then ProcessingModeActionType. Reads cover the unit, plus
 * the value and name through ParametersProvider. Writes cover the unit and the value and are
 * applied to each accessor in the sequence. Unknown names make the public methods return false. A
 * parsed action that is not supported throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	/// <summary>
	/// Управляет свойствами режима обработки.
	/// </summary>
	static class ProcessingModePropertyManager
	{
		/// <inheritdoc cref="TechnologicalObjectPropertyManager.GetPropertyValue(string, ProcessingModeAccessor, out object, string)" />
		public static bool GetPropertyValue(string actionString, ProcessingModeAccessor referenceObject, out object result, string linkName)
		{
			// Reads require an accessor; the write path does not check its sequence.
			if (referenceObject is null)
			{
				throw new ArgumentNullException("referenceObject");
			}

			// Common properties take priority over the mode-specific ones.
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
			{
				return true;
			}

			// On false, result keeps the value ObjectPropertyManager assigned.
			if (!Enum.TryParse<ProcessingModeActionType>(actionString, out var actionType))
			{
				return false;
			}

			result = GetPropertyValue(actionType, referenceObject);
			return true;
		}

		/// <inheritdoc cref="ObjectPropertyManager.GetPropertyValue(ProcessingModeActionType, ObjectAccessor, string)" />
		private static object GetPropertyValue(ProcessingModeActionType actionType, ProcessingModeAccessor referenceObject)
		{
			object result;

			switch (actionType)
			{
				case ProcessingModeActionType.Unit:
					// The unit comes from an extension method on the accessor rather than from
					// ParametersProvider.
					result = referenceObject.GetUnit();

					break;

				case ProcessingModeActionType.Value:
					result = referenceObject.ParametersProvider.Value;
					break;

				case ProcessingModeActionType.Name:
					result = referenceObject.ParametersProvider.Name;
					break;

				default:
					// Reached by an integer string that parsed to an undefined member.
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}

		/// <inheritdoc cref="TechnologicalObjectPropertyManager.SetPropertyValue(string, IEnumerable{ProcessingModeAccessor}, object)" />	
		public static bool SetPropertyValue(string actionString, IEnumerable<ProcessingModeAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
			{
				return true;
			}

			if (!Enum.TryParse<ProcessingModeActionType>(actionString, out var actionType))
			{
				return false;
			}

			// Each accessor is updated in turn; an empty sequence returns true with no change.
			foreach (var technologicalProcessAccessor in objects)
			{
				SetPropertyValue(actionType, technologicalProcessAccessor, value);
			}

			return true;
		}

		/// <inheritdoc cref="ObjectPropertyManager.SetPropertyValue(ProcessingModeActionType, ObjectAccessor, object)" />
		private static void SetPropertyValue(ProcessingModeActionType actionType, ProcessingModeAccessor referenceObject, object value)
		{
			switch (actionType)
			{
				case ProcessingModeActionType.Unit:
					// The raw value is passed to SetUnit without conversion.
					referenceObject.SetUnit(value);
					break;

				case ProcessingModeActionType.Value:
					// A null conversion result is stored as an empty string, so Value is not set
					// to null.
					referenceObject.ParametersProvider.Value = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				default:
					// Name can be read but not written, so setting it ends here.
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

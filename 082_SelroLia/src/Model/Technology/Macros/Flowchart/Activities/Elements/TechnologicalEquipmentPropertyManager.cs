/*
 * Static helper that reads and writes properties of equipment (Оснащение) accessors by action
 * name. It tries ObjectPropertyManager first and then TechnologicalEquipmentActionType. Reads
 * cover amount, name and catalogue equipment class. Writes cover amount and name and are applied
 * to each accessor in the sequence. The public methods return false when neither source recognises
 * the name. A parsed action the private overloads do not handle throws NotSupportedException.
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
	/// Управляет свойствами объекта технологии Оснащение.
	/// </summary>
	static class TechnologicalEquipmentPropertyManager
	{
		/// <inheritdoc cref="TechnologicalObjectPropertyManager.GetPropertyValue(string, TechnologicalEquipmentAccessor, out object, string)" />
		public static bool GetPropertyValue(string actionString, TechnologicalEquipmentAccessor referenceObject, out object result, string linkName)
		{
			// Reads require an accessor; the write path does not check its sequence.
			if (referenceObject is null)
			{
				throw new ArgumentNullException("referenceObject");
			}

			// Common properties take priority over the equipment-specific ones.
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
			{
				return true;
			}

			// On false, result keeps the value ObjectPropertyManager assigned.
			if (!Enum.TryParse<TechnologicalEquipmentActionType>(actionString, out var actionType))
			{
				return false;
			}

			result = GetPropertyValue(actionType, referenceObject);
			return true;
		}

		/// <inheritdoc cref="ObjectPropertyManager.GetPropertyValue(TechnologicalEquipmentActionType, ObjectAccessor, string)" />
		private static object GetPropertyValue(TechnologicalEquipmentActionType actionType, TechnologicalEquipmentAccessor referenceObject)
		{
			object result;
			
			switch (actionType)
			{
				case TechnologicalEquipmentActionType.Amount:
					result = referenceObject.ParametersProvider.Amount;
					break;

				case TechnologicalEquipmentActionType.Name:
					result = referenceObject.ParametersProvider.Name;
					break;

				case TechnologicalEquipmentActionType.CatalogueEquipmentClass:
					// The catalogue class comes from an extension method rather than from
					// ParametersProvider.
					result = referenceObject.GetCatalogueEquipmentClass();
					break;

				default:
					// Reached by an integer string that parsed to an undefined member.
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}

		/// <inheritdoc cref="TechnologicalObjectPropertyManager.SetPropertyValue(string, IEnumerable{TechnologicalEquipmentAccessor}, object)" />	
		public static bool SetPropertyValue(string actionString, IEnumerable<TechnologicalEquipmentAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
			{
				return true;
			}

			if (!Enum.TryParse<TechnologicalEquipmentActionType>(actionString, out var actionType))
			{
				return false;
			}

			// Each accessor is updated in turn, so an exception leaves earlier ones changed. An
			// empty sequence returns true.
			foreach (var technologicalProcessAccessor in objects)
			{
				SetPropertyValue(actionType, technologicalProcessAccessor, value);
			}

			return true;
		}

		/// <inheritdoc cref="ObjectPropertyManager.SetPropertyValue(TechnologicalEquipmentActionType, ObjectAccessor, object)" />
		private static void SetPropertyValue(TechnologicalEquipmentActionType actionType, TechnologicalEquipmentAccessor referenceObject, object value)
		{
			switch (actionType)
			{								
				case TechnologicalEquipmentActionType.Amount:
					// The amount is converted to double, with no null fallback like the one Name
					// has.
					referenceObject.ParametersProvider.Amount = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalEquipmentActionType.Name:					
					// A null conversion result is stored as an empty string, so Name is not set to
					// null.
					referenceObject.ParametersProvider.Name = TypeHelper.Convert<string>(value) ?? string.Empty;					
					break;

				default:
					// CatalogueEquipmentClass can be read but not written, so setting it ends
					// here.
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

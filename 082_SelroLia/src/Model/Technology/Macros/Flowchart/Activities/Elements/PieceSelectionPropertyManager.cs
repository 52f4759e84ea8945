/*
 * Static helper that reads and writes properties of piece-selection accessors by action name. Each
 * public method first delegates to ObjectPropertyManager for common properties. If that does not
 * handle the name, it parses the name as PieceSelectionActionType and dispatches to a private
 * overload. It returns false only when neither recognises the name. Reads cover the sketch, the
 * drawing and both parameter lists, with single-parameter lookup by indexName. Writes cover only
 * the piece drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	/// <summary>
	/// Управляет свойствами заготовки.
	/// </summary>
	static class PieceSelectionPropertyManager
    {
		/// <inheritdoc cref="TechnologicalObjectPropertyManager.GetPropertyValue(string, PieceSelectionAccessor, out object, string)" />		
		/// <param name="indexName">Значение индекса.</param>		
		public static bool GetPropertyValue(string actionString, PieceSelectionAccessor referenceObject, out object result, string linkName, string indexName)
		{
			// Reads require an accessor; the write path has no matching check.
			if (referenceObject is null)
			{
				throw new ArgumentNullException("referenceObject");
			}
						
			// Common properties take priority, so the enum path is never tried for a name
			// ObjectPropertyManager handles.
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
			{
				return true;
			}
		
			// On false, result keeps whatever ObjectPropertyManager assigned to it.
			if (!Enum.TryParse<PieceSelectionActionType>(actionString, out var actionType))
			{
				return false;
			}

			result = GetPropertyValue(actionType, referenceObject, indexName);
			return true;
		}
		
		/// <inheritdoc cref="ObjectPropertyManager.GetPropertyValue(PieceSelectionActionType, ObjectAccessor, string)" />
		/// <param name="indexName">Значение индекса.</param>
		private static object GetPropertyValue(PieceSelectionActionType actionType, PieceSelectionAccessor referenceObject, string indexName)
		{
			object result;

			switch (actionType)
			{
				case PieceSelectionActionType.Sketch:
					result = referenceObject.GetSketch();
					break;

				case PieceSelectionActionType.PieceDrawing:				
					result = referenceObject.GetPieceDrawing();
					break;

				case PieceSelectionActionType.Parameters:					
					result = referenceObject.GetParameters();
					break;

				case PieceSelectionActionType.Parameter:
					// Picks the first parameter whose provider name equals indexName by ordinal,
					// case-sensitive comparison. The result is null when none matches.
					result = referenceObject.GetParameters().FirstOrDefault(p => p.ParametersProvider.Name == indexName);
					break;

				case PieceSelectionActionType.PieceParameters:					
					result = referenceObject.GetPieceParameters();
					break;

				case PieceSelectionActionType.PieceParameter:
					// Same lookup as for Parameter, but over the piece parameter list.
					result = referenceObject.GetPieceParameters().FirstOrDefault(p => p.ParametersProvider.Name == indexName);
					break;

				default:
					// Reached by an integer string that parsed to an undefined member.
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}
				
		/// <inheritdoc cref="TechnologicalObjectPropertyManager.SetPropertyValue(string, IEnumerable{PieceSelectionAccessor}, object)" />		
		public static bool SetPropertyValue(string actionString, IEnumerable<PieceSelectionAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
			{
				return true;
			}
		
			// An action unknown to both managers returns false without touching any object.
			if (!Enum.TryParse<PieceSelectionActionType>(actionString, out var actionType))
			{
				return false;
			}

			// Objects are updated one at a time, so an exception leaves earlier ones changed. An
			// empty sequence still returns true.
			foreach (var technologicalProcessAccessor in objects)
			{
				SetPropertyValue(actionType, technologicalProcessAccessor, value);
			}

			return true;
		}

		/// <inheritdoc cref="ObjectPropertyManager.SetPropertyValue(PieceSelectionActionType, ObjectAccessor, object)" />		
		private static void SetPropertyValue(PieceSelectionActionType actionType, PieceSelectionAccessor referenceObject, object value)
		{
			if (actionType == PieceSelectionActionType.PieceDrawing)
			{
				// The as cast turns a value of any other type into null before it is passed on.
				referenceObject.SetPieceDrawing(value as ObjectAccessor);
				return;
			}	

			// Every other parsed action, including readable ones such as Sketch, cannot be written
			// here.
			throw new NotSupportedException(actionType.ToString());
		}
	}
}

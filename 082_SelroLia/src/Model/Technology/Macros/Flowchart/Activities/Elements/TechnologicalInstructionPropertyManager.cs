/*
 * Resolves named reads and writes on technological instruction accessors. ObjectPropertyManager is
 * tried first. Only names it does not handle are parsed into TechnologicalInstructionActionType
 * and routed to the Text or Code field of ParametersProvider.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	internal static class TechnologicalInstructionPropertyManager
	{
		/// <summary>
		/// linkName reaches only ObjectPropertyManager. Returns false when neither it nor the enum
		/// recognises actionString, leaving result as the generic call set it.
		/// </summary>
		public static Boolean GetPropertyValue(String actionString, TechnologicalInstructionAccessor referenceObject, out Object result, String linkName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalInstructionActionType actionType))
				return false;
			// Enum.TryParse also accepts numeric strings. So "9" with no matching member passes
			// the parse and then throws NotSupportedException in the switch instead of returning
			// false.
			result = GetPropertyValue(actionType, referenceObject);

			return true;
		}

		private static Object GetPropertyValue(TechnologicalInstructionActionType actionType, TechnologicalInstructionAccessor referenceObject)
		{
			switch (actionType)
			{
				// Текст указанной технологической инструкции.
				case TechnologicalInstructionActionType.Text:
					return referenceObject.ParametersProvider.Text;

				// Код указанной технологической инструкции.
				case TechnologicalInstructionActionType.Code:
					return referenceObject.ParametersProvider.Code;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}

		public static Boolean SetPropertyValue(String actionString, System.Collections.Generic.IEnumerable<TechnologicalInstructionAccessor> objects, Object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalInstructionActionType actionType))
				return false;
			// Objects are updated in order, so a throwing conversion leaves earlier ones changed.
			// An empty sequence still returns true.
			foreach (var referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		private static void SetPropertyValue(TechnologicalInstructionActionType actionType, TechnologicalInstructionAccessor referenceObject, Object value)
		{
			switch (actionType)
			{
				// Текст указанной технологической инструкции.
				case TechnologicalInstructionActionType.Text:
					// A null conversion result is stored as an empty string, so Text is not set to
					// null here.
					referenceObject.ParametersProvider.Text = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Код указанной технологической инструкции.
				case TechnologicalInstructionActionType.Code:
					referenceObject.ParametersProvider.Code = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

/*
 * Handles named reads and writes on technological parameter accessors for flowchart macros. Names
 * that ObjectPropertyManager recognises are handled there. The rest are parsed into
 * TechnologicalParameterActionType and mapped to ParametersProvider fields such as nominal,
 * allowances, quality grade and roughness. The Value field is stored as text but read back through
 * TypeHelper.ParseExpression, so its read and write are not symmetric.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	internal static class TechnologicalParameterPropertyManager
	{
		/// <summary>
		/// Throws ArgumentNullException for a null accessor. Otherwise, true means result was
		/// filled either by the generic manager or by a parameter case.
		/// </summary>
		public static Boolean GetPropertyValue(String actionString, TechnologicalParameterAccessor referenceObject, out Object result, String linkName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalParameterActionType actionType))
				return false;
			result = GetPropertyValue(actionType, referenceObject);

			return true;
		}

		private static Object GetPropertyValue(TechnologicalParameterActionType actionType, TechnologicalParameterAccessor referenceObject)
		{
			switch (actionType)
			{
				// Значение параметра.
				case TechnologicalParameterActionType.Value:
					// The stored string is not returned as is. It passes through
					// TypeHelper.ParseExpression, so a caller reading Value gets the parsed result
					// rather than the text SetPropertyValue wrote.
					return TypeHelper.ParseExpression(referenceObject.ParametersProvider.Value);

				// Квалитет точности указанного технологического параметра.
				case TechnologicalParameterActionType.Qualitet:
					return referenceObject.ParametersProvider.Qualitet;

				// Класс шероховатости указанного технологического параметра.
				case TechnologicalParameterActionType.Roughness:
					// The action name Roughness is served from the RoughnessClass property.
					return referenceObject.ParametersProvider.RoughnessClass;

				// Описание шероховатости указанного технологического параметра.
				case TechnologicalParameterActionType.RoughnessDescription:
					return referenceObject.ParametersProvider.RoughnessDescription;

				// Наименование указанного технологического параметра.
				case TechnologicalParameterActionType.Name:
					return referenceObject.ParametersProvider.Name;

				// Номинал указанного технологического параметра.
				case TechnologicalParameterActionType.Nominal:
					return referenceObject.ParametersProvider.Nominal;

				// Верхнее отклонение указанного технологического параметра.
				case TechnologicalParameterActionType.UpperAllowance:
					return referenceObject.ParametersProvider.UpperAllowance;

				// Нижнее отклонение указанного технологического параметра.
				case TechnologicalParameterActionType.LowerAllowance:
					return referenceObject.ParametersProvider.LowerAllowance;

				// Reached by members without a case and by numeric strings that Enum.TryParse
				// accepts without naming a member.
				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}

		/// <summary>
		/// Applies the value to every accessor in objects, and returns true for a recognised name
		/// even when the sequence is empty.
		/// </summary>
		public static Boolean SetPropertyValue(String actionString, System.Collections.Generic.IEnumerable<TechnologicalParameterAccessor> objects, Object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalParameterActionType actionType))
				return false;
			// Accessors change one at a time, so a failing conversion leaves earlier ones already
			// updated.
			foreach (var referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		/// <summary>
		/// Roughness and RoughnessDescription are readable but have no case here, so writing them
		/// throws NotSupportedException.
		/// </summary>
		private static void SetPropertyValue(TechnologicalParameterActionType actionType, TechnologicalParameterAccessor referenceObject, Object value)
		{
			switch (actionType)
			{
				// Значение параметра.
				case TechnologicalParameterActionType.Value:
					// Value is stored as its string conversion, with null becoming an empty
					// string. It is interpreted only on read.
					referenceObject.ParametersProvider.Value = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Квалитет точности указанного технологического параметра.
				case TechnologicalParameterActionType.Qualitet:
					// Qualitet converts to Int32, while Nominal and both allowances convert to
					// Double.
					referenceObject.ParametersProvider.Qualitet = TypeHelper.Convert<Int32>(value);
					break;

				// Наименование указанного технологического параметра.
				case TechnologicalParameterActionType.Name:
					referenceObject.ParametersProvider.Name = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Номинал указанного технологического параметра.
				case TechnologicalParameterActionType.Nominal:
					referenceObject.ParametersProvider.Nominal = TypeHelper.Convert<Double>(value);
					break;

				// Верхнее отклонение указанного технологического параметра.
				case TechnologicalParameterActionType.UpperAllowance:
					referenceObject.ParametersProvider.UpperAllowance = TypeHelper.Convert<Double>(value);
					break;

				// Нижнее отклонение указанного технологического параметра.
				case TechnologicalParameterActionType.LowerAllowance:
					referenceObject.ParametersProvider.LowerAllowance = TypeHelper.Convert<Double>(value);
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

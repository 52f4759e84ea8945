/*
 * Maps property names used by flowchart macros onto technological material accessors. Both reads
 * and writes defer to ObjectPropertyManager first and fall back to
 * TechnologicalMaterialActionType. Reads come mostly from ParametersProvider, while the
 * consumption-rate unit and supplier are fetched through accessor methods. Writes convert the
 * incoming object to the field's type with TypeHelper.Convert and apply it to every accessor in
 * the sequence.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements
{
	internal static class TechnologicalMaterialPropertyManager
	{
		/// <summary>
		/// Throws on a null accessor before anything else. Returns true when either the generic
		/// manager or a material case produced result, and false when actionString names neither.
		/// </summary>
		public static Boolean GetPropertyValue(String actionString, TechnologicalMaterialAccessor referenceObject, out Object result, String linkName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));
			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalMaterialActionType actionType))
				return false;
			// linkName is not passed on here, so it affects only properties the generic manager
			// resolves.
			result = GetPropertyValue(actionType, referenceObject);

			return true;
		}

		private static Object GetPropertyValue(TechnologicalMaterialActionType actionType, TechnologicalMaterialAccessor referenceObject)
		{
			switch (actionType)
			{
				// Длина указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceLenght:
					return referenceObject.ParametersProvider.WorkpieceLenght;

				// Единица измерения расхода указанного технологического материала.
				case TechnologicalMaterialActionType.ConsumptionRateUnit:
					// Unlike most cases, this value comes from an accessor method rather than from
					// ParametersProvider; Supplier below works the same way. Neither has a case in
					// the setter.
					return referenceObject.GetConsumptionRateUnit();

				// Единица нормирования указанного технологического материала.
				case TechnologicalMaterialActionType.UnitRationing:
					return referenceObject.ParametersProvider.UnitRationing;

				// Количество деталей получаемых из заготовки указанного технологического материала.
				case TechnologicalMaterialActionType.NumberOfPartsProducedFromWorkpiece:
					return referenceObject.ParametersProvider.NumberOfPartsProducedFromWorkpiece;

				// Коэффициент использования материала.
				case TechnologicalMaterialActionType.UtilizationFactor:
					return referenceObject.ParametersProvider.UtilizationFactor;

				// Масса указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceMass:
					return referenceObject.ParametersProvider.WorkpieceMass;

				// Наименование указанного технологического материала.
				case TechnologicalMaterialActionType.Name:
					return referenceObject.ParametersProvider.Name;

				// Расход указанного технологического материала.
				case TechnologicalMaterialActionType.ConsumptionRate:
					return referenceObject.ParametersProvider.ConsumptionRate;

				// Получить поставщика указанного технологического материала.
				case TechnologicalMaterialActionType.Supplier:
					return referenceObject.GetSupplier();

				// Стоимость указанного технологического материала.
				case TechnologicalMaterialActionType.CostPerPart:
					return referenceObject.ParametersProvider.CostPerPart;

				// Ширина указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceWidth:
					return referenceObject.ParametersProvider.WorkpieceWidth;

				// Reached by enum members without a case here, and by numeric strings that
				// Enum.TryParse accepts without matching a member.
				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}

		/// <summary>
		/// Returns true once a recognised name is applied, even if objects is empty. Returns false
		/// only when neither ObjectPropertyManager nor the enum recognises actionString.
		/// </summary>
		public static Boolean SetPropertyValue(String actionString, System.Collections.Generic.IEnumerable<TechnologicalMaterialAccessor> objects, Object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			// Получаем значение.
			if (!Enum.TryParse(actionString, out TechnologicalMaterialActionType actionType))
				return false;
			// Each accessor is set in sequence order, so an exception partway leaves the earlier
			// accessors already changed.
			foreach (var referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		/// <summary>
		/// ConsumptionRateUnit and Supplier have no case here. Writing them therefore throws
		/// NotSupportedException even though the name parsed successfully.
		/// </summary>
		private static void SetPropertyValue(TechnologicalMaterialActionType actionType, TechnologicalMaterialAccessor referenceObject, Object value)
		{
			switch (actionType)
			{
				// Длина указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceLenght:
					referenceObject.ParametersProvider.WorkpieceLenght = TypeHelper.Convert<Double>(value);
					break;

				// Единица нормирования указанного технологического материала.
				case TechnologicalMaterialActionType.UnitRationing:
					// UnitRationing and NumberOfPartsProducedFromWorkpiece convert to Int32, while
					// length, width, mass, factor, rate and cost convert to Double. The conversion
					// type must match the provider property for the assignment to compile.
					referenceObject.ParametersProvider.UnitRationing = TypeHelper.Convert<Int32>(value);
					break;

				// Количество деталей получаемых из заготовки указанного технологического материала.
				case TechnologicalMaterialActionType.NumberOfPartsProducedFromWorkpiece:
					referenceObject.ParametersProvider.NumberOfPartsProducedFromWorkpiece = TypeHelper.Convert<Int32>(value);
					break;

				// Коэффициент использования материала.
				case TechnologicalMaterialActionType.UtilizationFactor:
					referenceObject.ParametersProvider.UtilizationFactor = TypeHelper.Convert<Double>(value);
					break;

				// Масса указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceMass:
					referenceObject.ParametersProvider.WorkpieceMass = TypeHelper.Convert<Double>(value);
					break;

				// Наименование указанного технологического материала.
				case TechnologicalMaterialActionType.Name:
					// Name is the only text field. A null conversion result becomes an empty
					// string, whereas numeric fields take whatever Convert returns.
					referenceObject.ParametersProvider.Name = TypeHelper.Convert<String>(value) ?? String.Empty;
					break;

				// Расход указанного технологического материала.
				case TechnologicalMaterialActionType.ConsumptionRate:
					referenceObject.ParametersProvider.ConsumptionRate = TypeHelper.Convert<Double>(value);
					break;

				// Стоимость указанного технологического материала.
				case TechnologicalMaterialActionType.CostPerPart:
					referenceObject.ParametersProvider.CostPerPart = TypeHelper.Convert<Double>(value);
					break;

				// Ширина указанного технологического материала.
				case TechnologicalMaterialActionType.WorkpieceWidth:
					referenceObject.ParametersProvider.WorkpieceWidth = TypeHelper.Convert<Double>(value);
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

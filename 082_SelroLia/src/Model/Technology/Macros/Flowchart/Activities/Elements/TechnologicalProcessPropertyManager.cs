/*
 * Reads and writes named properties of technological process accessors for flowchart activities.
 * Each public method first offers the action name to ObjectPropertyManager, which handles
 * properties shared by all objects. Only when it declines is the name parsed as a
 * TechnologicalProcessActionType and dispatched to a private switch. A name that neither stage
 * handles yields false, so the caller can try elsewhere. Reads return ParametersProvider values or
 * child collections from accessor extension methods, while writes accept only scalar parameters.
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
	internal static class TechnologicalProcessPropertyManager
	{
		/// <summary>
		/// linkName goes only to the shared manager and indexName only to the process-specific
		/// lookup. A null reference object throws before either stage runs.
		/// </summary>
		public static bool GetPropertyValue(string actionString, TechnologicalProcessAccessor referenceObject, out object result, string linkName, string indexName)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			if (ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				return true;

			// Enum.TryParse is case-sensitive here and also accepts numeric text, so "999" parses
			// to an undefined value and then throws NotSupportedException in the switch instead of
			// returning false.
			if (!Enum.TryParse(actionString, out TechnologicalProcessActionType actionType))
				return false;

			result = GetPropertyValue(actionType, referenceObject, indexName);
			return true;
		}

		/// <summary>
		/// Maps a parsed action to its value; only Operation and Parameter use indexName.
		/// </summary>
		private static object GetPropertyValue(TechnologicalProcessActionType actionType, TechnologicalProcessAccessor referenceObject, string indexName)
		{
			object result;
			switch (actionType)
			{
				case TechnologicalProcessActionType.Version:
					result = referenceObject.ParametersProvider.Version;
					break;

				case TechnologicalProcessActionType.ProducedDSE:
					result = referenceObject.GetProducedDSE();
					break;

				case TechnologicalProcessActionType.Instructions:
					result = referenceObject.GetInstructions();
					break;

				case TechnologicalProcessActionType.RefPackageNum:
					result = referenceObject.ParametersProvider.RefPackageNum;
					break;

				case TechnologicalProcessActionType.DocPackageNum:
					result = referenceObject.ParametersProvider.DocPackageNum;
					break;

				case TechnologicalProcessActionType.Letter:
					result = referenceObject.ParametersProvider.Letter;
					break;

				case TechnologicalProcessActionType.DseMass:
					result = referenceObject.ParametersProvider.DseMass;
					break;

				case TechnologicalProcessActionType.Materials:
					result = referenceObject.GetMaterials();
					break;

				case TechnologicalProcessActionType.Name:
					result = referenceObject.ParametersProvider.Name;
					break;

				case TechnologicalProcessActionType.Denotation:
					result = referenceObject.ParametersProvider.Denotation;
					break;

				case TechnologicalProcessActionType.AmountAtLaunch:
					result = referenceObject.ParametersProvider.AmountAtLaunch;
					break;

				case TechnologicalProcessActionType.Operations:
					result = referenceObject.GetOperations();
					break;

				case TechnologicalProcessActionType.Operation:
					// Takes the first operation whose Order equals indexName, or null when none
					// matches.
					result = referenceObject.GetOperations().FirstOrDefault(p => p.ParametersProvider.Order == indexName);
					break;

				case TechnologicalProcessActionType.Equipments:
					result = referenceObject.GetEquipments();
					break;

				case TechnologicalProcessActionType.ProductionUnit:
					result = referenceObject.GetProductionUnit();
					break;

				case TechnologicalProcessActionType.SumPieceTime:
					result = referenceObject.ParametersProvider.SumPieceTime;
					break;

				case TechnologicalProcessActionType.SumPrepTime:
					result = referenceObject.ParametersProvider.SumPrepTime;
					break;

				case TechnologicalProcessActionType.Sketch:
					result = referenceObject.GetSketch();
					break;

				case TechnologicalProcessActionType.Parameters:
					result = referenceObject.GetParameters();
					break;

				case TechnologicalProcessActionType.Parameter:
					// Same lookup keyed by Name; the first match wins, so with duplicate names
					// only the earliest parameter is returned.
					result = referenceObject.GetParameters().FirstOrDefault(p => p.ParametersProvider.Name == indexName);
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}

			return result;
		}

		/// <summary>
		/// A parsed action is applied to every object in enumeration order. An empty sequence
		/// returns true without checking that the action is writable. A read-only action throws on
		/// the first object, and any exception part way through leaves the earlier objects already
		/// changed.
		/// </summary>
		public static bool SetPropertyValue(string actionString, IEnumerable<TechnologicalProcessAccessor> objects, object value)
		{
			if (ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				return true;

			if (!Enum.TryParse(actionString, out TechnologicalProcessActionType actionType))
				return false;

			foreach (TechnologicalProcessAccessor referenceObject in objects)
				SetPropertyValue(actionType, referenceObject, value);

			return true;
		}

		/// <summary>
		/// Only scalar parameters are writable; collection and lookup actions such as Operations,
		/// Parameter or Sketch fall to default and throw NotSupportedException.
		/// </summary>
		private static void SetPropertyValue(TechnologicalProcessActionType actionType, TechnologicalProcessAccessor referenceObject, object value)
		{
			switch (actionType)
			{
				case TechnologicalProcessActionType.Version:
					// String targets never receive null: a value that converts to null is stored
					// as an empty string.
					referenceObject.ParametersProvider.Version = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;
				case TechnologicalProcessActionType.RefPackageNum:
					referenceObject.ParametersProvider.RefPackageNum = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalProcessActionType.DocPackageNum:
					referenceObject.ParametersProvider.DocPackageNum = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalProcessActionType.Letter:
					referenceObject.ParametersProvider.Letter = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalProcessActionType.DseMass:
					referenceObject.ParametersProvider.DseMass = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalProcessActionType.Name:
					referenceObject.ParametersProvider.Name = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalProcessActionType.Denotation:
					referenceObject.ParametersProvider.Denotation = TypeHelper.Convert<string>(value) ?? string.Empty;
					break;

				case TechnologicalProcessActionType.AmountAtLaunch:
					referenceObject.ParametersProvider.AmountAtLaunch = TypeHelper.Convert<int>(value);
					break;

				case TechnologicalProcessActionType.SumPieceTime:
					referenceObject.ParametersProvider.SumPieceTime = TypeHelper.Convert<double>(value);
					break;

				case TechnologicalProcessActionType.SumPrepTime:
					referenceObject.ParametersProvider.SumPrepTime = TypeHelper.Convert<double>(value);
					break;

				default:
					throw new NotSupportedException(actionType.ToString());
			}
		}
	}
}

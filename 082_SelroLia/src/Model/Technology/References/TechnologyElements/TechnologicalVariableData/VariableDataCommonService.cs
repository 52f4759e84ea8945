/*
 * Static helpers that read and delete the variable data objects linked to an object that supports
 * variable data, matching them to a product by Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	internal static class VariableDataCommonService
	{
		/// <summary>
		///   Получить вариативные данные из зарегистрированных групп
		/// </summary>
		/// <param name="linkGuid">Guid зарегистрированной группы</param>
		public static IEnumerable<IVariableDataObject> GetVariableDataObjects(
			ReferenceObject referenceObject,
			Guid linkGuid)
		{
			// An object without this link group yields an empty sequence instead of being indexed
			// with an unknown relation key.
			if (referenceObject.Links.ToMany.LinkGroups.Find(linkGuid) == null)
				return Enumerable.Empty<IVariableDataObject>();

			return ((OneToManyRelation) referenceObject.Links.ToMany[linkGuid]).Objects.OfType<TechnologicalVariableDataReferenceObject>();
		}

		public static IVariableDataObject GetVariableDataObject(ReferenceObject objectSupportsVariableData,
			Guid variableDataRelationGuid, ICompositionObject materialObject)
		{
			// Returns the first linked object whose product has the same Guid as materialObject;
			// objects without a product never match, and null comes back when nothing matches.
			return GetVariableDataObjects(objectSupportsVariableData, variableDataRelationGuid)
				.Where(vdo =>
				{
					var product = vdo.GetProduct();
					if (product == null)
						return false;
					return materialObject.Guid == product.Guid;
				})
				.FirstOrDefault();
		}

		public static void DeleteAllVariableData(ISupportVariableData supportVariableDataObject)
		{
			// Objects are gathered first and deleted after the loop, so nothing is deleted while
			// the source is still being enumerated; ones already deleted or in the recycle bin are
			// skipped.
			var listForDelete = new List<ReferenceObject>();

			foreach (var variableData in supportVariableDataObject.GetVariableDataObjects().OfType<TechnologicalVariableDataReferenceObject>())
			{
				if (variableData.IsDeleted || variableData.IsInRecycleBin)
					continue;
				listForDelete.Add(variableData);
			}

			foreach (var referenceObject in listForDelete)
				referenceObject.Delete();
		}

		public static void DeleteVariableData(ISupportVariableData supportVariableDataObject,
			ICompositionObject materialObject)
		{
			ReferenceObject objectForDelete = null;

			foreach (var variableData in supportVariableDataObject.GetVariableDataObjects().OfType<TechnologicalVariableDataReferenceObject>())
			{
				if (variableData.GetProduct() != null
				    && variableData.GetProduct().Guid == materialObject.Guid)
				{
					objectForDelete = variableData;
					// Only the first object for the product is deleted; if none is found, nothing
					// happens.
					break;
				}
			}

			objectForDelete?.Delete();
		}
	}
}

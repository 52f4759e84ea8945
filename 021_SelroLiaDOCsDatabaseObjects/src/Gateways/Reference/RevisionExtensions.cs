/*
 * Fills in a reference object's revision name: revision containers always get an empty name,
 * objects already named keep it, and the rest get the first revision name of their class from
 * ClassesCache.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Classes;

	internal static class RevisionExtensions
	{
		public static void SetRevisionNameIfEmpty(this ReferenceDataObject dataObject)
		{
			if (dataObject.IsRevisionsContainer)
			{
				dataObject.RevisionName = string.Empty;
				return;
			}

			if (!String.IsNullOrEmpty(dataObject.RevisionName))
			{
				return;
			}

			var classObject = ClassesCache.GetOrAdd(dataObject.ClassId);
			dataObject.RevisionName = RevisionsGateway.GetFirstRevisionName(classObject);
		}
	}
}

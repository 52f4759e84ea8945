/*
 * Fills in missing database ids and previous class ids for objects that are about to be updated.
 * CheckClasses sorts the entries of tempData into two lookups. Objects with no positive id are
 * looked up by Guid. When the group supports classes, objects that have an id but no known old
 * class are looked up by id. ReadClassesById and ReadClassesByGuid each run one select, write the
 * results into the same TempDataObject instances, and throw InvalidOperationException if any
 * requested object is not returned.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;

	internal static class ObjectClassesChecker
	{
		public static void CheckClasses(
			ReferenceGateway gateway,
			ParameterGroup mainGroup,
			Dictionary<int, TempDataObject> tempData)
		{
			var newObjectsIds = new HashSet<int>();
			var newByGuidObjects = new Dictionary<Guid, TempDataObject>();
			// When classes are not supported, objects that already have an id are never queried,
			// because there is no class to read for them.
			bool supportsClasses = mainGroup.SupportsClasses;

			if (supportsClasses)
			{
				foreach (var data in tempData.Values)
				{
					// Objects with the same Guid collapse into one entry; the indexer keeps the
					// last one seen.
					if (data.DataObject.Key.Id <= 0)
						newByGuidObjects[data.DataObject.Key.Guid] = data;
					else if (data.OldClassId <= 0)
						newObjectsIds.Add(data.DataObject.Key.Id);
				}
			}
			else
			{
				var onlyNewObjects = tempData.Values.Where(d => d.DataObject.Key.Id <= 0);
				foreach (var data in onlyNewObjects)
				{
					newByGuidObjects[data.DataObject.Key.Guid] = data;
				}
			}
			// Each lookup runs only when it has something to find, so input with nothing to
			// resolve issues no query.
			if (newObjectsIds.Count > 0)
				ReadClassesById(gateway, mainGroup, newObjectsIds, tempData);

			if (newByGuidObjects.Count > 0)
				ReadClassesByGuid(gateway, mainGroup, supportsClasses, newByGuidObjects);
		}

		private static void ReadClassesById(
			ReferenceGateway gateway,
			ParameterGroup mainGroup,
			HashSet<int> objectIds,
			Dictionary<int, TempDataObject> tempData)
		{
			var builder = SelectQueryBuilder.Create(mainGroup, gateway.Database);
			builder.EncryptionSupported = gateway.EncryptionSupported;
			// The column order set here is relied on below: 0 is Id and 1 is ClassId.
			builder.AddFields(SystemFields.Id, SystemFields.ClassId);
			builder.WithOneOfTerm(SystemFields.Id, objectIds);

			// QueryTermsManager adds its update terms to the builder before the query executes.
			QueryTermsManager.AddUpdateTerms(gateway, builder);

			using (var reader = builder.ExecuteReader())
			{
				while (reader.Read())
				{
					int objectId = reader.GetInt32(0);
					// A returned id that is not in tempData is ignored and leaves the set
					// untouched.
					if (tempData.TryGetValue(objectId, out TempDataObject data))
					{
						// The caller's set is consumed: whatever remains after reading is the set
						// of ids the database did not return.
						objectIds.Remove(objectId);
						data.OldClassId = reader.GetInt32(1);
					}
				}
			}

			// For example, if ids {5, 7} are requested and only 5 comes back, the exception lists
			// 7.
			if (objectIds.Count > 0)
			{
				throw new InvalidOperationException(
					"Update object error: object not found." 
					+ $"Reference='{mainGroup.Caption}'(Id:{mainGroup.Key});"
					+ $"Object id:" 
					+ string.Join(", ", objectIds));
			}
		}

		private static void ReadClassesByGuid(
			ReferenceGateway gateway,
			ParameterGroup mainGroup,
			bool supportsClasses,
			Dictionary<Guid, TempDataObject> objectGuids)
		{
			var builder = SelectQueryBuilder.Create(mainGroup, gateway.Database);
			builder.EncryptionSupported = gateway.EncryptionSupported;
			// The columns are 0 Guid and 1 Id, and column 2 is ClassId only when classes are
			// supported.
			builder.AddFields(SystemFields.Guid, SystemFields.Id);
			if (supportsClasses)
				builder.AddField(SystemFields.ClassId);
			builder.WithOneOfTerm(SystemFields.Guid, objectGuids.Keys);

			QueryTermsManager.AddUpdateTerms(gateway, builder);

			using (var reader = builder.ExecuteReader())
			{
				while (reader.Read())
				{
					var guid = reader.GetGuid(0);
					if (objectGuids.TryGetValue(guid, out TempDataObject data))
					{
						objectGuids.Remove(guid);
						// The id is written back into the object's key, so later steps treat the
						// object as existing.
						data.DataObject.Key.Id = reader.GetInt32(1);
						if (supportsClasses)
							data.OldClassId = reader.GetInt32(2);
					}
				}
			}

			// Any Guids left in the dictionary were not found, and the exception lists all of
			// them.
			if (objectGuids.Count > 0)
			{
				throw new InvalidOperationException(
					"Update object error: object not found."
					+ $"Reference='{mainGroup.Caption}'(Id:{mainGroup.Key});"
					+ $"Object guid:"
					+ string.Join(", ", objectGuids.Keys));
			}
		}
	}
}

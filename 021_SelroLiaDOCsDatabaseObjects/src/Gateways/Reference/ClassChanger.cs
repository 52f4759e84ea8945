/*
 * When objects in a class-aware parameter group change class, this queues batch deletions for the
 * data that belonged only to the old class. For each object whose old class id differs from its
 * current one, it checks table access first. It then compares the class groups of the old and new
 * classes. For the groups found only under the old class, it removes that object's one-to-one
 * table rows, its links and its one-to-many child rows. Nothing runs here: every query is added to
 * context.Batch for later execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class ClassChanger
	{
		public static void Update(BatchBuildersContext context, Dictionary<int, TempDataObject> tempData)
		{
			// Groups without class support have nothing class-specific to clean up, so the whole
			// pass is skipped.
			if (!context.ParameterGroup.SupportsClasses)
				return;

			DatabaseGateway database = context.ReferenceGateway.Database;

			foreach (TempDataObject tempObject in tempData.Values)
			{
				// An old class id of zero or less means the temp object was not filled correctly,
				// so the whole update is aborted instead of guessing.
				if (tempObject.OldClassId <= 0)
					throw new InvalidOperationException("Update object query build error: oldClassId <= 0");

				if (tempObject.OldClassId != tempObject.DataObject.ClassId)
				{
					// The access check applies only to table groups, and a denial aborts the whole
					// batch build.
					if (context.ParameterGroup.GroupType == ParameterGroupType.Table && !context.ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeClass, context.ParameterGroup.Key.Id, tempObject.DataObject.Key.Id, out _))
						throw Fault.Build(FaultType.ChangeReferenceObjectClassDeniedError);

					var classesGateway = new ClassesGateway(context.ReferenceGateway);

					ICollection<Guid> oldClassGroups = classesGateway.GetClassGroups(tempObject.OldClassId, false);
					// If the old class contributed no groups, there is nothing to drop and the new
					// class's groups are not read.
					if (oldClassGroups.Count > 0)
					{
						ICollection<Guid> newClassGroups = classesGateway.GetClassGroups(tempObject.DataObject.ClassId, false);

						// The set difference keeps only groups in the old class but not the new
						// one, e.g. old {A,B}, new {B,C} gives {A}; data for B is kept.
						List<Guid> difference = oldClassGroups.Except(newClassGroups).ToList();
						if (difference.Count > 0)
						{
							ParameterGroupCollection groups = context.ParameterGroupsGateway.GetParameterGroups(difference, false, false, true, true, false);

							foreach (ParameterGroup parameterGroup in groups.GetOneToOneTables(context.ParameterGroup.Key.Id))
							{
								var deleteQuery = DeleteQueryBuilder.Create(parameterGroup, database);
								// One-to-one tables are keyed by the object itself, so the object
								// id is passed to restrict the delete.
								QueryTermsManager.AddUpdateTerms(context.ReferenceGateway, deleteQuery, tempObject.DataObject.Key.Id);

								context.Batch.AddQuery(deleteQuery);
							}

							var linkQueriesBuilder = new LinkQueriesBuilder(context.ReferenceGateway);
							// Links are deleted before the one-to-many child rows, following the
							// order in which the queries are added to the batch.
							linkQueriesBuilder.BuildDeleteLinksQueries(context.Batch, context.ParameterGroup.Key.Id, tempObject.DataObject.Key.Id,
								groups, true, false);

							foreach (ParameterGroup childTable in groups.GetOneToManyTables(context.ParameterGroup.Key.Id))
							{
								var deleteQuery = DeleteQueryBuilder.Create(childTable, database);
								// Child rows point to the owning object through ParentId rather
								// than sharing its id, so the filter is on that field.
								deleteQuery.Where.AddTerm(SystemFields.ParentId, "=",
									tempObject.DataObject.Key.Id);
								QueryTermsManager.AddUpdateTerms(context.ReferenceGateway, deleteQuery);

								context.Batch.AddQuery(deleteQuery);
							}
						}
					}
				}
			}
		}
	}
}

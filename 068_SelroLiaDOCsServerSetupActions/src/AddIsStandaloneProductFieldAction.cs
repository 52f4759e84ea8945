/*
 * Adds an IsStandaloneProduct integer column with default 0 to each reference group that supports
 * object instances and whose table exists but lacks the column. Groups with a missing table are
 * logged and skipped. Column creation goes into one shared batch executed after the loop.
 * Meanwhile, for each such group, RemoveRootObjectsWithoutChildren immediately deletes the root
 * rows of its instance reference that have no children. Because the existing-column check gates
 * both steps, a run after the column exists deletes nothing.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Constants;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class AddIsStandaloneProductFieldAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var referenceGroups = parameterGroupsGateway.
				GetParameterGroups(ParameterGroupType.Reference).
				Where((reference) => reference.SupportsObjectsInstances);

			if (referenceGroups.IsNullOrEmpty())
				return;

			// Shared by all groups; no column is created until Execute runs after the loop.
			Batch batch = new Batch(Database);
			foreach (var group in referenceGroups)
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
				{
					DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(AddIsStandaloneProductFieldAction)));
					continue;
				}

				if (TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, SystemFields.IsStandaloneProduct, true))
					continue;

				parameterGroupsGateway.AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.IsStandaloneProduct, group, batch, "0");

				RemoveRootObjectsWithoutChildren(group);
			}

			batch.Execute();
		}

		/// <summary>
		/// Finds rows of the instance reference with ParentID 0 that no other row names as its
		/// parent, then deletes them. Example: rows 1 (parent 0), 2 (parent 1) and 3 (parent 0)
		/// yield only 3. Returns early when the instance data, the instance group or its table is
		/// missing.
		/// </summary>
		private void RemoveRootObjectsWithoutChildren(ParameterGroup group)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			parameterGroupsGateway.LoadObjectsInstancesData(group);
			
			if (group.ObjectsInstancesData == null)
				return;

			ParameterGroup instanceGroup = parameterGroupsGateway.GetParameterGroup(group.ObjectsInstancesData.InstancesReferenceID, true);

			if (instanceGroup == null || !TableExistCache.Instance.CheckTableExists(Database, instanceGroup.TableName))
				return;


			String instanceGroupAlias = Alias(instanceGroup);
			// A second alias lets the NOT EXISTS subquery compare its ParentID to the outer row's
			// ID.
			String innerInstanceGroupAlias = "inner_" + instanceGroupAlias;

			SelectQueryBuilder objectsWithoutChilds = SelectQueryBuilder.Create(instanceGroup, instanceGroupAlias, Database)
				.AddField(instanceGroupAlias, SystemFields.ID).
				WithTerm(instanceGroupAlias, SystemFields.ParentID, OperationType.Equal, 0);

			SelectQueryBuilder childObjects = SelectQueryBuilder.Create(instanceGroup, innerInstanceGroupAlias, Database)
				.AddValueField(1, String.Empty).
				WithTerm(innerInstanceGroupAlias, SystemFields.ParentID, OperationType.Equal, instanceGroupAlias, SystemFields.ID);

			objectsWithoutChilds.Where.AddOneOfNotExistsTerm(childObjects);

			var remove = objectsWithoutChilds.Get<System.Collections.Generic.HashSet<int>>(true);
			if (remove.IsNullOrEmpty())
				return;
			// Each key combines the instance group's id with a found row id.
			var objectKeys = remove.Select((objectId) => new ObjectKey(instanceGroup.Key.Id, objectId));

			ReferenceObjectsWriter.DeleteObjects(Database, DefaultSession, objectKeys, false);
		}
		public override string ActionComment => Texts.AddIsStandaloneProductFieldAction;
	}
}

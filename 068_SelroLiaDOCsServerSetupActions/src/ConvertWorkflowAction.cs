/*
 * Migrates workflow data from old classes to new ones as a setup action. It resolves the integer
 * ids of the required classes and moves the workflow reference rows and element list rows from the
 * old classes to the new ones. It marks every workflow row with the type flag and turns each
 * element's executor link rows into executor list objects plus new executor link rows. Only then
 * does it delete the old classes, optional parameters and the old link group, with the reference
 * switched inactive around the deletions. ConvertExecutorsLink must run before the old link group
 * is deleted, because it reads that group's rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using ValuesHelper = SelroLia.DOCs.Common.ValuesHelper;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Runs as one setup step and reports itself through ActionComment and TransactionName.
	/// </summary>
	public class ConvertWorkflowAction : SetupAction
	{
		public override string ActionComment
		{
			get { return ServerResources.Strings.Texts.ConvertWorkflowAction; }
		}

		public override string TransactionName
		{
			get { return "ConvertWorkflow"; }
		}

		/// <summary>
		/// GUIDs that identify the parameter groups, classes and parameters this migration touches.
		/// GetClassIds turns the class GUIDs into integer class ids.
		/// </summary>
		static class Keys
		{
			public static readonly Guid LinkExecutors = new Guid("c8acb116-c867-47c0-945a-9026c327defb");

			public static readonly Guid ListElements = new Guid("ff9b502d-7e19-406f-8164-23420a6d5f0a");

			public static readonly Guid ClassOldTask = new Guid("88d905f7-8688-456e-9ef9-159ac97fadf2");

			public static readonly Guid ClassOldWorkflow = new Guid("2c2fe8c5-42b8-48cd-8b2f-ae6054b9e7eb");

			public static readonly Guid ClassTask = new Guid("2ec16662-72d8-4a63-b0b0-c0cde417730e");

			public static readonly Guid ClassWorkflow = new Guid("86d56e00-099c-4c7b-b528-7f2b773dcd26");

			public static readonly Guid ClassExecutorListObject = new Guid("c1945865-9ce9-4be1-9f46-e64a7f447033");

			public static readonly Guid ParameterSolutionNumber = new Guid("4acad621-55be-4498-8e69-68c7d0799c6f");

			public static readonly Guid ParameterTaskNumber = new Guid("0e4c285f-1c0b-466a-b8a2-8367063dfebc");

			public static readonly Guid ParameterTypeWorkflow = new Guid("a734e7d4-b582-489e-be1f-37facebae4d9");

			public static readonly Guid ParameterWorkflowScheme = new Guid("857137ca-90c3-49bc-8238-590224d4df43");

			public static readonly Guid LinkExecutor = new Guid("563ffc80-48f9-484f-aaa6-0876db8fc7c9");

			public static readonly Guid ListExecutors = new Guid("d08016e3-8ad6-4ae6-b13c-5e468a88d091");
		}

		/// <summary>
		/// Each missing group, parameter or class aborts with an exception before the step that
		/// needs it. The schema deletions come last, after all data has been moved.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new DatabaseObjects.Gateways.ParameterGroupsGateway(Database, DefaultSession);
			var parametersGateway = new DatabaseObjects.Gateways.ParametersGateway(Database, DefaultSession);
			var classesGateway = new DatabaseObjects.Gateways.ClassesGateway(Database, DefaultSession);
			
			// Loads the workflow system group with all of its child groups. An empty result ends
			// the action without any change.
			var groups = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(SystemParameterGroups.Workflow), DatabaseObjects.Gateways.LoadChildParameterGroupsMode.All, true, true);
			if (groups.Count == 0)
				return;

			// Resolves every class id up front, so a missing class throws before any row is
			// updated.
			var classesIds = GetClassIds();

			var workflowReference = groups.Find(SystemParameterGroups.Workflow);
			if (workflowReference == null) throw new NullReferenceException("workflowReference");

			var typeParameter = workflowReference.Parameters.Find(Keys.ParameterTypeWorkflow);
			if (typeParameter == null) throw new NullReferenceException("typeParameter");
			// Устанавливаем новый класс Workflow
			UpdateQueryBuilder.Create(workflowReference, Database)
				.SetFieldValue<SystemFields>(SystemFields.ClassId, classesIds[Keys.ClassWorkflow], null)
				.WithTerm(SystemFields.ClassId, "=", classesIds[Keys.ClassOldWorkflow])
				.ExecuteNonQuery();

			// Устанавливаем параметр Workflow
			UpdateQueryBuilder.Create(workflowReference, Database)
				.SetFieldValue(typeParameter, Database.Escape(true))
				.WithTerm(SystemFields.ClassId, "=", classesIds[Keys.ClassWorkflow])
				.ExecuteNonQuery();

			var elementsList = groups.Find(Keys.ListElements);
			if (elementsList == null) throw new NullReferenceException("elementsList");

			// Устанавливаем новый класс Task
			UpdateQueryBuilder.Create(elementsList, Database)
				.SetFieldValue<SystemFields>(SystemFields.ClassId, classesIds[Keys.ClassTask], null)
				.WithTerm(SystemFields.ClassId, "=", classesIds[Keys.ClassOldTask])
				.ExecuteNonQuery();

			var elementExecutorsLink = groups.Find(Keys.LinkExecutors);
			if (elementExecutorsLink == null) throw new NullReferenceException("elementExecutorsLink");

			// Переносим ссылки на исполнителей
			ConvertExecutorsLink(groups, workflowReference, elementsList, elementExecutorsLink, classesIds[Keys.ClassExecutorListObject]);

			// The reference is reactivated only if every deletion between here and the end
			// completes without throwing.
			parameterGroupsGateway.SetReferenceActivityStatus(workflowReference.Key.Id, false);

			// Удаляем старые классы
			classesGateway.DeleteClassObject(new GuidKey(Keys.ClassOldWorkflow));

			// The scheme, task-number and solution-number parameters are optional and are deleted
			// only when present in the loaded tree.
			var typeParameter2 = workflowReference.Parameters.Find(Keys.ParameterWorkflowScheme);
			if (typeParameter2 != null)
				parametersGateway.DeleteParameterInfo(typeParameter2.Key.Id);

			// Удаляем старые классы
			classesGateway.DeleteClassObject(new GuidKey(Keys.ClassOldTask));

			var typeParameter3 = elementsList.Parameters.Find(Keys.ParameterTaskNumber);
			if (typeParameter3 != null)
				parametersGateway.DeleteParameterInfo(typeParameter3.Key.Id);

			// Удаляем старую ссылку на элемент
			parameterGroupsGateway.DeleteParameterGroup(elementExecutorsLink.Key.Id, true);

			var typeParameter4 = elementsList.Parameters.Find(Keys.ParameterSolutionNumber);
			if (typeParameter4 != null)
				parametersGateway.DeleteParameterInfo(typeParameter4.Key.Id);

			parameterGroupsGateway.SetReferenceActivityStatus(workflowReference.Key.Id, true);
		}

		/// <summary>
		/// Reads every version of every element, then reads that element's executor links. It
		/// inserts one executor list object per version in which a link is visible. Finally it
		/// inserts one new executor link per executor object that was created.
		/// </summary>
		void ConvertExecutorsLink(ParameterGroupCollection groups, ParameterGroup workflowReference, ParameterGroup elementsList, ParameterGroup elementExecutorsLink, int executorClassId)
		{
			var executorsObjectList = groups.Find(Keys.ListExecutors);
			var executorObjectLink = groups.Find(Keys.LinkExecutor);
			if (executorsObjectList == null) throw new NullReferenceException("executorsObjectList");
			if (executorObjectLink == null) throw new NullReferenceException("executorObjectLink");

			// Выбираем все объекты списка, соответствующие Workflow
			var query = SelectQueryBuilder.Create(elementsList, Database)
				.AddField(SystemFields.Id)
				.AddField(SystemFields.VersionNumber)
				.AddField(SystemFields.VersionActual)
				.AddField(SystemFields.ClientViewId)
				.AddField(SystemFields.Deleted)
				.AddField(SystemFields.CreatorUserId)
				.AddField(SystemFields.CreationDate)
				.AddField(SystemFields.EditorUserId)
				.AddField(SystemFields.EditDate)
				.AddField(SystemFields.WorkflowId)
				.AddOrder(SystemFields.Id)
				.AddOrder(SystemFields.EditDate);

			// Groups version rows by element Id. For example, rows (5,v1), (5,v2), (7,v1) become
			// {5: [v1, v2], 7: [v1]}.
			var versions = new Dictionary<int, List<ElementVersion>>();
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// The column indexes follow the AddField order of the query above.
					var itemID = reader.GetInt32(0);
					List<ElementVersion> item;
					if (!versions.TryGetValue(itemID, out item))
						versions.Add(itemID, item = new List<ElementVersion>());
					item.Add(new ElementVersion
					{
						Version = reader.GetInt32(1),
						Actual = reader.GetInt32(2) > 0,
						ClientViewId = reader.GetInt32(3),
						Deleted = reader.GetInt32(4) > 0,
						AuthorId = reader.GetInt32(5),
						CreationDate = reader.GetDateTime(6),
						EditorId = reader.GetInt32(7),
						EditDate = reader.GetDateTime(8),
						WorkflowId = reader.GetInt32(9),
					});
				}
			}

			foreach (var execitem in versions)
			{
				var linkID = execitem.Key;
				// The WorkflowId of the earliest-edited version is used to match changelist rows
				// for the whole element.
				var currentWorkflowID = execitem.Value[0].WorkflowId;

				// Selects the old link rows whose ReferenceId is this element's Id.
				var query2 = SelectQueryBuilder.Create(elementExecutorsLink, "executor", Database)
					.AddField("executor", LinkSystemFields.SlaveID)
					.AddField("executor", LinkSystemFields.AddedClientViewID)
					.AddField("executor", LinkSystemFields.DeletedClientViewID)
					.AddField("executor", LinkSystemFields.CreatedChangelistID)
					.AddField("executor", LinkSystemFields.DeletedChangelistID)
					.AddField("addedVer", "RevisionNumber")
					.AddField("deletedVer", "RevisionNumber")
					.WithTerm("executor", "ReferenceId", "=", linkID);

				// Left outer joins turn the created and deleted changelist ids into revision
				// numbers. A missing match reads as 0, and a DeletedVersion of 0 means the link
				// was never deleted.
				var addedJoin = query2.AddJoin("Changelist", "addedVer", JoinType.LeftOuter);
				addedJoin.On.AddTerm("addedVer", "ObjectId", "=", workflowReference.Key.Id);
				addedJoin.On.AddTerm("addedVer", "ParameterId", "=", currentWorkflowID);
				addedJoin.On.AddTerm("addedVer", "RevisionId", "=", "executor", LinkSystemFields.CreatedChangelistID);

				var deletedJoin = query2.AddJoin("Changelist", "deletedVer", JoinType.LeftOuter);
				deletedJoin.On.AddTerm("deletedVer", "ObjectId", "=", workflowReference.Key.Id);
				deletedJoin.On.AddTerm("deletedVer", "ParameterId", "=", currentWorkflowID);
				deletedJoin.On.AddTerm("deletedVer", "RevisionId", "=", "executor", LinkSystemFields.DeletedChangelistID);

				var links = new List<ElementLink>();
				using (var reader2 = query2.ExecuteReader())
				{
					while (reader2.Read())
					{
						links.Add(new ElementLink
						{
							SlaveID = reader2.GetInt32(0),
							AddedClientViewId = reader2.GetInt32(1),
							DeletedClientViewId = reader2.GetInt32(2),
							CreatedChangelist = reader2.GetInt32(3),
							DeletedChangelist = reader2.GetInt32(4),
							AddedVersion = reader2.IsDBNull(5) ? 0 : reader2.GetInt32(5),
							DeletedVersion = reader2.IsDBNull(6) ? 0 : reader2.GetInt32(6),
						});
					}
				}

				// An element with no executor links produces no executor objects.
				if (links.Count == 0)
					continue;

				foreach (var version in execitem.Value)
				{
					foreach (var link in links)
					{
						// A link added in a client view belongs only to the non-actual version of
						// that same view. The version-range checks are skipped for such links.
						if (link.AddedClientViewId > 0)
						{
							if (!version.Actual && version.ClientViewId == link.AddedClientViewId)
								AddExecutorListObject(executorsObjectList, linkID, version, link, executorClassId);
							continue;
						}
						// A link is visible from AddedVersion up to, but not including,
						// DeletedVersion. With AddedVersion 2 and DeletedVersion 4, versions 2 and
						// 3 get an object, while versions 1 and 4 do not.
						if (link.AddedVersion > version.Version)
							continue;
						if (link.DeletedVersion != 0 && link.DeletedVersion <= version.Version)
							continue;
						// A link deleted in a client view is hidden from the non-actual version of
						// that view.
						if (link.DeletedClientViewId > 0 && link.DeletedClientViewId == version.ClientViewId && !version.Actual)
							continue;
						AddExecutorListObject(executorsObjectList, linkID, version, link, executorClassId);
					}
				}

				// ExecutorId is filled by the first AddExecutorListObject call for a link. Links
				// that matched no version keep 0 and get no new link row.
				foreach (var link in links)
				{
					if (link.ExecutorId == 0)
						continue;
					// The new link points from the executor object to the same slave and keeps the
					// original client view and changelist ids.
					InsertQueryBuilder.Create(executorObjectLink, Database)
						.SetFieldValue(Field("ReferenceId"), link.ExecutorId)
						.SetFieldValue(LinkSystemFields.SlaveID, link.SlaveID)
						.SetFieldValue(LinkSystemFields.AddedClientViewID, link.AddedClientViewId)
						.SetFieldValue(LinkSystemFields.DeletedClientViewID, link.DeletedClientViewId)
						.SetFieldValue(LinkSystemFields.CreatedChangelistID, link.CreatedChangelist)
						.SetFieldValue(LinkSystemFields.DeletedChangelistID, link.DeletedChangelist)
						.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Inserts one executor list object row for one element version. Its WorkflowId is the
		/// element Id, and it copies that version's number, flags, authors and dates.
		/// </summary>
		private void AddExecutorListObject(ParameterGroup executorsObjectList, int elementId, ElementVersion version, ElementLink link, int executorClassId)
		{
			var query = InsertQueryBuilder.Create(executorsObjectList, Database);
			query.SetFieldValue(SystemFields.Guid, query.Escape(link.ExecutorGuid))
				.SetFieldValue(SystemFields.WorkflowId, elementId)
				.SetFieldValue(SystemFields.VersionNumber, version.Version)
				.SetFieldValue(SystemFields.VersionActual, version.Actual ? 1 : 0)
				.SetFieldValue(SystemFields.ClientViewId, version.ClientViewId)
				.SetFieldValue(SystemFields.ClassId, executorClassId)
				.SetFieldValue(SystemFields.Deleted, version.Deleted ? 1 : 0)
				.SetFieldValue(SystemFields.CreatorUserId, version.AuthorId)
				.SetFieldValue(SystemFields.CreationDate, query.Escape(version.CreationDate.Correct()))
				.SetFieldValue(SystemFields.EditorUserId, version.EditorId)
				.SetFieldValue(SystemFields.EditDate, query.Escape(version.EditDate.Correct()));

			// The first insert for a link generates a new Id, which the identity reader finds
			// through the link's ExecutorGuid. Later versions of the same link reuse that Id and
			// Guid, so all of them share one object identity.
			if (link.ExecutorId == 0)
			{
				query.AddGenerateKey(SystemFields.Id);
				query.IdentityReader = IdentityReadersFactory.CreateByGuid(query.Field(SystemFields.Id), query.Field(SystemFields.Guid), link.ExecutorGuid);
				link.ExecutorId = query.ExecuteInt();
			}
			else
			{
				query.SetFieldValue(SystemFields.Id, link.ExecutorId);
				query.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Fetches all required class ids in one query. It throws if any of them is missing.
		/// </summary>
		Dictionary<Guid, int> GetClassIds()
		{
			Guid[] classNames = {
				Keys.ClassWorkflow,
				Keys.ClassOldWorkflow,
				Keys.ClassTask,
				Keys.ClassOldTask,
				Keys.ClassExecutorListObject,
			};

			Dictionary<Guid, int> classesIds = new Dictionary<Guid, int>(classNames.Length);

			var query = SelectQueryBuilder.Create(SystemTables.Classes, Database)
				.AddField(Classes.Guid)
				.AddField(Classes.PK)
				.WithOneOfTerm(Classes.Guid, classNames);

			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// Dictionary.Add throws if the same GUID comes back twice.
					classesIds.Add(reader.GetGuid(0), reader.GetInt32(1));
				}
			}

			// A count lower than the number of requested GUIDs means at least one class does not
			// exist.
			if (classesIds.Count != classNames.Length)
			{
				throw new InvalidOperationException();
			}

			return classesIds;
		}

		/// <summary>
		/// One row of the element list: one version of one element.
		/// </summary>
		private class ElementVersion
		{
			public int Version;
			public bool Actual;
			public int ClientViewId;
			public bool Deleted;
			public int AuthorId;
			public DateTime CreationDate;
			public int EditorId;
			public DateTime EditDate;
			public int WorkflowId;
		}

		/// <summary>
		/// One old executor link row, plus the identity of the executor object it is turned into.
		/// </summary>
		private class ElementLink
		{
			public int SlaveID;
			public int AddedClientViewId;
			public int DeletedClientViewId;
			public int CreatedChangelist;
			public int DeletedChangelist;
			public int AddedVersion;
			public int DeletedVersion;
			/// <summary>
			/// Stays 0 until the first executor object for this link is inserted.
			/// </summary>
			public int ExecutorId;
			/// <summary>
			/// Each link instance gets its own Guid, which is shared by every version row created
			/// for it.
			/// </summary>
			public Guid ExecutorGuid = Guid.NewGuid();
		}
	}
}

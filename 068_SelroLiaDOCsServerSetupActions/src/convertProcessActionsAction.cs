/*
 * Converts process-action data from an old parameter group structure to a new one. Run does this
 * with set-based INSERT…SELECT and UPDATE queries. Master rows are copied first, with Ids shifted
 * by a generated offset and class keys negated, and three updates then map the negated keys to new
 * classes. Each dependent table is then copied by joining a source row to the old master row by Id
 * and from there to the new master row by Guid, which works because the master copy keeps each
 * row's Guid. The steps run in a fixed order because later inserts join on rows inserted earlier,
 * and Run stops early when the old group is missing or no master row was copied.
 */
using System;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// A setup action whose Run performs the whole conversion in one pass. Visible returns true and
	/// ActionComment returns a resource text.
	/// </summary>
	public class ConvertProcessActionsAction : SetupAction
	{
		public ConvertProcessActionsAction()
		{
		}

		/// <summary>
		/// Pairs of GUIDs: each Old* key finds a group, class or parameter in the old structure and
		/// the matching New* key finds its counterpart. NewExecuterName and NewExecuterComments
		/// have no old partner, because they are filled from the users group and from old executer
		/// rows.
		/// </summary>
		private static class Keys
		{
			public static readonly Guid OldReference = new Guid("423839f0-4705-4252-b8c1-011a938ef21f");
			public static readonly Guid NewReference = new Guid("60e48c95-9d85-4a04-8bed-795bc65b61a4");

			public static readonly Guid OldBaseClass = new Guid("2caef7b0-9491-4370-b5ef-ebb136039dd3");
			public static readonly Guid NewBaseClass = new Guid("12403062-4e7e-4e59-b8a0-55821f1e4698");

			public static readonly Guid OldStartClass = new Guid("40ac028f-0c8e-4cab-8d00-eb8356391672");
			public static readonly Guid NewStartClass = new Guid("10a2f0f3-3947-4bcf-8bfd-b27dcf7d7d04");

			public static readonly Guid OldStateClass = new Guid("54397b32-057e-4fba-9cf6-e1b13785b81f");
			public static readonly Guid NewStateClass = new Guid("ed731de4-2568-4148-94c8-a15634a0303b");

			public static readonly Guid OldHierarchy = new Guid("7ff69f8c-8e8c-41bf-8ea3-fec2dd199a02");
			public static readonly Guid NewHierarchy = new Guid("19117145-9f58-4171-8953-eb0055f2f442");

			public static readonly Guid OldBranchName = new Guid("d672fa61-d361-4cf6-9997-a02e79b28ade");
			public static readonly Guid NewBranchName = new Guid("7262c658-11ed-4c25-959a-6b536945efd9");

			public static readonly Guid OldBranchGuid = new Guid("29d010ac-9afa-4393-89e6-692344f6604c");
			public static readonly Guid NewBranchGuid = new Guid("dc7e8cf0-8e5f-4869-b81b-f5f6c0716d6a");

			public static readonly Guid OldName = new Guid("60c0c791-4721-4851-b077-3c1434bf5289");
			public static readonly Guid NewName = new Guid("9184d80e-7707-4c62-aed2-f2fdda779b57");

			public static readonly Guid OldStartTime = new Guid("7ad137a2-5c6f-4044-9c52-ede6049ff1c9");
			public static readonly Guid NewStartTime = new Guid("2b2321d5-c4bc-4a8a-8820-7c31d1b2564a");

			public static readonly Guid OldEndTime = new Guid("3a2b3d9f-3f96-4b0e-9d21-6487660f7181");
			public static readonly Guid NewEndTime = new Guid("eef93b06-8ec7-472f-acfc-cc1b2ee7a12f");

			public static readonly Guid OldStateParams = new Guid("ca7ffbc2-c6f8-474e-bb3e-6bf38c89f102");
			public static readonly Guid NewStateParams = new Guid("9cb2da09-f671-436d-9797-2e5d0eaf868e");

			public static readonly Guid OldStateName = new Guid("5545d203-8040-4d4d-9d4d-d1e5b0b66640");
			public static readonly Guid NewStateName = new Guid("abd8454a-98cd-4d77-9445-1c8ad62b0f04");

			public static readonly Guid OldStateGuid = new Guid("e60b4feb-055e-4a05-a21d-3ff0c25ec85c");
			public static readonly Guid NewStateGuid = new Guid("9045a6ad-b3d6-4420-967a-29e7b69289f9");

			public static readonly Guid OldProcessLink = new Guid("a4db6fd0-a4d1-4c5e-9972-895da45c288c");
			public static readonly Guid NewProcessLink = new Guid("56cf584b-7206-47d1-9aa8-81faf7484dc8");

			public static readonly Guid OldResourcesLink = new Guid("48b1ac8e-58a5-4b5a-bd2a-e103f5670a74");
			public static readonly Guid NewResourcesLink = new Guid("87d5682a-8645-4d28-92c3-45f8c9ba7037");

			public static readonly Guid OldExecuters = new Guid("5a413bbb-5583-4eb6-ba9d-e4a19fd6074f");
			public static readonly Guid NewExecuters = new Guid("3f93b7c3-fdf2-4411-b342-dba16f927576");
			public static readonly Guid NewExecuterName = new Guid("d3189512-6c9f-427a-a154-c97b5395db9e");
			public static readonly Guid NewExecuterComments = new Guid("bb1db87b-54d1-4f13-bec8-efdc612b6c0d");

			public static readonly Guid OldExecuterLink = new Guid("260b2c40-5902-43ec-a83f-1474619447a8");
			public static readonly Guid NewExecuterLink = new Guid("07d428d2-a222-4b2f-b4b9-a936b437cc80");

			public static readonly Guid OldExecuterComment = new Guid("de917c1c-adaa-4a8c-8599-9738fe011191");
			public static readonly Guid NewExecuterComment = new Guid("339f97b6-742e-47f7-b7ee-7becc08143c8");
		}

		#region SetupAction

		/// <summary>
		/// Run executes each query as soon as it is built, so every block sees the rows inserted by
		/// the blocks before it. For example, the executer link and comment blocks join on executer
		/// rows inserted just before them.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			ClassesGateway classesGateway = new ClassesGateway(Database, DefaultSession);

			var oldReference = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.OldReference),
				LoadChildParameterGroupsMode.All, true, true);

			// A missing or empty old tree means there is nothing to convert, so Run returns before
			// reading the new structure or writing anything.
			if (oldReference == null || oldReference.Count == 0)
			{
				return;
			}

			var newReference = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.NewReference),
				LoadChildParameterGroupsMode.All, true, true);

			// The Ids of these old classes serve two purposes. They are the Key values that select
			// which master rows get copied, and they are searched by GUID for the start and state
			// classes in the remap updates.
			ParameterGroup oldMaster = oldReference.GetMasterGroup();
			var oldBaseClasses = classesGateway.GetClassTree(Keys.OldBaseClass, oldMaster.Key.Id);
			ParameterGroup newMaster = newReference.GetMasterGroup();

			var newBaseClasses = classesGateway.GetClassTree(Keys.NewBaseClass, newMaster.Key.Id); ;

			// The result is added to every copied master Id as an offset. For example, with newId
			// 1000, old row 7 becomes 1007. When it is 0, the plain Id column is copied unchanged
			// instead of the expression "Id + 0".
			int newId = ObjectIdsGenerator.GenerateObjectId(newMaster, parameterGroupsGateway.Database);

			// Копирование обьекта по новой структуре
			var copyQuery = InsertSelectQueryBuilder.Create(Table(newMaster), Table(oldMaster), Database)
				.SetFieldValue<SystemFields>(SystemFields.Id, newId == 0 ? Field(SystemFields.Id) : Field(SystemFields.Id) + " + " + newId)
				.SetFieldValue(SystemFields.Guid)
				.SetFieldValue<SystemFields>(SystemFields.Number)
				.SetFieldValue<SystemFields>(SystemFields.Timestamp)
				.SetFieldValue<SystemFields>(SystemFields.IntegrationGuid)
				.SetFieldValue<SystemFields>(SystemFields.CreationDateTime)
				.SetFieldValue<SystemFields>(SystemFields.ModificationDateTime)
				.SetFieldValue<SystemFields>(SystemFields.FolderId)
				.SetFieldValue<SystemFields>(SystemFields.ChangeDateTime)
				.SetFieldValue<SystemFields>(SystemFields.AuthorId)
				.SetFieldValue<SystemFields>(SystemFields.EditorId)
				.SetFieldValue<SystemFields>(SystemFields.Key, "-" + Field(SystemFields.Key))
				.SetFieldValue<SystemFields>(SystemFields.Lock)
				.SetFieldValue(newMaster.Parameters.Find(Keys.NewName), oldMaster.Parameters.Find(Keys.OldName))
				.SetFieldValue(newMaster.Parameters.Find(Keys.NewStartTime), oldMaster.Parameters.Find(Keys.OldStartTime))
				.SetFieldValue(newMaster.Parameters.Find(Keys.NewEndTime), oldMaster.Parameters.Find(Keys.OldEndTime))
				.WithTerm(SystemFields.Timestamp, OperationType.Equal, 1)
				.WithOneOfTerm(SystemFields.Key, oldBaseClasses.Select(k => k.Id));

			// The copy writes Key as the negated old class id, so a remapped row (positive key)
			// can never be confused with one still waiting to be remapped. Only rows with
			// Timestamp equal to 1 whose Key is one of the old base class ids are copied. Name,
			// start time and end time move to their new parameters.
			int executed = copyQuery.ExecuteNonQuery();
			// With no master rows copied, every later join would find nothing, so Run returns
			// here.
			if (executed == 0)
			{
				return;
			}

			// Замена класса на новый
			UpdateQueryBuilder.Create(newMaster, Database)
				.SetFieldValue(SystemFields.Key, ((PrimaryKey)newBaseClasses.Find(k => k.Guid == Keys.NewStartClass))
					.Id)
				.WithTerm(SystemFields.Key, OperationType.Equal, "-" + ((PrimaryKey)oldBaseClasses.Find(k => k.Guid == Keys.OldStartClass))
					.Id)
				.ExecuteNonQuery();

			// As with the start-class update just above, rows whose key is the negated old state
			// class id receive the new state class id.
			UpdateQueryBuilder.Create(newMaster, Database)
				.SetFieldValue(SystemFields.Key, ((PrimaryKey)newBaseClasses.Find(k => k.Guid == Keys.NewStateClass))
					.Id)
				.WithTerm(SystemFields.Key, OperationType.Equal, "-" + ((PrimaryKey)oldBaseClasses.Find(k => k.Guid == Keys.OldStateClass))
					.Id)
				.ExecuteNonQuery();

			// This catch-all must run after the start and state updates. For example, with old
			// start class 5 and another old class 9, the copy gives keys -5 and -9. The start
			// update turns -5 into the new start class id, and this update gives -9 the new base
			// class id. Running it first would give every row the base class.
			UpdateQueryBuilder.Create(newMaster, Database)
				.SetFieldValue(SystemFields.Key, ((PrimaryKey)newBaseClasses.Find(k => k.Guid == Keys.NewBaseClass))
					.Id)
				.WithTerm(SystemFields.Key, OperationType.LessThan, 0)
				.ExecuteNonQuery();

			// Иерархия
			ParameterGroup oldHierarchy = oldReference.Find(Keys.OldHierarchy);
			// Each dependent block is optional: it runs only if the old tree contains that group.
			if (oldHierarchy != null)
			{
				ParameterGroup newHierarchy = newReference.Find(Keys.NewHierarchy);

				// The alias "source" is what the helper's join terms and the field expressions
				// below refer to.
				copyQuery = InsertSelectQueryBuilder.Create(Table(newHierarchy), Table(oldHierarchy, "source"), Database);

				// Two join pairs with the suffixes "_child" and "_parent" map Id and ParentId
				// separately. They produce the aliases old_child/new_child and
				// old_parent/new_parent, all in one query.
				AddOldToNewIdJoin(copyQuery, SystemFields.Id, oldMaster, newMaster, "_child");
				AddOldToNewIdJoin(copyQuery, SystemFields.ParentId, oldMaster, newMaster, "_parent");

				// Id and ParentId come from the new master rows matched by Guid. Guid, number,
				// dates and branch values come from the source row, and Timestamp is written as 1.
				// A row is inserted only when both its child and its parent match new master rows
				// with Timestamp 1, because the WHERE terms require this.
				copyQuery
					.SetFieldValue(SystemFields.Id, Field("new_child", SystemFields.Id))
					.SetFieldValue(SystemFields.Guid, Field("source", SystemFields.Guid))
					.SetFieldValue(SystemFields.Number, Field("source", SystemFields.Number))
					.SetFieldValue(SystemFields.Timestamp, "1")
					.SetFieldValue(SystemFields.IntegrationGuid, Field("source", SystemFields.IntegrationGuid))
					.SetFieldValue(SystemFields.CreationDateTime, Field("source", SystemFields.CreationDateTime))
					.SetFieldValue(SystemFields.ModificationDateTime, Field("source", SystemFields.ModificationDateTime))
					.SetFieldValue(SystemFields.ParentId, Field("new_parent", SystemFields.Id))
					.SetFieldValue(SystemFields.ParentLink, Field("source", SystemFields.ParentLink))
					.SetFieldValue(
						newHierarchy.Parameters.Find(Keys.NewBranchGuid),
						Field("source", oldHierarchy.Parameters.Find(Keys.OldBranchGuid), 0))
					.SetFieldValue(
						newHierarchy.Parameters.Find(Keys.NewBranchName),
						Field("source", oldHierarchy.Parameters.Find(Keys.OldBranchName), 0))
					.WithTerm("source", SystemFields.Timestamp, OperationType.Equal, 1);

				copyQuery.ExecuteNonQuery();
			}

			// Состояния
			ParameterGroup oldStateParams = oldReference.Find(Keys.OldStateParams);
			if (oldStateParams != null)
			{
				ParameterGroup newStateParams = newReference.Find(Keys.NewStateParams);

				// State rows share their Id with their master row, so a single join pair on Id is
				// enough.
				copyQuery = InsertSelectQueryBuilder.Create(Table(newStateParams), Table(oldStateParams, "source"), Database);

				AddOldToNewIdJoin(copyQuery, SystemFields.Id, oldMaster, newMaster);

				// Id, Number, IntegrationGuid and the two dates are taken from the new master row,
				// not the source row. Only the state name and state GUID come from the old state
				// table, and no Guid column is set here.
				copyQuery
					.SetFieldValue(SystemFields.Id, Field("new", SystemFields.Id))
					.SetFieldValue(SystemFields.Number, Field("new", SystemFields.Number))
					.SetFieldValue(SystemFields.Timestamp, "1")
					.SetFieldValue(SystemFields.IntegrationGuid, Field("new", SystemFields.IntegrationGuid))
					.SetFieldValue(SystemFields.CreationDateTime, Field("new", SystemFields.CreationDateTime))
					.SetFieldValue(SystemFields.ModificationDateTime, Field("new", SystemFields.ModificationDateTime))
					.SetFieldValue(newStateParams.Parameters.Find(Keys.NewStateName), Field("source", oldStateParams.Parameters.Find(Keys.OldStateName), 0))
					.SetFieldValue(newStateParams.Parameters.Find(Keys.NewStateGuid), Field("source", oldStateParams.Parameters.Find(Keys.OldStateGuid), 0))
					.WithTerm("source", SystemFields.Timestamp, OperationType.Equal, 1);

				copyQuery.ExecuteNonQuery();
			}

			// Связь с настройками
			ParameterGroup oldProcessLink = oldReference.Find(Keys.OldProcessLink);
			if (oldProcessLink != null)
			{
				ParameterGroup newProcessLink = newReference.Find(Keys.NewProcessLink);

				copyQuery = InsertSelectQueryBuilder.Create(Table(newProcessLink), Table(oldProcessLink, "source"), Database);

				// The old link table refers to master objects through SearchReferenceId, so the
				// join maps that column through the string overload.
				AddOldToNewIdJoin(copyQuery, "SearchReferenceId", oldMaster, newMaster);

				// The roles are swapped. OwnerReferenceId becomes the new master id, and
				// SearchReferenceId takes the old row's OwnerReferenceId. Object ids, category and
				// field lists are copied as they are.
				copyQuery
					.SetFieldValue(Field("OwnerReferenceId"), Field("new", SystemFields.Id))
					.SetFieldValue(Field("SearchReferenceId"), Field("source", "OwnerReferenceId"))
					.SetFieldValue(Field("OwnerObjectId"), Field("source", "OwnerObjectId"))
					.SetFieldValue(Field("SearchObjectId"), Field("source", "SearchObjectId"))
					.SetFieldValue(Field("Category"), Field("source", "Category"))
					.SetFieldValue(Field("OwnerFields"), Field("source", "OwnerFields"))
					.SetFieldValue(Field("Fields"), Field("source", "Fields"));

				copyQuery.ExecuteNonQuery();
			}

			// Связь с ресурсами
			ParameterGroup oldResourcesLink = oldReference.Find(Keys.OldResourcesLink);
			if (oldResourcesLink != null)
			{
				ParameterGroup newResourcesLink = newReference.Find(Keys.NewResourcesLink);

				// Rows are copied within the same CrossLinks table, so the old rows stay in place
				// and new rows are added beside them.
				copyQuery = InsertSelectQueryBuilder.Create(Table(SystemTables.CrossLinks), Table(SystemTables.CrossLinks, "source"), Database);

				AddOldToNewIdJoin(copyQuery, "ClassIdA", oldMaster, newMaster);

				// The WHERE terms pick the rows linking the old resources group (IdA) to the old
				// master group (IdB). Their copies get the new group ids and the new master object
				// id in ClassIdA, found by joining the old ClassIdA through the master mapping.
				copyQuery
					.SetFieldValue(Field("IdA"), newResourcesLink.Key.Id.ToString())
					.SetFieldValue(Field("IdB"), newMaster.Key.Id.ToString())
					.SetFieldValue(Field("ClassIdA"), Field("new", SystemFields.Id))
					.SetFieldValue(Field("ClassIdB"), Field("source", "ClassIdB"))
					.SetFieldValue(Field("Name"), Field("source", "Name"))
					.SetFieldValue(Field("ShotName"), Field("source", "ShotName"))
					.SetFieldValue(Field("Sequence"), Field("source", "Sequence"))
					.SetFieldValue(Field("Integer"), Field("source", "Integer"))
					.SetFieldValue(Field("LinkFilter"), Field("source", "LinkFilter"))
					.SetFieldValue(Field("Description"), Field("source", "Description"))
					.WithTerm("source", "IdA", OperationType.Equal, oldResourcesLink.Key.Id)
					.WithTerm("source", "IdB", OperationType.Equal, oldMaster.Key.Id);

				copyQuery.ExecuteNonQuery();
			}

			// Исполнители
			ParameterGroup oldExecuters = oldReference.Find(Keys.OldExecuters);
			if (oldExecuters != null)
			{
				var newExecuters = newReference.Find(Keys.NewExecuters);

				// Index 0 of this tree gives the Key for every copied executer row, so the new
				// executers group needs at least one class.
				var newExecutersClass = classesGateway.GetClassTree(Guid.Empty, newExecuters.Key.Id);

				// This is a separate offset for executer Ids. Unlike the master copy, it is always
				// appended as "Id + newId".
				newId = ObjectIdsGenerator.GenerateObjectId(newExecuters, parameterGroupsGateway.Database);

				copyQuery = InsertSelectQueryBuilder.Create(Table(newExecuters), Table(oldExecuters, "source"), Database);

				AddOldToNewIdJoin(copyQuery, SystemFields.MasterObjectId, oldMaster, newMaster);

				// Guid is copied from the source row, which lets the executer link and comment
				// steps below find each new executer row by Guid. MasterObjectId, Number and
				// IntegrationGuid come from the new master row, and ChangeDateTime is set to the
				// current local time.
				copyQuery
					.SetFieldValue(SystemFields.Id, Field("source", SystemFields.Id) + " + " + newId)
					.SetFieldValue(SystemFields.Guid, Field("source", SystemFields.Guid))
					.SetFieldValue(SystemFields.MasterObjectId, Field("new", SystemFields.Id))
					.SetFieldValue(SystemFields.Number, Field("new", SystemFields.Number))
					.SetFieldValue(SystemFields.Timestamp, "1")
					.SetFieldValue(SystemFields.IntegrationGuid, Field("new", SystemFields.IntegrationGuid))
					.SetFieldValue(SystemFields.CreationDateTime, Field("source", SystemFields.CreationDateTime))
					.SetFieldValue(SystemFields.ModificationDateTime, Field("source", SystemFields.ModificationDateTime))
					.SetFieldValue(SystemFields.FolderId, Field("source", SystemFields.FolderId))
					.SetFieldValue(SystemFields.ChangeDateTime, copyQuery.Escape(DateTime.Now))
					.SetFieldValue(SystemFields.AuthorId, Field("source", SystemFields.AuthorId))
					.SetFieldValue(SystemFields.EditorId, Field("source", SystemFields.EditorId))
					.SetFieldValue(SystemFields.Key, newExecutersClass[0].Id.ToString())
					.WithTerm("source", SystemFields.Timestamp, OperationType.Equal, 1);

				copyQuery.ExecuteNonQuery();

				// Связь с исполнителем
				ParameterGroup oldExecuterLink = oldReference.Find(Keys.OldExecuterLink);
				if (oldExecuterLink != null)
				{
					ParameterGroup newExecuterLink = newReference.Find(Keys.NewExecuterLink);

					copyQuery = InsertSelectQueryBuilder.Create(Table(newExecuterLink), Table(oldExecuterLink, "source"), Database);

					// The owner is mapped through the executer groups rather than the master
					// groups, so this insert depends on the executer copy that ran just before.
					AddOldToNewIdJoin(copyQuery, "OwnerReferenceId", oldExecuters, newExecuters);

					copyQuery
						.SetFieldValue(Field("OwnerReferenceId"), Field("new", SystemFields.Id))
						.SetFieldValue(Field("SearchReferenceId"), Field("source", "SearchReferenceId"))
						.SetFieldValue(Field("OwnerObjectId"), Field("source", "OwnerObjectId"))
						.SetFieldValue(Field("SearchObjectId"), Field("source", "SearchObjectId"))
						.SetFieldValue(Field("Category"), Field("source", "Category"))
						.SetFieldValue(Field("OwnerFields"), Field("source", "OwnerFields"))
						.SetFieldValue(Field("Fields"), Field("source", "Fields"));

					copyQuery.ExecuteNonQuery();

					// The users group supplies the full-name parameter used to fill each
					// executer's name.
					ParameterGroup usersReference = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);

					// A correlated subquery returns, for the executer row being updated, the
					// SearchReferenceId of each of its new link rows, that is, the user ids it
					// points to.
					var rightsQuery = SelectQueryBuilder.Create(newExecuterLink, "link", Database)
						.AddField("link", "SearchReferenceId")
						.WithTerm("link", "OwnerReferenceId", OperationType.Equal, Table(newExecuters), SystemFields.Id);

					// The UPDATE uses the users table, aliased "u", as its FROM source, so each
					// executer row can read columns of a matching user.
					UpdateQueryBuilder namesQuery = UpdateQueryBuilder.Create(newExecuters, Database);
					namesQuery.FromTable = Table(usersReference, "u");

					// Each executer's name is set to the full name of a user whose Id is among
					// that executer's linked ids and whose Timestamp is 1.
					namesQuery
						.SetFieldValue(newExecuters.Parameters.Find(Keys.NewExecuterName), (object)Field("u", usersReference.Parameters.Find(SystemObjects.UserFullName), 0))
						.WithOneOfTerm("u", SystemFields.Id, rightsQuery)
						.WithTerm(
							"u", SystemFields.Timestamp,
							OperationType.Equal, "1")
						.ExecuteNonQuery();
				}

				// Комментарии исполнителей
				ParameterGroup newExecuterComments = newReference.Find(Keys.NewExecuterComments);

				// The comments get their own Id offset. This block runs whenever old executers
				// exist, even if the executer link group is missing.
				newId = ObjectIdsGenerator.GenerateObjectId(newExecuterComments, parameterGroupsGateway.Database);

				var newExecuterCommentsClass = classesGateway.GetClassTree(Guid.Empty, newExecuterComments.Key.Id);

				// Comments are read from the old executers table itself, since the old structure
				// stores the comment as a parameter of the executer row.
				copyQuery = InsertSelectQueryBuilder.Create(Table(newExecuterComments), Table(oldExecuters, "source"), Database);

				// The join goes straight to the new executers by Guid, because those rows kept
				// their source Guid. No old-to-new master mapping is needed.
				copyQuery.Select.AddJoin(newExecuters, "new")
					.On.AddTerm("new", SystemFields.Guid, OperationType.Equal, "source", SystemFields.Guid);

				// Each comment row gets a fresh Guid, an offset Id and the new executer as its
				// master, plus that row's Number and IntegrationGuid. Old executer rows whose
				// comment equals an empty string are skipped, so only non-empty comments produce
				// rows.
				copyQuery
					.SetFieldValue(SystemFields.Id, Field("source", SystemFields.Id) + " + " + newId)
					.SetFieldValue(SystemFields.Guid, SysFunc.NewGuid())
					.SetFieldValue(SystemFields.MasterObjectId, Field("new", SystemFields.Id))
					.SetFieldValue(SystemFields.Number, Field("new", SystemFields.Number))
					.SetFieldValue(SystemFields.Timestamp, "1")
					.SetFieldValue(SystemFields.IntegrationGuid, Field("new", SystemFields.IntegrationGuid))
					.SetFieldValue(SystemFields.CreationDateTime, Field("source", SystemFields.CreationDateTime))
					.SetFieldValue(SystemFields.ModificationDateTime, Field("source", SystemFields.ModificationDateTime))
					.SetFieldValue(SystemFields.FolderId, Field("source", SystemFields.FolderId))
					.SetFieldValue(SystemFields.ChangeDateTime, copyQuery.Escape(DateTime.Now))
					.SetFieldValue(SystemFields.AuthorId, Field("source", SystemFields.AuthorId))
					.SetFieldValue(SystemFields.EditorId, Field("source", SystemFields.EditorId))
					.SetFieldValue(SystemFields.Key, newExecuterCommentsClass[0].Id.ToString())
					.SetFieldValue(
						newExecuterComments.Parameters.Find(Keys.NewExecuterComment),
						Field("source", oldExecuters.Parameters.Find(Keys.OldExecuterComment), 0))
					.WithTerm("source", SystemFields.Timestamp, OperationType.Equal, 1)
					.WithTerm("new", SystemFields.Timestamp, OperationType.Equal, 1)
					.WithTerm("source", oldExecuters.Parameters.Find(Keys.OldExecuterComment), OperationType.NotEqual, Database.Escape(string.Empty));

				copyQuery.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// This helper adds two joins to the query's source row. The first finds the old row whose
		/// Id equals oldIdField, and the second finds the new row with the same Guid. Both aliases
		/// are then limited to Timestamp 1, so source rows without a matching pair are left out.
		/// The suffix lets one query hold several such pairs.
		/// </summary>
		private static void AddOldToNewIdJoin<TEnum>(
			InsertSelectQueryBuilder copyQuery,
			TEnum oldIdField,
			ParameterGroup oldReference,
			ParameterGroup newReference,
			string suffix = "")
			where TEnum : Enum
		{
			// The old-side alias is "old" plus the suffix, and it matches on the source row's id
			// column given by oldIdField.
			copyQuery.Select.AddJoin(oldReference, "old" + suffix)
				.On.AddTerm("old" + suffix, SystemFields.Id, OperationType.Equal, "source", oldIdField);

			// The old and new rows are matched by Guid, which the master copy carries over
			// unchanged.
			copyQuery.Select.AddJoin(newReference, "new" + suffix)
				.On.AddTerm("new" + suffix, SystemFields.Guid, OperationType.Equal, "old" + suffix, SystemFields.Guid);

			// These are WHERE terms, not join terms. Because a NULL never equals 1, any source row
			// whose old or new partner is not found is excluded.
			copyQuery.Where.AddTerm("old" + suffix, SystemFields.Timestamp, OperationType.Equal, 1);
			copyQuery.Where.AddTerm("new" + suffix, SystemFields.Timestamp, OperationType.Equal, 1);
		}

		/// <summary>
		/// The same joins for an id column of the old link tables, which is named by its old column name.
		/// </summary>
		private static void AddOldToNewIdJoin(
			InsertSelectQueryBuilder copyQuery,
			string oldIdField,
			ParameterGroup oldReference,
			ParameterGroup newReference)
		{
			// The aliases are fixed as "old" and "new" with no suffix, so this overload can be
			// used only once per query.
			copyQuery.Select.AddJoin(oldReference, "old")
				.On.AddTerm("old", SystemFields.Id, OperationType.Equal, "source", oldIdField);

			copyQuery.Select.AddJoin(newReference, "new")
				.On.AddTerm("new", SystemFields.Guid, OperationType.Equal, "old", SystemFields.Guid);

			copyQuery.Where.AddTerm("old", SystemFields.Timestamp, OperationType.Equal, 1);
			copyQuery.Where.AddTerm("new", SystemFields.Timestamp, OperationType.Equal, 1);
		}

		/// <summary>
		/// Returns true unconditionally.
		/// </summary>
		public override bool Visible
		{
			get { return true; }
		}

		/// <summary>
		/// Returns the resource text for this conversion.
		/// </summary>
		public override string ActionComment
		{
			get
			{
				return Strings.Texts.ProcessActionsDataSetConverting;
			}
		}

		#endregion
	}
}

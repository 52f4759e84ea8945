/*
 * Stores and reads settings rows and named views in the Settings table, together with their link
 * rows in SettingsViewUsers, SettingsConfigurations and SettingsDefaultViews. Application,
 * interface and context are kept as numeric IDs of SettingParameterNames rows, and GetNameId turns
 * a text name into that ID through a cache backed by FindOrAddName. Because FindOrAddName inserts
 * a name it cannot find, read methods can add name rows too. Each public method builds its queries
 * with the query builders and runs them inside a DatabaseSession. View readers then call
 * FillConfigurations and FillUsers to fill each item's Guid lists. SaveSettings collects its
 * writes into two batches, and the second batch deletes the default-view rows that the first one
 * flagged.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.ServerSetup.Configuration;

	/// <summary>
	/// Gateway over the Settings table and its link tables. Every query runs against the Database
	/// and Session held by the base Gateway, and Session.ConfigurationId and Session.Access supply
	/// the configuration and access filters.
	/// </summary>
	public class SettingsGateway : Gateway
	{
		public SettingsGateway(DatabaseGateway database, ClientSessionData session) :
			base(database, session)
		{
		}

		public SettingsGateway(Gateway gateway) :
			base(gateway)
		{
		}

		#region default

		/// <summary>
		/// Removes one settings row by Guid, deleting its SettingsDefaultViews rows first within
		/// the same DatabaseSession. Returns true only when the Settings delete reports at least
		/// one affected row; the count from the default-view delete is ignored.
		/// </summary>
		public bool DeleteSettings(Guid id)
		{
			DeleteQueryBuilder defaultViewsQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database);
			defaultViewsQuery.Where.AddTerm(Fields.SettingsDefaultViews.SettingsGuid, "=", defaultViewsQuery.Escape(id));

			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			query.Where.AddTerm(Fields.Settings.Guid, "=", query.Escape(id));

			using (new DatabaseSession(Database))
			{
				defaultViewsQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				return query.ExecuteNonQuery(false, IsolationLevel.Unspecified) > 0;
			}
		}

		/// <summary>
		/// Deletes SettingParameterNames rows that no Settings row uses any more. The top-level
		/// WHERE is set to OR, so a name row is removed when it matches any one of the three blocks
		/// that AddDeleteTerms adds, one block per name type.
		/// </summary>
		public static void DeleteUnusedNames(DatabaseGateway database)
		{
			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.SettingParameterNames, database);
			query.Where.LogicalOperator = LogicalOperatorType.Or;
			AddDeleteTerms(query, Fields.Settings.ApplicationID, SettingParameterNameType.Application);
			AddDeleteTerms(query, Fields.Settings.InterfaceID, SettingParameterNameType.Interface);
			AddDeleteTerms(query, Fields.Settings.ContextID, SettingParameterNameType.Context);
			using (new DatabaseSession(database))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Adds one AND block to the delete: Type must equal the given type, and PK must not be
		/// among the distinct values of the matching Settings column. Example: a Context name with
		/// PK 12 is deleted when no Settings row has ContextID 12, while an Interface name with PK
		/// 12 is judged only against InterfaceID.
		/// </summary>
		private static void AddDeleteTerms(DeleteQueryBuilder query, Fields.Settings field, SettingParameterNameType type)
		{
			TermBlock block = query.Where.AddBlock(LogicalOperatorType.And);
			block.AddTerm(Fields.SettingParameterNames.Type, "=", (int)type);

			var settings = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, query.Database);
			// Distinct keeps the subquery to one row per used ID.
			settings.Distinct = true;
			settings.AddField(field);

			// Setting Not on the returned term turns the membership test into a NOT IN on the
			// subquery.
			block.AddOneOfTerm(Fields.SettingParameterNames.PK, settings).Not = true;
		}

		#endregion

		#region default

		/// <summary>
		/// Looks up one settings row matching the key held in settings (application, interface,
		/// group, user, context, object, folder), copies its columns into that same object and
		/// returns it, or returns null when no row matches. With search false every key must match
		/// exactly. With search true, user, context and object also accept 0 as a shared fallback,
		/// view rows are filtered by configuration and access, and the sort order decides which
		/// single row Top 1 returns.
		/// </summary>
		public Settings GetSettings(Settings settings, bool search)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, "s", Database);
			query.Top = 1;
			query.AddField("s", Fields.Settings.Guid);
			query.AddField("s", Fields.Settings.Name);
			query.AddField("s", Fields.Settings.IsView);
			query.AddField("s", Fields.Settings.ViewID);
			query.AddField("s", Fields.Settings.UserID);
			query.AddField("s", Fields.Settings.ObjectID);
			query.AddField("s", Fields.Settings.FolderGUID);
			query.AddField("s", Fields.Settings.ContextID);
			query.AddField("s", Fields.Settings.Data);
			query.AddField("s", Fields.Settings.ShowOpenAsCommand);
			query.AddField("s", Fields.Settings.Comment);
			// GetNameId returns 0 for an empty name and otherwise resolves the name or creates it,
			// so even this read can insert into SettingParameterNames.
			query.Where.AddTerm("s", Fields.Settings.ApplicationID, "=", GetNameId(SettingParameterNameType.Application, settings.Application));
			query.Where.AddTerm("s", Fields.Settings.InterfaceID, "=", GetNameId(SettingParameterNameType.Interface, settings.Interface));
			query.Where.AddTerm("s", Fields.Settings.GroupID, "=", settings.GroupId);
			// Example: UserId 7 with search gives UserID IN (0, 7), so a shared row can stand in
			// for a missing personal one. UserId 0, or search false, requires an exact match.
			if (settings.UserId > 0 && search)
				query.Where.AddOneOfTerm("s", Fields.Settings.UserID, new[] { 0, settings.UserId });
			else
				query.Where.AddTerm("s", Fields.Settings.UserID, "=", settings.UserId);
			var contextId = GetNameId(SettingParameterNameType.Context, settings.Context);
			// Context uses the same fallback. An empty context yields ID 0, and then only
			// context-free rows match.
			if (contextId > 0 && search)
				query.Where.AddOneOfTerm("s", Fields.Settings.ContextID, new[] { 0, contextId });
			else
				query.Where.AddTerm("s", Fields.Settings.ContextID, "=", contextId);
			if (settings.ObjectId > 0 && search)
				query.Where.AddOneOfTerm("s", Fields.Settings.ObjectID, new[] { 0, settings.ObjectId });
			else
				query.Where.AddTerm("s", Fields.Settings.ObjectID, "=", settings.ObjectId);
			// FolderGuid always has to match exactly, with no fallback.
			query.Where.AddTerm("s", Fields.Settings.FolderGUID, "=", query.Escape(settings.FolderGuid));

			if (search)
			{
				// Left joins keep a settings row even when it has no link, and the ON conditions
				// decide which link rows may join. Here only the configuration link for
				// Session.ConfigurationId can join, with a NULL ConfigurationID treated as 0.
				var joinConfiguration = query.AddJoin(SystemTables.SettingsConfigurations, "sc", JoinType.LeftOuter);
				joinConfiguration.On.AddTerm("sc", Fields.SettingsConfigurations.SettingsGuid, "=", "s", Fields.Settings.Guid);
				joinConfiguration.On.AddTerm(SysFunc.IsNull(Field("sc", Fields.SettingsConfigurations.ConfigurationID), "0"), "=", Session.ConfigurationId);

				var joinViewUsers = query.AddJoin(SystemTables.SettingsViewUsers, "svu", JoinType.LeftOuter);
				joinViewUsers.On.AddTerm("svu", Fields.SettingsViewUsers.SettingsGuid, "=", "s", Fields.Settings.Guid);
				// A view-user row joins only when its UserID is one of
				// Session.Access.UserGroupIDs. So svu is NULL when the view has no entry for the
				// current user or any of their groups.
				joinViewUsers.On.AddOneOfTerm(SysFunc.IsNull(Field("svu", Fields.SettingsViewUsers.UserID), "0"), Session.Access.UserGroupIDs);

				joinConfiguration = query.AddJoin(SystemTables.SettingsDefaultViews, "sdv", JoinType.LeftOuter);
				joinConfiguration.On.AddTerm("sdv", Fields.SettingsDefaultViews.SettingsGuid, "=", "s", Fields.Settings.Guid);
				// With no current configuration, only default-view rows for configuration 0 (or
				// NULL) join. With configuration 3, rows for 0 or 3 join, and the sort below ranks
				// the row for 3 higher.
				if (Session.ConfigurationId == 0)
					joinConfiguration.On.AddTerm(SysFunc.IsNull(Field("sdv", Fields.SettingsDefaultViews.ConfigurationID), "0"), "=", Session.ConfigurationId);
				else
					joinConfiguration.On.AddOneOfTerm(SysFunc.IsNull(Field("sdv", Fields.SettingsDefaultViews.ConfigurationID), "0"), new[] { 0, Session.ConfigurationId });

				TermBlock block;
				// Search-mode filter. Non-view rows need IsView 0 and, for a personal lookup, a
				// ConfigurationID (NULL read as 0) equal to the session's. View rows need IsView 1
				// plus one matching configuration-use case and one matching access case, built in
				// the nested blocks below.
				var blockOR1 = query.Where.AddBlockInversed();

				block = blockOR1.AddBlockInversed();
				block.AddTerm("s", Fields.Settings.IsView, "=", 0);
				if (settings.UserId > 0)
					block.AddTerm(SysFunc.IsNull(Field("s", Fields.Settings.ConfigurationID), "0"), "=", Session.ConfigurationId);

				TermBlock blockAND = blockOR1.AddBlockInversed();
				blockAND.AddTerm("s", Fields.Settings.IsView, "=", 1);
				TermBlock blockOR2 = blockAND.AddBlockInversed();
				block = blockOR2.AddBlockInversed();
				block.AddTerm("s", Fields.Settings.ConfigurationUseType, "=", (int)ConfigurationUseType.DeniedForConfigurationList);
				// The configuration ID sits in the join condition, so a NULL here means no link
				// row for the current configuration. DeniedForConfigurationList views need no link and
				// AllowedOnlyForConfigurationList views need one.
				block.AddTerm("sc", Fields.SettingsConfigurations.SettingsGuid, "IS", "NULL");
				block = blockOR2.AddBlockInversed();
				block.AddTerm("s", Fields.Settings.ConfigurationUseType, "=", (int)ConfigurationUseType.AllowedOnlyForConfigurationList);
				block.AddTerm("sc", Fields.SettingsConfigurations.SettingsGuid, "IS NOT", "NULL");

				TermBlock blockOR3 = blockAND.AddBlockInversed();
				block = blockOR3.AddBlockInversed();
				// AllAccessed views pass when no view-user row joined for the user or their
				// groups, and SelectedAccess views pass when one did.
				block.AddTerm("s", Fields.Settings.AccessType, "=", (int)SettingsViewAccessType.AllAccessed);
				block.AddTerm("svu", Fields.SettingsViewUsers.SettingsGuid, "IS", "NULL");
				block = blockOR3.AddBlockInversed();
				block.AddTerm("s", Fields.Settings.AccessType, "=", (int)SettingsViewAccessType.SelectedAccess);
				block.AddTerm("svu", Fields.SettingsViewUsers.SettingsGuid, "IS NOT", "NULL");

				// Descending IsView puts view rows ahead of plain settings.
				query.AddOrder("s", Fields.Settings.IsView, SortOrder.Descending);

				// Sorts rows with no matching default view last, because the product is then 0.
				// With a default-view row the value is (ConfigurationID + 1) * PK: PK 5 with no
				// configuration gives 1 * 5 = 5, and PK 5 with configuration 3 gives 4 * 5 = 20.
				var sdv = "(" + SysFunc.IsNull(Field("sdv", Fields.SettingsDefaultViews.ConfigurationID), "0") + " + 1)";
				var pk = SysFunc.IsNull(Field("sdv", Fields.SettingsDefaultViews.PK), "0");
				query.AddOrder(sdv + " * " + pk, SortOrder.Descending);

				// Remaining ties break toward UserID, ContextID and ObjectID 0, because ascending
				// order puts the shared value 0 before a specific ID.
				query.AddOrder("s", Fields.Settings.UserID, SortOrder.Ascending);
				query.AddOrder("s", Fields.Settings.ContextID, SortOrder.Ascending);
				query.AddOrder("s", Fields.Settings.ObjectID, SortOrder.Ascending);
			}
			else if (settings.UserId > 0)
			{
				// An exact personal lookup must also match the session configuration; a row with
				// NULL ConfigurationID counts as configuration 0.
				query.Where.AddTerm(SysFunc.IsNull(Field("s", Fields.Settings.ConfigurationID), "0"), "=", Session.ConfigurationId);
			}

			using (new DatabaseSession(Database))
			{
				using (var reader = query.ExecuteReader())
				{
					if (!reader.Read())
						return null;

					// Column order follows the AddField calls above: Guid, Name, IsView, ViewID,
					// UserID, ObjectID, FolderGUID, ContextID, Data, ShowOpenAsCommand, Comment.
					int index = 0;
					settings.Id = reader.GetGuid(index++);
					settings.Name = reader.GetString(index++);
					settings.IsView = reader.GetInt32(index++) > 0;
					// By the time the ternary reads, index++ has already moved past ViewID, hence
					// index - 1. A NULL ViewID becomes Guid.Empty.
					settings.ViewId = reader.IsDBNull(index++) ? Guid.Empty : reader.GetGuid(index - 1);
					// UserId and ObjectId are overwritten with the found row's values, so after a
					// fallback match they can be 0 rather than the requested IDs.
					settings.UserId = reader.GetInt32(index++);
					settings.ObjectId = reader.GetInt32(index++);
					settings.FolderGuid = reader.GetGuid(index++);
					// ContextID is read only to clear Context when the found row has no context; a
					// nonzero ID leaves the caller's Context string as it was.
					if (reader.GetInt32(index++) == 0)
						settings.Context = string.Empty;
					settings.Data = reader.GetString(index++);
					settings.ShowOpenAsCommand = reader.GetInt32(index++) > 0;
					settings.Comment = reader.GetString(index++);
				}
			}

			return settings;
		}

		/// <summary>
		/// Counts Settings rows with the given Guid and returns true when there is at least one.
		/// </summary>
		public bool SettingsExists(Guid guid)
		{
			SelectQueryBuilder quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			quer.AddField(SysFunc.Count(Field<Fields.Settings>(Fields.Settings.Guid)));
			quer.Where.AddTerm(Fields.Settings.Guid, "=", quer.Escape(guid));
			using (new DatabaseSession(Database))
			{
				return quer.ExecuteInt(false) > 0;
			}
		}

		/// <summary>
		/// Inserts or updates one settings row and, for views, rewrites its view-user,
		/// configuration and default-view links. Returns the row Guid, which is also stored in
		/// settings.Id. A row counts as new when Id is empty or no row with that Id exists. A new
		/// non-view personal setting is first matched against an existing row with the same key and
		/// session configuration; if one is found, its Guid is reused and the save becomes an
		/// update.
		/// </summary>
		public Guid SaveSettings(Settings settings, bool updateData)
		{
			bool isNew = settings.Id == Guid.Empty;

			using (var session = new DatabaseSession(Database))
			{
				if (isNew)
				{
					// The Guid is assigned before any query is built, because every later insert
					// and link row uses settings.Id.
					settings.Id = Guid.NewGuid();
				}
				else
				{
					// A caller-supplied Id that is not yet in the table is still inserted under
					// that Id.
					isNew = !SettingsExists(settings.Id);
				}

				// Example: a setting saved with an empty Id for user 7 finds the existing non-view
				// row for user 7 with the same group, object, names, folder and configuration.
				// That row's Guid replaces the freshly generated one, and the save becomes an
				// UPDATE instead of a duplicate INSERT.
				if (isNew && !settings.IsView && settings.UserId > 0)
				{
					SelectQueryBuilder quer;
					Guid id;
					quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
					quer.AddField(Fields.Settings.Guid);
					quer.Where.AddTerm(Fields.Settings.IsView, "=", 0);
					quer.Where.AddTerm(Fields.Settings.UserID, "=", settings.UserId);
					quer.Where.AddTerm(Fields.Settings.GroupID, "=", settings.GroupId);
					quer.Where.AddTerm(Fields.Settings.ObjectID, "=", settings.ObjectId);
					quer.Where.AddTerm(Fields.Settings.ApplicationID, "=", GetNameId(SettingParameterNameType.Application, settings.Application));
					quer.Where.AddTerm(Fields.Settings.InterfaceID, "=", GetNameId(SettingParameterNameType.Interface, settings.Interface));
					quer.Where.AddTerm(Fields.Settings.ContextID, "=", GetNameId(SettingParameterNameType.Context, settings.Context));
					quer.Where.AddTerm(Fields.Settings.FolderGUID, "=", quer.Escape(settings.FolderGuid));
					if (settings.UserId > 0)
						quer.Where.AddTerm(SysFunc.IsNull(Field(Fields.Settings.ConfigurationID), "0"), "=", Session.ConfigurationId);
					id = quer.ExecuteScalar<Guid>(false);
					// A Guid.Empty result leaves the row marked as new; any other result is the
					// existing row to update.
					isNew = id == Guid.Empty;
					if (!isNew)
						settings.Id = id;
				}
			}

			// sq is either an INSERT or an UPDATE, and the SetFieldValue calls below apply to
			// both.
			FieldValuesQueryBuilder sq;

			if (isNew)
			{
				sq = InsertQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
				sq.SetFieldValue(Fields.Settings.Guid, sq.Escape(settings.Id));
				// GroupID is written only on insert, so an update never moves a row to another
				// group.
				sq.SetFieldValue(Fields.Settings.GroupID, settings.GroupId);
			}
			else
			{
				sq = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
				sq.Where.AddTerm(Fields.Settings.Guid, "=", sq.Escape(settings.Id));
			}
			// InterfaceID is written on every save, whether insert or update.
			sq.SetFieldValue(Fields.Settings.InterfaceID, GetNameId(SettingParameterNameType.Interface, settings.Interface));
			if (settings.IsView)
			{
				// Name falls back to an empty string when null and is escaped with a 255 length
				// argument.
				sq.SetFieldValue(Fields.Settings.Name, sq.Escape(settings.Name ?? string.Empty, 255));
				sq.SetFieldValue(Fields.Settings.Comment, sq.Escape(settings.Comment));
				sq.SetFieldValue(Fields.Settings.IsView, 1);
				sq.SetFieldValue(Fields.Settings.ConfigurationUseType, (int)settings.ConfigurationUseType);
				sq.SetFieldValue(Fields.Settings.AccessType, (int)settings.AccessType);
			}
			else
			{
				// For non-views, an empty ViewId is stored as SQL NULL, which GetSettings reads
				// back as Guid.Empty.
				if (settings.ViewId == Guid.Empty)
					sq.SetFieldValue(Fields.Settings.ViewID, "NULL");
				else
					sq.SetFieldValue(Fields.Settings.ViewID, sq.Escape(settings.ViewId));
				// Personal non-view settings are tied to the session's configuration. Shared ones
				// (UserId 0) do not have ConfigurationID set here.
				if (settings.UserId > 0)
					sq.SetFieldValue(Fields.Settings.ConfigurationID, Session.ConfigurationId);
			}
			// Key columns are written on insert, and for views on every save. An update of a plain
			// setting keeps its stored user, object, folder, application, context and
			// ShowOpenAsCommand.
			if (isNew || settings.IsView)
			{
				sq.SetFieldValue(Fields.Settings.UserID, settings.UserId);
				sq.SetFieldValue(Fields.Settings.ObjectID, settings.ObjectId);
				sq.SetFieldValue(Fields.Settings.FolderGUID, sq.Escape(settings.FolderGuid));
				sq.SetFieldValue(Fields.Settings.ApplicationID, GetNameId(SettingParameterNameType.Application, settings.Application));
				sq.SetFieldValue(Fields.Settings.ContextID, GetNameId(SettingParameterNameType.Context, settings.Context));
				sq.SetFieldValue(Fields.Settings.ShowOpenAsCommand, settings.ShowOpenAsCommand ? 1 : 0);
			}

			UpdateQueryBuilder dq = null;
			// Data is written by a separate UPDATE added after sq in the batch. On insert, the row
			// therefore already exists when this update looks for its Guid.
			if (updateData)
			{
				dq = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
				dq.Where.AddTerm(Fields.Settings.Guid, "=", dq.Escape(settings.Id));
				dq.SetFieldValue(Fields.Settings.Data, dq.Escape(settings.Data));
			}

			// Two batches are used. batch holds the row writes and link rewrites. deleteBatch runs
			// after it and physically removes the default-view rows flagged IsDeleted = '1'.
			var batch = new Batch(Database);
			var deleteBatch = new Batch(Database);

			batch.AddQuery(sq);
			if (dq != null)
				batch.AddQuery(dq);

			if (settings.IsView)
			{
				// Re-saving an existing view first deletes all of its view-user and configuration
				// links. They are re-inserted below from settings.Users and
				// settings.Configurations, so an empty list leaves none.
				if (!isNew)
				{
					DeleteQueryBuilder dq2;
					dq2 = DeleteQueryBuilder.Create<SystemTables>(SystemTables.SettingsViewUsers, Database);
					dq2.Where.AddTerm(Fields.SettingsViewUsers.SettingsGuid, "=", dq2.Escape(settings.Id));
					batch.AddQuery(dq2);
					dq2 = DeleteQueryBuilder.Create<SystemTables>(SystemTables.SettingsConfigurations, Database);
					dq2.Where.AddTerm(Fields.SettingsConfigurations.SettingsGuid, "=", dq2.Escape(settings.Id));
					batch.AddQuery(dq2);
					var dv = UpdateQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database)
						.SetFieldValue(Fields.SettingsDefaultViews.IsDeleted, '1')
						.WithTerm(Fields.SettingsDefaultViews.SettingsGuid, "=", Database.Escape(settings.Id));
					// Default-view links are flagged rather than deleted, and only when the caller
					// supplied DefaultConfigurations for a shared view (UserId 0); otherwise they
					// stay untouched.
					if (settings.DefaultConfigurations != null && settings.UserId == 0)
						batch.AddQuery(dv);
				}
				// User Guids are mapped to record PKs in the users parameter group, and one
				// multi-row insert adds a SettingsViewUsers row for each user found. Guids that
				// match no user record produce no row.
				if (!settings.Users.IsNullOrEmpty())
				{
					ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, null);
					var usersGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);

					using (new DatabaseSession(Database))
					{
						var csq = SelectQueryBuilder.Create(usersGroup, Database);
						csq.AddField(SystemFields.PK);
						csq.Where.AddOneOfTerm(SystemFields.Guid, settings.Users);

						var userIds = csq.ExecuteList<int>();
						var isq = InsertQueryBuilder.Create<SystemTables>(SystemTables.SettingsViewUsers, Database);
						// The insert is sized for userIds.Count rows: UserID takes one value per
						// row, and SettingsGuid repeats the view's Guid that many times.
						isq.UseMultipleOptions(userIds.Count);
						isq.SetFieldValues(Fields.SettingsViewUsers.UserID, userIds);
						isq.SetFieldOneValues(Fields.SettingsViewUsers.SettingsGuid, isq.Escape(settings.Id), userIds.Count);
						batch.AddQuery(isq);
					}
				}
				if (settings.Configurations != null)
				{
					// The HashSet drops duplicate Guids. The insert-select copies PK and Guid from
					// ClientConfigurations for each listed Guid, so a Guid with no configuration
					// row adds nothing.
					var gr = new HashSet<Guid>(settings.Configurations);
					if (gr.Count > 0)
					{
						var isq = InsertSelectQueryBuilder
							.Create(Table<SystemTables>(SystemTables.SettingsConfigurations),
								Table<SystemTables>(SystemTables.ClientConfigurations),
								Database)
							.SetFieldValue(Fields.SettingsConfigurations.SettingsGuid, Database.Escape(settings.Id))
							.SetFieldValue(Fields.SettingsConfigurations.ConfigurationID, Fields.ClientConfigurations.PK)
							.SetFieldValue(Fields.SettingsConfigurations.ConfigurationGuid, Fields.ClientConfigurations.Guid)
							.WithOneOfTerm(Fields.ClientConfigurations.Guid, gr);
						batch.AddQuery(isq);
					}
				}
				// Default-view links are rebuilt only for shared views (UserId 0), and only when
				// DefaultConfigurations is not null.
				if (settings.DefaultConfigurations != null && settings.UserId == 0)
				{
					var gr = new HashSet<Guid>(settings.DefaultConfigurations);
					// Guid.Empty in the list marks the default that has no configuration. It is
					// inserted directly with an empty ConfigurationGuid and no ConfigurationID,
					// then removed from the set so the insert-select below handles only real
					// configurations.
					if (gr.Contains(Guid.Empty))
					{
						var isq = InsertQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database)
							.SetFieldValue(Fields.SettingsDefaultViews.SettingsGuid, Database.Escape(settings.Id))
							.SetFieldValue(Fields.SettingsDefaultViews.ConfigurationGuid, Database.Escape(Guid.Empty));
						batch.AddQuery(isq);
						gr.Remove(Guid.Empty);
					}
					if (gr.Count > 0)
					{
						// Real configurations get ConfigurationID and ConfigurationGuid copied
						// from ClientConfigurations, as the configuration links above do.
						var dsq = InsertSelectQueryBuilder
							.Create(Table<SystemTables>(SystemTables.SettingsDefaultViews),
								Table<SystemTables>(SystemTables.ClientConfigurations),
								Database)
							.SetFieldValue(Fields.SettingsDefaultViews.SettingsGuid, Database.Escape(settings.Id))
							.SetFieldValue(Fields.SettingsDefaultViews.ConfigurationID, Fields.ClientConfigurations.PK)
							.SetFieldValue(Fields.SettingsDefaultViews.ConfigurationGuid, Fields.ClientConfigurations.Guid)
							.WithOneOfTerm(Fields.ClientConfigurations.Guid, gr);
						batch.AddQuery(dsq);
					}

					{
						// Формируем условие для удаления для вставленных GUID'ов
						var select = (SelectQueryBuilder)SelectQueryBuilder
							.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database)
							.AddField(SysFunc.IsNull(Field(Fields.SettingsDefaultViews.ConfigurationID), "0"))
							.WithTerm(Fields.SettingsDefaultViews.SettingsGuid, "=", Database.Escape(settings.Id));

						// Формируем условие для удаления для не вставленных (NOT) GUID'ов
						var select2 = (SelectQueryBuilder)SelectQueryBuilder
							.Create<SystemTables>(SystemTables.Settings, Database)
							.AddField(Fields.Settings.Guid)
							.WithTerm(Fields.Settings.IsView, "=", 1)
							.WithTerm(Fields.Settings.UserID, "=", 0)
							.WithTerm(Fields.Settings.GroupID, "=", settings.GroupId)
							.WithTerm(Fields.Settings.InterfaceID, "=", GetNameId(SettingParameterNameType.Interface, settings.Interface))
							.WithTerm(Fields.Settings.Guid, "<>", Database.Escape(settings.Id))
							.WithTerm(Fields.Settings.ApplicationID, "=", GetNameId(SettingParameterNameType.Application, settings.Application));

						// определяем запрос для объединения
						var dsq = UpdateQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database)
							.SetFieldValue(Fields.SettingsDefaultViews.IsDeleted, '1')
							.WithOneOfTerm(
								Fields.SettingsDefaultViews.SettingsGuid, select2)
							.WithOneOfTerm(SysFunc.IsNull(Field(Fields.SettingsDefaultViews.ConfigurationID), "0"), select);
						// Example: if this view now has a default-view row for configuration 3,
						// any other shared view in the same group, interface and application that
						// also has a default-view row for configuration 3 gets that row flagged
						// IsDeleted. The subquery runs after the inserts in the same batch, so it
						// sees the new rows.
						batch.AddQuery(dsq);
					}
				}

				// Added to deleteBatch, so it runs after batch. It removes every
				// SettingsDefaultViews row flagged IsDeleted = '1' in the table, not only this
				// view's.
				var fq = DeleteQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database)
							 .WithTerm(Fields.SettingsDefaultViews.IsDeleted, "=", '1');

				deleteBatch.AddQuery(fq);
			}

			// Views run both batches under a name; plain settings pass null. If batch throws,
			// deleteBatch is never executed.
			batch.Execute(settings.IsView ? "SaveSettings" : null);
			deleteBatch.Execute(settings.IsView ? "SaveSettings.Delete" : null);

			return settings.Id;
		}

		/// <summary>
		/// Reads every shared (UserID 0) setting and view of one group for export, with
		/// application, interface and context returned as names rather than IDs. It then fills each
		/// item's configuration, default-configuration and user Guid lists.
		/// </summary>
		public List<Settings> GetExportSettings(int groupId)
		{
			List<Settings> settingsList = new List<Settings>();
			using (new DatabaseSession(Database))
			{
				SelectQueryBuilder quer;
				quer = SelectQueryBuilder.Create(SystemTables.Settings, "s", Database);
				var app = quer.AddJoin(SystemTables.SettingParameterNames, "application", JoinType.LeftOuter);
				app.On.AddTerm("application", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Application);
				app.On.AddTerm("application", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.ApplicationID);
				// Interface uses an inner join, so a row whose InterfaceID has no Interface name
				// row is left out. Application and context use left joins, and a missing name is
				// read as an empty string.
				var intr = quer.AddJoin(SystemTables.SettingParameterNames, "interface", JoinType.Inner);
				intr.On.AddTerm("interface", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Interface);
				intr.On.AddTerm("interface", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.InterfaceID);
				var cont = quer.AddJoin(SystemTables.SettingParameterNames, "context", JoinType.LeftOuter);
				cont.On.AddTerm("context", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Context);
				cont.On.AddTerm("context", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.ContextID);
				quer.Where.AddTerm("s", Fields.Settings.GroupID, "=", groupId);
				quer.Where.AddTerm("s", Fields.Settings.UserID, "=", 0);
				// Walks all 17 Fields.Settings values in enum order, so reader index i is column
				// i. The three name-ID columns are replaced by the joined Name values, which is
				// why indexes 8, 9 and 10 are read as strings.
				for (int i = 0; i < 17; i++)
					switch ((Fields.Settings)i)
					{
						case Fields.Settings.ApplicationID:
							quer.AddField("application", Fields.SettingParameterNames.Name);
							break;
						case Fields.Settings.InterfaceID:
							quer.AddField("interface", Fields.SettingParameterNames.Name);
							break;
						case Fields.Settings.ContextID:
							quer.AddField("context", Fields.SettingParameterNames.Name);
							break;
						default:
							quer.AddField("s", (Fields.Settings)i);
							break;
					}
				// Not every selected column is mapped; UserId, for example, is not read.
				using (DbDataReader reader = quer.ExecuteReader())
					while (reader.Read())
						settingsList.Add(new Settings
						{
							Id = reader.GetGuid(0),
							Name = reader.GetString(1),
							IsView = reader.GetInt32(2) > 0,
							GroupId = groupId,
							ObjectId = reader.GetInt32(6),
							FolderGuid = reader.GetGuid(7),
							Interface = reader.GetNullableStringAsEmpty(9),
							Application = reader.GetNullableStringAsEmpty(8),
							Context = reader.GetNullableStringAsEmpty(10),
							Data = reader.GetString(13),
							ShowOpenAsCommand = reader.GetInt32(14) > 0,
							ConfigurationUseType = (ConfigurationUseType)reader.GetInt32(12),
							Configurations = new List<Guid>(),
							DefaultConfigurations = new List<Guid>(),
							AccessType = (SettingsViewAccessType)reader.GetInt32(15),
							Comment = reader.GetString(16),
							Users = new List<Guid>()
						});

				// The lists were set to empty in the initializer, so these calls only add to them.
				// Both run inside the same DatabaseSession as the main read.
				FillConfigurations(settingsList);
				FillUsers(settingsList);
			}

			return settingsList;
		}

		/// <summary>
		/// Returns the views visible for a group, interface and application, including shared
		/// fallbacks, since context, object and user also accept 0. Data is loaded only when
		/// loadData is true. Unless the caller is an administrator exempt from access checks, views
		/// are also filtered by configuration and by user access.
		/// </summary>
		public List<Settings> GetViews(int groupId, string interfaceName, string application, string context,
			int objectId, Guid folderGuid, int userId, bool loadData = false)
		{
			SelectQueryBuilder quer;
			quer = SelectQueryBuilder.Create(SystemTables.Settings, Database);
			// When data is not loaded, the Data column is replaced by a NULL literal. All 17
			// column positions are kept, so reader indexes stay fixed, and GetNullableStringAsNull
			// then yields null.
			for (int i = 0; i < 17; i++)
				if (!loadData && i == (int)Fields.Settings.Data)
					quer.AddField("NULL");
				else
					quer.AddField((Fields.Settings)i);
			quer.Where.AddTerm(Fields.Settings.IsView, "=", 1);
			quer.Where.AddTerm(Fields.Settings.GroupID, "=", groupId);
			quer.Where.AddTerm(Fields.Settings.InterfaceID, "=", GetNameId(SettingParameterNameType.Interface, interfaceName));
			quer.Where.AddTerm(Fields.Settings.ApplicationID, "=", GetNameId(SettingParameterNameType.Application, application));
			// Example: a context resolving to ID 4 matches ContextID 0 or 4. An empty context
			// matches only 0 and never creates a name row.
			if (string.IsNullOrEmpty(context))
				quer.Where.AddTerm(Fields.Settings.ContextID, "=", 0);
			else
				quer.Where.AddOneOfTerm(Fields.Settings.ContextID, new[] { 0, GetNameId(SettingParameterNameType.Context, context) });

			if (objectId > 0)
				quer.Where.AddOneOfTerm(Fields.Settings.ObjectID, new[] { 0, objectId });
			else
				quer.Where.AddTerm(Fields.Settings.ObjectID, "=", 0);
			quer.Where.AddTerm(Fields.Settings.FolderGUID, "=", quer.Escape(folderGuid));

			if (userId > 0)
				quer.Where.AddOneOfTerm(Fields.Settings.UserID, new[] { 0, userId });
			else
				quer.Where.AddTerm(Fields.Settings.UserID, "=", 0);

			// Access filtering is skipped only for an administrator, and only when
			// AccessGateway.AccessRightsChecksAdmins is false.
			if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
			{
				var settingsConfigurations = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingsConfigurations, Database);
				settingsConfigurations.AddField(Fields.SettingsConfigurations.SettingsGuid);
				settingsConfigurations.Where.AddTerm(SysFunc.IsNull(Field(Fields.SettingsConfigurations.ConfigurationID), "0"), "=", Session.ConfigurationId);

				TermBlock block;
				// Configuration filter, written as IN and NOT IN subqueries on
				// SettingsConfigurations for the session configuration instead of the joins
				// GetSettings uses. With userId > 0, a term on the caller's own UserID is placed
				// in this block alongside the two configuration cases.
				var blockOR4 = quer.Where.AddBlockInversed();
				if (userId > 0)
				{
					blockOR4.AddTerm(Fields.Settings.UserID, "=", userId);
				}

				block = blockOR4.AddBlockInversed();
				block.AddTerm(Fields.Settings.ConfigurationUseType, "=", (int)ConfigurationUseType.DeniedForConfigurationList);
				block.AddOneOfTerm(Fields.Settings.Guid, settingsConfigurations).Not = true;

				block = blockOR4.AddBlockInversed();
				block.AddTerm(Fields.Settings.ConfigurationUseType, "=", (int)ConfigurationUseType.AllowedOnlyForConfigurationList);
				block.AddOneOfTerm(Fields.Settings.Guid, settingsConfigurations);

				var settingsViewUsers = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingsViewUsers, Database);
				settingsViewUsers.AddField(Fields.SettingsViewUsers.SettingsGuid);
				settingsViewUsers.Where.AddOneOfTerm(Fields.SettingsViewUsers.UserID, Session.Access.UserGroupIDs);

				// Access filter: AllAccessed views need no SettingsViewUsers row for the session's
				// user group IDs, and SelectedAccess views need one.
				var blockOR3 = quer.Where.AddBlockInversed();

				block = blockOR3.AddBlockInversed();
				block.AddTerm(Fields.Settings.AccessType, "=", (int)SettingsViewAccessType.AllAccessed);
				block.AddOneOfTerm(Fields.Settings.Guid, settingsViewUsers).Not = true;

				block = blockOR3.AddBlockInversed();
				block.AddTerm(Fields.Settings.AccessType, "=", (int)SettingsViewAccessType.SelectedAccess);
				block.AddOneOfTerm(Fields.Settings.Guid, settingsViewUsers);
			}

			List<Settings> settingsList = new List<Settings>();
			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = quer.ExecuteReader())
					while (reader.Read())
					{
						// Interface, Application and Context are filled from the arguments, not
						// from names in the table. A nonzero stored ID means the row matched the
						// requested name; 0 means the shared value and is reported as an empty
						// string.
						Settings settings = new Settings
						{
							Id = reader.GetGuid(0),
							Name = reader.GetString(1),
							UserId = reader.GetInt32(4),
							GroupId = groupId,
							ObjectId = reader.GetInt32(6),
							FolderGuid = reader.GetGuid(7),
							Interface = reader.GetInt32(9) == 0 ? string.Empty : interfaceName,
							Application = reader.GetInt32(8) == 0 ? string.Empty : application,
							Context = reader.GetInt32(10) == 0 ? string.Empty : context,
							ConfigurationUseType = (ConfigurationUseType)reader.GetInt32(12),
							Data = reader.GetNullableStringAsNull(13),
							ShowOpenAsCommand = reader.GetInt32(14) > 0,
							Configurations = new List<Guid>(),
							DefaultConfigurations = new List<Guid>(),
							AccessType = (SettingsViewAccessType)reader.GetInt32(15),
							Comment = reader.GetString(16),
							Users = new List<Guid>(),
							IsView = true
						};
						settingsList.Add(settings);
					}

				FillConfigurations(settingsList);
				FillUsers(settingsList);
			}

			return settingsList;
		}

		/// <summary>
		/// Lists the shared views stored for one working page within one application; the page's
		/// context name is "WP_" followed by the page Guid. Names are compared as text through the
		/// joins, so unlike GetViews no name rows are created and no access or configuration filter
		/// applies.
		/// </summary>
		public List<Settings> GetWorkingPageViews(Guid workingPageGuid, string application)
		{
			// string.Format writes the Guid in its default hyphenated form, and that text must
			// match the stored context name exactly.
			string context = string.Format("WP_{0}", workingPageGuid);
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, "s", Database);
			var app = query.AddJoin(SystemTables.SettingParameterNames, "application", JoinType.LeftOuter);
			app.On.AddTerm("application", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Application);
			app.On.AddTerm("application", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.ApplicationID);
			var intr = query.AddJoin(SystemTables.SettingParameterNames, "interface", JoinType.Inner);
			intr.On.AddTerm("interface", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Interface);
			intr.On.AddTerm("interface", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.InterfaceID);
			var cont = query.AddJoin(SystemTables.SettingParameterNames, "context", JoinType.LeftOuter);
			cont.On.AddTerm("context", Fields.SettingParameterNames.Type, "=", (int)SettingParameterNameType.Context);
			cont.On.AddTerm("context", Fields.SettingParameterNames.PK, "=", "s", Fields.Settings.ContextID);
			for (int i = 0; i < 17; i++)
				switch ((Fields.Settings)i)
				{
					case Fields.Settings.ApplicationID:
						query.AddField("application", Fields.SettingParameterNames.Name);
						break;
					case Fields.Settings.InterfaceID:
						query.AddField("interface", Fields.SettingParameterNames.Name);
						break;
					case Fields.Settings.ContextID:
						query.AddField("context", Fields.SettingParameterNames.Name);
						break;
					default:
						query.AddField("s", (Fields.Settings)i);
						break;
				}
			query.Where.AddTerm("s", Fields.Settings.IsView, "=", 1);
			// These WHERE conditions on the left-joined names exclude rows whose name join found
			// nothing.
			query.Where.AddTerm("application", Fields.SettingParameterNames.Name, "=", query.Escape(application, 255));
			query.Where.AddTerm("context", Fields.SettingParameterNames.Name, "=", query.Escape(context, 255));
			query.Where.AddTerm(Fields.Settings.UserID, "=", 0);

			List<Settings> settingsList = new List<Settings>();
			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = query.ExecuteReader())
					while (reader.Read())
					{
						// GroupId and Comment are not set from this read.
						Settings settings = new Settings
						{
							Id = reader.GetGuid(0),
							Name = reader.GetString(1),
							UserId = reader.GetInt32(4),
							ObjectId = reader.GetInt32(6),
							FolderGuid = reader.GetGuid(7),
							Interface = reader.GetNullableStringAsEmpty(9),
							Application = reader.GetNullableStringAsEmpty(8),
							Context = reader.GetNullableStringAsEmpty(10),
							ConfigurationUseType = (ConfigurationUseType)reader.GetInt32(12),
							Data = reader.GetNullableStringAsNull(13),
							ShowOpenAsCommand = reader.GetInt32(14) > 0,
							Configurations = new List<Guid>(),
							DefaultConfigurations = new List<Guid>(),
							AccessType = (SettingsViewAccessType)reader.GetInt32(15),
							Users = new List<Guid>(),
							IsView = true
						};
						settingsList.Add(settings);
					}

				FillConfigurations(settingsList);
				FillUsers(settingsList);
			}

			return settingsList;
		}

		/// <summary>
		/// Adds the ObjectGuid of each user record linked through SettingsViewUsers to the Users
		/// list of the matching item, and returns without querying when the list is empty. UserID
		/// values from the link table are matched against SystemFields.Id of the users parameter
		/// group.
		/// </summary>
		private void FillUsers(List<Settings> settingsList)
		{
			if (settingsList.Count == 0)
				return;

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, null);
			var usersGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);

			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingsViewUsers, "viewUsers", Database);
			query.AddField(Fields.SettingsViewUsers.SettingsGuid);
			query.AddJoin(usersGroup, "users", JoinType.Inner).On.AddTerm("users", SystemFields.Id, "=", "viewUsers", Fields.SettingsViewUsers.UserID);
			query.AddField("users", SystemFields.ObjectGuid);
			query.Where.AddOneOfTerm(Fields.SettingsViewUsers.SettingsGuid, settingsList.Select(x => x.Id));

			// settings caches the last matched item, so consecutive rows for the same Guid skip
			// the linear search. Rows are not ordered here, so interleaved Guids just search
			// again. Rows whose Guid is not in the list are skipped.
			Settings settings = null;
			using (DbDataReader reader = query.ExecuteReader())
				while (reader.Read())
				{
					Guid settingsGuid = reader.GetGuid(0);
					Guid userGuid = reader.GetGuid(1);
					if (settings == null || settings.Id != settingsGuid)
					{
						settings = settingsList.FirstOrDefault(v => v.Id == settingsGuid);
						if (settings == null)
							continue;
					}
					settings.Users.Add(userGuid);
				}
		}

		/// <summary>
		/// Fills Configurations from SettingsConfigurations and DefaultConfigurations from
		/// SettingsDefaultViews for each item in the list, using the ConfigurationGuid stored in
		/// every link row. Both reads are ordered by settings Guid, so the cached item is reused
		/// across consecutive rows.
		/// </summary>
		private void FillConfigurations(List<Settings> settingsList)
		{
			if (settingsList.Count == 0)
				return;

			SelectQueryBuilder quer;
			quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingsConfigurations, Database);
			quer.AddField(Fields.SettingsConfigurations.SettingsGuid);
			quer.AddField(Fields.SettingsConfigurations.ConfigurationGuid);
			quer.Where.AddOneOfTerm(Fields.SettingsConfigurations.SettingsGuid, settingsList.Select(s => s.Id));
			quer.AddOrder(Fields.SettingsConfigurations.SettingsGuid);
			Settings settings = null;
			using (DbDataReader reader = quer.ExecuteReader())
				while (reader.Read())
				{
					Guid settingsGuid = reader.GetGuid(0);
					Guid configurationGuid = reader.GetGuid(1);
					if (settings == null || settings.Id != settingsGuid)
					{
						settings = settingsList.FirstOrDefault(v => v.Id == settingsGuid);
						if (settings == null)
							continue;
					}
					settings.Configurations.Add(configurationGuid);
				}

			// A default-view row with no configuration carries Guid.Empty as its
			// ConfigurationGuid. It therefore appears in DefaultConfigurations, and SaveSettings
			// turns it back into the same row.
			quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingsDefaultViews, Database);
			quer.AddField(Fields.SettingsDefaultViews.SettingsGuid);
			quer.AddField(Fields.SettingsDefaultViews.ConfigurationGuid);
			quer.Where.AddOneOfTerm(Fields.SettingsDefaultViews.SettingsGuid, settingsList.Select(s => s.Id));
			quer.AddOrder(Fields.SettingsDefaultViews.SettingsGuid);
			// Reset so the second pass does not start from an item matched in the first.
			settings = null;
			using (DbDataReader reader = quer.ExecuteReader())
				while (reader.Read())
				{
					Guid settingsGuid = reader.GetGuid(0);
					Guid configurationGuid = reader.GetGuid(1);
					if (settings == null || settings.Id != settingsGuid)
					{
						settings = settingsList.FirstOrDefault(v => v.Id == settingsGuid);
						if (settings == null)
							continue;
					}
					settings.DefaultConfigurations.Add(configurationGuid);
				}
		}

		/// <summary>
		/// Points settings at the view viewId, copies that view's Data into it, saves it with
		/// updateData true and returns the copied Data. A missing row or a NULL value gives an
		/// empty string.
		/// </summary>
		public string ApplyView(Settings settings, Guid viewId)
		{
			settings.ViewId = viewId;

			SelectQueryBuilder quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			quer.AddField(Fields.Settings.Data);
			quer.Where.AddTerm(Fields.Settings.Guid, "=", quer.Escape(viewId));
			using (new DatabaseSession(Database))
			{
				settings.Data = (quer.ExecuteScalar(false) ?? string.Empty).ToString();
			}

			// SaveSettings runs after the read's session is closed. It may reuse an existing
			// personal row, in which case settings.Id changes.
			SaveSettings(settings, true);

			return settings.Data;
		}

		/// <summary>
		/// Performs the same Data lookup as ApplyView but changes and saves nothing.
		/// </summary>
		public string GetViewData(Guid viewId)
		{
			SelectQueryBuilder quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			quer.AddField(Fields.Settings.Data);
			quer.Where.AddTerm(Fields.Settings.Guid, "=", quer.Escape(viewId));
			using (new DatabaseSession(Database))
			{
				return (quer.ExecuteScalar(false) ?? string.Empty).ToString();
			}
		}

		/// <summary>
		/// For each entry, inserts a copy of one view of OldObjcetId in GroupId as a personal
		/// setting of userId bound to NewObjectId. All copies go into one batch.
		/// </summary>
		public void CopyObjectSettings(IEnumerable<CopySettingsInfo> copyInfo, int userId)
		{
			var batch = new Batch(Database);
			foreach (var info in copyInfo)
			{
				var query = InsertSelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
				// ViewID takes the source row's Guid, linking the copy to the view it came from.
				// UserID, ObjectID and ContextID get fixed values, with ContextID always 0.
				query.SetFieldValue(Fields.Settings.ViewID, Fields.Settings.Guid);
				query.SetFieldValue(Fields.Settings.UserID, userId.ToString());
				query.SetFieldValue(Fields.Settings.GroupID);
				query.SetFieldValue(Fields.Settings.ObjectID, info.NewObjectId.ToString());
				query.SetFieldValue(Fields.Settings.FolderGUID);
				query.SetFieldValue(Fields.Settings.ApplicationID);
				query.SetFieldValue(Fields.Settings.InterfaceID);
				query.SetFieldValue(Fields.Settings.ContextID, "0");
				query.SetFieldValue(Fields.Settings.Data);
				// Top 1 takes a single source view even when the object has several, and an object
				// with no view inserts nothing.
				query.Select.Top = 1;
				query.Select.Where.AddTerm(Fields.Settings.IsView, "=", 1);
				query.Select.Where.AddTerm(Fields.Settings.GroupID, "=", info.GroupId);
				query.Select.Where.AddTerm(Fields.Settings.ObjectID, "=", info.OldObjcetId);
				batch.AddQuery(query);
			}
			batch.Execute("CopyObjectSettings");
		}

		/// <summary>
		/// Shortcut that clears personal settings of every user in every application.
		/// </summary>
		public void ClearUserSettings(bool clearViews = false) => ClearUserSettings(null, null, clearViews);

		/// <summary>
		/// Deletes personal settings rows and never rows with UserID 0. userIds null means every
		/// user; otherwise only positive IDs are used, and an empty result returns without
		/// deleting. application null means any application, empty means ApplicationID 0, and any
		/// other value means its resolved ID. Views are kept unless clearViews is true.
		/// </summary>
		public void ClearUserSettings(IEnumerable<int> userIds, string application, bool clearViews = false)
		{
			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			if (userIds == null)
			{
				query.Where.AddTerm(Fields.Settings.UserID, "<>", 0);
			}
			else
			{
				// Example: userIds {0, 5, -1} becomes {5}, while {0} becomes empty and the method
				// returns.
				userIds = userIds.Where(id => id > 0);
				if (query.Where.AddOneOfTerm(Fields.Settings.UserID, userIds).Values.Count == 0)
				{
					return;
				}
			}

			if (!clearViews)
			{
				query.Where.AddTerm(Fields.Settings.IsView, "=", 0);
			}

			if (application != null)
			{
				if (application.Length == 0)
				{
					query.Where.AddTerm(Fields.Settings.ApplicationID, "=", 0);
				}
				else
				{
					// Resolving the application name can insert it through FindOrAddName, so an
					// open DatabaseSession is needed; a newly created name then matches no rows.
					using (new DatabaseSession(Database))
					{
						int applicationId = GetNameId(SettingParameterNameType.Application, application);
						query.Where.AddTerm(Fields.Settings.ApplicationID, "=", applicationId);
					}
				}
			}

			using (new DatabaseSession(Database))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Deletes the settings of the given groups, personal and shared alike. Non-positive group
		/// IDs are dropped, and an empty set deletes nothing. Views are kept unless clearViews is
		/// true.
		/// </summary>
		public void ClearReferenceSettings(IEnumerable<int> groupIds, bool clearViews = false)
		{
			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			groupIds = groupIds.Where(id => id > 0);
			if (query.Where.AddOneOfTerm(Fields.Settings.GroupID, groupIds).Values.Count == 0)
				return;

			if (!clearViews)
				query.Where.AddTerm(Fields.Settings.IsView, "=", 0);

			using (new DatabaseSession(Database))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Deletes all personal settings of one group, but only when the session may run
		/// ReferenceChangeAccess on that group; otherwise it returns silently.
		/// </summary>
		public void ClearReferenceUserSettings(int groupId, bool clearViews = false)
		{
			AccessGateway agg = new AccessGateway(this);
			if (!agg.IsCommandAllowed(AccessCommandId.ReferenceChangeAccess, groupId, 0, out AllowedObjectInfo objInfo))
				return;

			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			query.Where.AddTerm(Fields.Settings.GroupID, "=", groupId);
			query.Where.AddTerm(Fields.Settings.UserID, "<>", 0);

			if (!clearViews)
				query.Where.AddTerm(Fields.Settings.IsView, "=", 0);

			using (new DatabaseSession(Database))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Deletes one user's settings in a group for one client configuration. The configuration
		/// Guid is first resolved to its numeric ID through ClientConfigurationsGateway, and
		/// callers who are not administrators get a silent return.
		/// </summary>
		public void ClearReferenceUserWebSettings(int groupId, int userId, Guid configId)
		{
			ClientConfigurationsGateway clientConfigurationsGateway = new ClientConfigurationsGateway(Database, Session);
			clientConfigurationsGateway.GetConfiguration(configId, out int configurationId);
			if (!Session.Access.IsAdministrator)
				return;
			DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Settings, Database);
			query.Where.AddTerm(Fields.Settings.GroupID, "=", groupId);
			query.Where.AddTerm(Fields.Settings.UserID, "=", userId);
			query.Where.AddTerm(Fields.Settings.ConfigurationID, "=", configurationId);

			using (new DatabaseSession(Database))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Maps a name of the given type to its SettingParameterNames PK. Null or empty gives 0,
		/// the value every query in this class treats as none or shared. Any other name goes to
		/// SettingParameterNameCache, with FindOrAddName passed as the lookup.
		/// </summary>
		private int GetNameId(SettingParameterNameType type, string name)
		{
			if (string.IsNullOrEmpty(name))
				return 0;

			return SelroLia.DOCs.DatabaseObjects.Cache.SettingParameterNameCache.GetNameId(type, name, FindOrAddName);
		}

		/// <summary>
		/// Returns the PK of the name row of this type, inserting the row when none exists. The
		/// select and the insert run in one DatabaseSession opened with the transaction flag set.
		/// </summary>
		private int FindOrAddName(SettingParameterNameType type, string name)
		{
			SelectQueryBuilder quer;

			quer = SelectQueryBuilder.Create<SystemTables>(SystemTables.SettingParameterNames, Database);
			quer.AddField(Fields.SettingParameterNames.PK);
			quer.Where.AddTerm(Fields.SettingParameterNames.Name, "=", quer.Escape(name, 255));
			quer.Where.AddTerm(Fields.SettingParameterNames.Type, "=", (int)type);

			using (DatabaseSession session = new DatabaseSession(Database, nameof(FindOrAddName), true, IsolationLevel.Unspecified))
			{
				var result = quer.ExecuteInt(false);
				// A result of 0 or less means no such name exists. The insert then returns the new
				// identity, because ReturnIdentity is set.
				if (result <= 0)
				{
					InsertQueryBuilder iq = InsertQueryBuilder.Create<SystemTables>(SystemTables.SettingParameterNames, Database);
					iq.ReturnIdentity = true;
					iq.SetFieldValue(Fields.SettingParameterNames.Name, iq.Escape(name, 255));
					iq.SetFieldValue(Fields.SettingParameterNames.Type, (int)type);
					result = iq.ExecuteInt(false);

					// An identity of 0 or less means the insert produced no row. The exception is
					// thrown before Commit, so the session is never committed.
					if (result <= 0)
					{
						throw new InvalidOperationException($"Name '{name}' of type {type} not added in {nameof(Fields.SettingParameterNames)}");
					}

					// Commit is reached only on the insert path; when the name was found, nothing
					// was written.
					session.Commit();
				}

				return result;
			}
		}

		#endregion Сохранение и получение настроек

		/// <summary>
		/// Input for CopyObjectSettings: the group and the source object whose view is copied, and
		/// the object the copy is bound to.
		/// </summary>
		public struct CopySettingsInfo
		{
			public int GroupId;
			public int OldObjcetId;
			public int NewObjectId;
		}
	}
}

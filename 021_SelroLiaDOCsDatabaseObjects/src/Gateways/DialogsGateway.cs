/*
 * Loads and saves dialog layouts kept in system tables: dialogs, the groups inside each dialog,
 * the pages inside groups, per-page user and client-configuration lists, and links between
 * dialogs. GetDialogData runs a chain of separate queries: pages (filtered by access terms), page
 * users, page configurations, dialogs, dialog groups, group-page membership and dialog links. It
 * joins their results in memory through dictionaries keyed by row id. Most write methods first
 * resolve the owning parameter group and check its save access. Multi-step writes run inside a
 * named DatabaseSession that is committed at the end. The two index setters renumber Order columns
 * into a 1-based sequence, and Export writes selected pages as an XML stream.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Queries.Dialogs;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Every query goes through the Database and Session inherited from Gateway, and each public
	/// method opens its own DatabaseSession around its work.
	/// </summary>
	public class DialogsGateway : Gateway
	{
		public DialogsGateway(DatabaseGateway database, ClientSessionData data) : base(database, data) { }
		public DialogsGateway(Gateway gateway) : base(gateway) { }

		/// <summary>
		/// Returns pages and dialogs for one parameter group. A null type or null classes means no
		/// filter on that column. Pages reach result.Pages only through
		/// FillDialogPageConfigurations, so an empty page query leaves result.Pages empty. Dialogs
		/// are read whether or not any page was found.
		/// </summary>
		public ParameterGroupDialogData GetDialogData(
			int groupId, bool readPageData, DialogType? type, bool readIcons = true, IReadOnlyCollection<int> classes = null)
		{
			using (DatabaseSession session = new DatabaseSession(Database))
			{
				ParameterGroupDialogData result = new ParameterGroupDialogData();
				// A non-null but empty class list can match nothing, so the method returns an
				// empty result without running any query.
				if (classes != null && classes.Count == 0)
				{
					return result;
				}

				// Pages are keyed by row id. The later fill steps index this dictionary by the
				// PageID read from the database.
				Dictionary<int, DialogPage> pages = ReadPages(CreatePagesQuery(groupId, readPageData, type, readIcons, classes));
				if (pages.Count > 0)
				{
					// Users and configurations are only loaded when pages exist, because both
					// queries filter with pages.Keys and an empty key list is never sent.
					FillDialogPageUsers(session, pages);
					FillDialogPageConfigurations(session, pages, result);
				}

				Dictionary<int, Dialog> dialogs = ReadDialogs(groupId, type, classes);
				if (dialogs.Count > 0)
				{
					result.Dialogs.AddRange(dialogs.Values);

					// Each group is also appended to its dialog's Groups list while it is read.
					// The returned dictionary is only needed to attach pages.
					Dictionary<int, DialogGroup> groups = ReadDialogGroups(dialogs, readIcons);
					// Group-page links are only read when both sides exist. ReadDialogGroupPages
					// drops any link whose page was not loaded, for example a page removed by the
					// access terms.
					if (groups.Count > 0 && pages.Count > 0)
					{
						ReadDialogGroupPages(pages, groups);
					}

					ReadDialogLinks(dialogs);
				}

				return result;
			}
		}

		/// <summary>
		/// Builds the page select. One column is added for each Fields.DialogPages value below
		/// Count, in enum order, because ReadPages reads by position. Columns that are not wanted
		/// are replaced by literals rather than left out, so later positions do not shift. For
		/// example, with readPageData false the Data slot becomes NULL and the DataXml slot becomes
		/// an empty string.
		/// </summary>
		private SelectQueryBuilder CreatePagesQuery(
			int groupId, bool readPageData, DialogType? type, bool readIcons, IReadOnlyCollection<int> classes)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
			for (int i = 0; i < (int)Fields.DialogPages.Count; i++)
			{
				// Data and Icon become NULL literals, which the IsDBNull checks in ReadPages skip,
				// so page.Data and page.Icon stay null.
				if ((!readPageData && i == (int)Fields.DialogPages.Data) || (!readIcons && i == (int)Fields.DialogPages.Icon))
				{
					query.AddField(Database.ValuesManager.NullValueString);
					continue;
				}

				// DataXml is replaced by an empty string instead of NULL because ReadPages reads
				// its slot with GetString and no IsDBNull check.
				if (!readPageData && i == (int)Fields.DialogPages.DataXml)
				{
					query.AddField(Database.ValuesManager.EmptyStringValue);
					continue;
				}

				query.AddField((Fields.DialogPages)i);
			}

			// Filters match ReadDialogs: group id always, dialog type only when given, class ids
			// only when a list is given.
			query.Where.AddTerm(Fields.DialogPages.GroupID, OperationType.Equal, groupId);
			if (type != null)
			{
				query.Where.AddTerm(Fields.DialogPages.DialogType, OperationType.Equal, (int)type);
			}

			if (classes != null)
			{
				query.Where.AddOneOfTerm(Fields.DialogPages.ClassID, classes);
			}

			// Access terms are skipped only for an administrator, and then only while
			// AccessGateway.AccessRightsChecksAdmins is off.
			if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
			{
				AddAccessTerms(query, groupId);
			}

			return query;
		}

		/// <summary>
		/// Appends page-visibility conditions to the page query. The first nested block covers user
		/// access, and the second covers client configurations. The second block is added only when
		/// the current user lacks the window-settings command for this group.
		/// </summary>
		private void AddAccessTerms(SelectQueryBuilder query, int groupId)
		{
			// The subquery returns the ids of pages linked to any of the current user's group ids
			// in DialogPageUsers.
			SelectQueryBuilder pageUsersQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPageUsers, Database);
			pageUsersQuery.AddField(Fields.DialogPageUsers.PageID);
			pageUsersQuery.Where.AddOneOfTerm(Fields.DialogPageUsers.UserID, Session.Access.UserGroupIDs);

			TermBlock recordAccessBlock = query.Where.AddBlockInversed();

			// For AllUsers pages the linked-user list works as exclusions: the page must not
			// appear in the subquery.
			TermBlock everyoneBlock = recordAccessBlock.AddBlockInversed();
			everyoneBlock.AddTerm(Fields.DialogPages.AccessType, OperationType.Equal, (int)DialogPageAccessType.AllUsers);
			everyoneBlock.AddOneOfTerm(Fields.DialogPages.PK, pageUsersQuery).Not = true;

			// For SelectedUsers pages the page must appear in the subquery.
			TermBlock usersBlock = recordAccessBlock.AddBlockInversed();
			usersBlock.AddTerm(Fields.DialogPages.AccessType, OperationType.Equal, (int)DialogPageAccessType.SelectedUsers);
			usersBlock.AddOneOfTerm(Fields.DialogPages.PK, pageUsersQuery);

			AccessGateway accessGateway = new AccessGateway(this);

			// A user who holds ReferenceChangeWindowSettings for this group sees pages regardless
			// of configuration restrictions, so no configuration terms are added.
			if (!accessGateway.IsCommandAllowed(AccessCommandId.ReferenceChangeWindowSettings, groupId, 0, out _))
			{
				SelectQueryBuilder configurationQuery =
					SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPageConfigurations, Database);

				configurationQuery.AddField(Fields.DialogPageConfigurations.PageID);
				// IsNull maps a NULL ConfigurationID to 0 before it is compared with the session's
				// configuration id.
				configurationQuery.Where.AddTerm(
					SysFunc.IsNull(Field(Fields.DialogPageConfigurations.ConfigurationID), "0"),
					OperationType.Equal, Session.ConfigurationId);

				TermBlock configurationAccessBlock = query.Where.AddBlockInversed();

				// DeniedForConfigurationList pages pass only when the current configuration is not
				// listed for them.
				TermBlock configurationsEveryoneBlock = configurationAccessBlock.AddBlockInversed();
				configurationsEveryoneBlock.AddTerm(
					Fields.DialogPages.ConfigurationUseType, OperationType.Equal, (int)ConfigurationUseType.DeniedForConfigurationList);
				configurationsEveryoneBlock.AddOneOfTerm(Fields.DialogPages.PK, configurationQuery).Not = true;

				// AllowedOnlyForConfigurationList pages pass only when the current configuration
				// is listed for them.
				TermBlock selectedConfigurationBlock = configurationAccessBlock.AddBlockInversed();
				selectedConfigurationBlock.AddTerm(
					Fields.DialogPages.ConfigurationUseType, OperationType.Equal, (int)ConfigurationUseType.AllowedOnlyForConfigurationList);
				selectedConfigurationBlock.AddOneOfTerm(Fields.DialogPages.PK, configurationQuery);
			}
		}

		/// <summary>
		/// Materialises pages from a reader whose columns follow Fields.DialogPages order. Indexes
		/// 0 to 21 must stay in step with CreatePagesQuery and with the field list in Export. Only
		/// Icon and Data are checked for NULL. Dictionary.Add throws if one query returns the same
		/// page id twice.
		/// </summary>
		private static Dictionary<int, DialogPage> ReadPages(SelectQueryBuilder query)
		{
			Dictionary<int, DialogPage> result = new Dictionary<int, DialogPage>();
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					DialogPage page = new DialogPage
					{
						Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
						Name = reader.GetString(2),
						Comment = reader.GetString(3),
						GroupId = reader.GetInt32(4),
						ClassId = reader.GetInt32(5),
						Type = (DialogPageType)reader.GetInt32(6)
					};

					// Icon and Data are the only nullable columns read here. A NULL leaves the
					// property at its default.
					if (!reader.IsDBNull(7))
					{
						page.Icon = (byte[])reader.GetValue(7);
					}

					if (!reader.IsDBNull(8))
					{
						page.Data = (byte[])reader.GetValue(8);
					}

					page.Assembly = reader.GetString(9);
					page.ClassName = reader.GetString(10);
					// Integer flag columns become booleans, and any positive value counts as true.
					page.UsedInPanel = reader.GetInt32(11) > 0;
					page.UsedInDialog = reader.GetInt32(12) > 0;
					page.Hidden = reader.GetInt32(13) > 0;
					page.UsedInClient = (DialogPageClient)reader.GetInt32(14);
					page.GeneratedForGroupId = reader.GetInt32(15);
					page.DialogType = (DialogType)reader.GetInt32(16);
					page.AccessType = (DialogPageAccessType)reader.GetInt32(17);
					page.ConfigurationUseType = (ConfigurationUseType)reader.GetInt32(18);
					page.FilterData = reader.GetString(19);
					page.XmlData = reader.GetString(20);
					page.HasNativeData = reader.GetInt32(21) > 0;
					result.Add(page.Key.Id, page);
				}

				return result;
			}
		}

		/// <summary>
		/// Translates each page's user links into user Guids. DialogPageUsers stores numeric user
		/// ids, so it is inner-joined to the Users parameter group's table. Only ids that still
		/// exist there produce a Guid. If the Users group cannot be loaded, the method throws
		/// InvalidOperationException carrying the group's name.
		/// </summary>
		private void FillDialogPageUsers(DatabaseSession session, Dictionary<int, DialogPage> pages)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, null);
			ParameterGroup usersGroup = parameterGroupsGateway.GetParameterGroup(
				SystemParameterGroups.Users, true, true, true, true) ?? throw new InvalidOperationException(SystemParameterGroups.Users.ToString());

			string usersAlias = Alias(usersGroup);

			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPageUsers, "pageUsers", Database)
			.SetQueryName("9197F15E-F83D-4E2A-B817-411149E2D634")
			.AddField(Fields.DialogPageUsers.PageID)
			.AddField(usersAlias, SystemFields.Guid)
			.WithOneOfTerm(Fields.DialogPageUsers.PageID, pages.Keys);

			query.AddJoin(usersGroup, usersAlias, JoinType.Inner)
			.On.AddTerm(usersAlias, SystemFields.Id, OperationType.Equal, "pageUsers", Fields.DialogPageUsers.UserID);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					pages[reader.GetInt32(0)].Users.Add(reader.GetGuid(1));
				}
			}
		}

		/// <summary>
		/// Adds the configuration Guids linked to each page. It also appends every page to
		/// result.Pages once the reader is drained, so callers get their page list through this
		/// step.
		/// </summary>
		private void FillDialogPageConfigurations(DatabaseSession session, Dictionary<int, DialogPage> pages, ParameterGroupDialogData result)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPageConfigurations, "dpc", Database);

			query.AddField(Fields.DialogPageConfigurations.PageID);
			query.AddField(Fields.DialogPageConfigurations.ConfigurationGuid);
			query.Where.AddOneOfTerm(Fields.DialogPageConfigurations.PageID, pages.Keys);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					pages[reader.GetInt32(0)].Configurations.Add(reader.GetGuid(1));
				}

				result.Pages.AddRange(pages.Values);
			}
		}

		/// <summary>
		/// Reads dialogs with the same group, type and class filters as the page query, but with no
		/// access terms. All Fields.Dialogs columns are selected in enum order to match the
		/// positional reads below.
		/// </summary>
		private Dictionary<int, Dialog> ReadDialogs(int groupId, DialogType? type, IReadOnlyCollection<int> classes)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);
			for (int i = 0; i < (int)Fields.Dialogs.Count; i++)
			{
				query.AddField((Fields.Dialogs)i);
			}

			query.Where.AddTerm(Fields.Dialogs.GroupID, OperationType.Equal, groupId);
			if (type != null)
			{
				query.Where.AddTerm(Fields.Dialogs.Type, OperationType.Equal, (int)type);
			}

			if (classes != null)
			{
				query.Where.AddOneOfTerm(Fields.Dialogs.ClassID, classes);
			}

			Dictionary<int, Dialog> result = new Dictionary<int, Dialog>();
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					Dialog dialog = new Dialog
					{
						Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
						Name = reader.GetString(2),
						Comment = reader.GetString(3),
						GroupId = reader.GetInt32(4),
						ClassId = reader.GetInt32(5),
						Type = (DialogType)reader.GetInt32(6),
						Dockable = reader.GetInt32(7) != 0,
						EditObjectListInPropertyPanel = reader.GetInt32(8) != 0,
						HideToolbarInSeparateWindow = reader.GetInt32(9) != 0
					};
					result.Add(dialog.Key.Id, dialog);
				}

				return result;
			}
		}

		/// <summary>
		/// Loads groups for the given dialogs and attaches each one to its dialog. Sorting by
		/// dialog then Order means each dialog's Groups list ends up in display order. When
		/// readIcons is false the Icon slot is a NULL literal, so group.Icon stays null.
		/// </summary>
		private Dictionary<int, DialogGroup> ReadDialogGroups(Dictionary<int, Dialog> dialogs, bool readIcons)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);
			for (int i = 0; i < (int)Fields.DialogGroups.Count; i++)
			{
				if (!readIcons && i == (int)Fields.DialogGroups.Icon)
				{
					query.AddField(Database.ValuesManager.NullValueString);
					continue;
				}

				query.AddField((Fields.DialogGroups)i);
			}

			query.Where.AddOneOfTerm(Fields.DialogGroups.DialogID, dialogs.Keys);
			query.AddOrder(Fields.DialogGroups.DialogID);
			query.AddOrder(Fields.DialogGroups.Order);

			Dictionary<int, DialogGroup> result = new Dictionary<int, DialogGroup>();
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					DialogGroup group = new DialogGroup
					{
						Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
						Name = reader.GetString(3),
						Comment = reader.GetString(4)
					};

					if (!reader.IsDBNull(5))
					{
						group.Icon = (byte[])reader.GetValue(5);
					}

					group.DialogId = reader.GetInt32(2);
					group.GeneratedForGroupId = reader.GetInt32(6);
					// The DialogID filter means every group's dialog is present in dialogs.
					dialogs[group.DialogId].Groups.Add(group);
					result.Add(group.Key.Id, group);
				}

				return result;
			}
		}

		/// <summary>
		/// Fills each group's DialogPages with page ids in the group's Order sequence. The sort by
		/// group then Order is what gives that order.
		/// </summary>
		private void ReadDialogGroupPages(Dictionary<int, DialogPage> pages, Dictionary<int, DialogGroup> groups)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);

			query.AddField(Fields.DialogGroupPages.DialogGroupID);
			query.AddField(Fields.DialogGroupPages.PageID);
			query.Where.AddOneOfTerm(Fields.DialogGroupPages.DialogGroupID, groups.Keys);
			query.AddOrder(Fields.DialogGroupPages.DialogGroupID);
			query.AddOrder(Fields.DialogGroupPages.Order);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int pageId = reader.GetInt32(1);
					// Links to pages missing from pages are skipped, so a group lists only pages
					// that passed the type, class and access filters.
					if (pages.TryGetValue(pageId, out _))
					{
						groups[reader.GetInt32(0)].DialogPages.Add(pageId);
					}
				}
			}
		}

		/// <summary>
		/// Adds linked dialog Guids to each dialog. LinkDialogs is created on the first link, so a
		/// dialog with no links keeps a null list.
		/// </summary>
		private void ReadDialogLinks(Dictionary<int, Dialog> dialogs)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogLinks, Database);

			query.AddField(Fields.DialogLinks.DialogID);
			query.AddField(Fields.DialogLinks.LinkGuid);
			query.Where.AddOneOfTerm(Fields.DialogLinks.DialogID, dialogs.Keys);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					(dialogs[reader.GetInt32(0)].LinkDialogs ?? (dialogs[reader.GetInt32(0)].LinkDialogs = new List<Guid>())).Add(reader.GetGuid(1));
				}
			}
		}


		/// <summary>
		/// Reads the single Data blob of one page, which GetDialogData leaves out when readPageData
		/// is false.
		/// </summary>
		public byte[] GetDialogPageData(int pageId)
		{
			using (new DatabaseSession(Database))
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				query.AddField(Fields.DialogPages.Data);
				query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, pageId);
				return query.ExecuteScalar<byte[]>(false);
			}
		}

		/// <summary>
		/// Reads the DataXml text of one page, which GetDialogData replaces with an empty string
		/// when readPageData is false.
		/// </summary>
		public string GetDialogPageDataXml(int pageId)
		{
			using (new DatabaseSession(Database))
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				query.AddField(Fields.DialogPages.DataXml);
				query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, pageId);
				return query.ExecuteScalar<string>(false);
			}
		}

		/// <summary>
		/// Access is checked on the dialog group and throws if the group has no dialog.
		/// SwapDialogGroupPagesQuery performs the exchange, and the session is committed only after
		/// it succeeds.
		/// </summary>
		public void SwapDialogGroupPages(int dialogGroupId, int page1, int page2)
		{
			CheckDialogGroupAccess(dialogGroupId, true);
			using (DatabaseSession session = new DatabaseSession(Database, "SwapDialogGroupPages"))
			{
				new SwapDialogGroupPagesQuery(Database) { DialogGroupId = dialogGroupId, FirstPageId = page1, SecondPageId = page2 }
				.ExecuteNonQuery();

				session.Commit();
			}
		}

		/// <summary>
		/// Only the first group's access is checked before SwapDialogGroupsQuery exchanges the two
		/// groups.
		/// </summary>
		public void SwapDialogGroups(int group1, int group2)
		{
			CheckDialogGroupAccess(group1, true);
			using (DatabaseSession session = new DatabaseSession(Database, "SwapDialogGroups"))
			{
				new SwapDialogGroupsQuery(Database) { FirstGroupId = group1, SecondGroupId = group2 }
				.ExecuteNonQuery();

				session.Commit();
			}
		}

		/// <summary>
		/// Moves one group to a 0-based position among its dialog's groups and renumbers Order as
		/// 1..n. Example with A=1, B=2, C=3, D=4 and C moved to 0: the read gives
		/// [(A,1),(B,2),(D,4)], and inserting C gives [C,A,B,D]. A is written as 2, B as 3, C as 1,
		/// and D keeps 4.
		/// </summary>
		public void SetDialogGroupIndex(int dialogGroupId, int index)
		{
			// Negative indexes clamp to the first position.
			if (index < 0)
			{
				index = 0;
			}

			using (DatabaseSession session = new DatabaseSession(Database, "SetDGroupOrder"))
			{
				// This subquery finds the moved group's dialog, so the main query loads all
				// sibling groups in their current Order.
				SelectQueryBuilder innerQuery =
					SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

				innerQuery.AddField(Fields.DialogGroups.DialogID);
				innerQuery.Where.AddTerm(Fields.DialogGroups.PK, OperationType.Equal, dialogGroupId);

				SelectQueryBuilder query =
					SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

				query.AddField(Fields.DialogGroups.PK);
				query.AddField(Fields.DialogGroups.Order);
				query.Where.AddOneOfTerm(Fields.DialogGroups.DialogID, innerQuery);
				query.AddOrder(Fields.DialogGroups.Order);

				List<KeyValuePair<int, int>> groups = new List<KeyValuePair<int, int>>();
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						int groupId = reader.GetInt32(0);
						// The moved group is left out here and inserted again at the target index.
						if (groupId == dialogGroupId)
						{
							continue;
						}

						groups.Add(new KeyValuePair<int, int>(groupId, reader.GetInt32(1)));
					}
				}

				// An index past the end appends the moved group as the last one.
				if (index >= groups.Count)
				{
					index = groups.Count;
				}

				groups.Insert(index, new KeyValuePair<int, int>(dialogGroupId, index + 1));

				for (int i = 0; i < groups.Count; i++)
				{
					int groupId = groups[i].Key;
					int groupOrder = groups[i].Value;
					// The inserted pair carries index + 1, which always equals i + 1 at this slot.
					// Setting -1 forces the moved row to be written.
					if (index == i)
					{
						groupId = dialogGroupId;
						groupOrder = -1;
					}

					// Rows already holding the right number are not updated, so only the shifted
					// range is written.
					if (groupOrder != i + 1)
					{
						UpdateQueryBuilder updateQuery =
							UpdateQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

						updateQuery.SetFieldValue(Fields.DialogGroups.Order, i + 1);
						updateQuery.Where.AddTerm(Fields.DialogGroups.PK, OperationType.Equal, groupId);
						updateQuery.ExecuteNonQuery();
					}
				}

				session.Commit();
			}
		}

		/// <summary>
		/// Same renumbering as SetDialogGroupIndex, applied to pages within one dialog group.
		/// Membership rows have no id of their own, so each update is keyed by group and page id
		/// together. A page not yet in the group is still placed and written, but its update then
		/// matches no row.
		/// </summary>
		public void SetDialogPageIndex(int dialogGroupId, int dialogPageId, int index)
		{
			if (index < 0)
			{
				index = 0;
			}

			using (DatabaseSession session = new DatabaseSession(Database, "SetDGroupOrder"))
			{
				SelectQueryBuilder query =
					SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);

				query.AddField(Fields.DialogGroupPages.PageID);
				query.AddField(Fields.DialogGroupPages.Order);
				query.Where.AddTerm(Fields.DialogGroupPages.DialogGroupID, OperationType.Equal, dialogGroupId);
				query.AddOrder(Fields.DialogGroupPages.Order);

				List<KeyValuePair<int, int>> groups = new List<KeyValuePair<int, int>>();
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						int pageId = reader.GetInt32(0);
						if (pageId == dialogPageId)
						{
							continue;
						}

						groups.Add(new KeyValuePair<int, int>(pageId, reader.GetInt32(1)));
					}
				}

				if (index >= groups.Count)
				{
					index = groups.Count;
				}

				groups.Insert(index, new KeyValuePair<int, int>(dialogPageId, index + 1));

				for (int i = 0; i < groups.Count; i++)
				{
					int groupId = groups[i].Key;
					int groupOrder = groups[i].Value;
					if (index == i)
					{
						groupId = dialogPageId;
						groupOrder = -1;
					}

					if (groupOrder != i + 1)
					{
						UpdateQueryBuilder updateQuery =
							UpdateQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);

						updateQuery.SetFieldValue(Fields.DialogGroupPages.Order, i + 1);
						updateQuery.Where.AddTerm(Fields.DialogGroupPages.DialogGroupID, OperationType.Equal, dialogGroupId);
						updateQuery.Where.AddTerm(Fields.DialogGroupPages.PageID, OperationType.Equal, groupId);
						updateQuery.ExecuteNonQuery();
					}
				}

				session.Commit();
			}
		}

		/// <summary>
		/// Adds one membership row per page id and skips pairs that already exist through
		/// CheckNotExistsSelect. Order is produced by AddGenerateKey together with a Where term
		/// limited to this group, rather than taken from the sequence of pageIDs. All inserts go
		/// through one Batch named AddPagesToGroup.
		/// </summary>
		public void AddPagesToGroup(int groupId, IEnumerable<int> pageIDs)
		{
			CheckDialogGroupAccess(groupId, true);

			Batch batch = new Batch(Database);
			foreach (int pageId in pageIDs)
			{
				InsertQueryBuilder query =
					InsertQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);

				query.CheckNotExistsSelect = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);
				query.CheckNotExistsSelect.AddField(Fields.DialogGroupPages.Order);
				query.CheckNotExistsSelect.Where.AddTerm(Fields.DialogGroupPages.DialogGroupID, OperationType.Equal, groupId);
				query.CheckNotExistsSelect.Where.AddTerm(Fields.DialogGroupPages.PageID, OperationType.Equal, pageId);

				query.SetFieldValue(Fields.DialogGroupPages.DialogGroupID, query.Escape(groupId));
				query.SetFieldValue(Fields.DialogGroupPages.PageID, query.Escape(pageId));

				query.AddGenerateKey(Fields.DialogGroupPages.Order);
				query.Where.AddTerm(Fields.DialogGroupPages.DialogGroupID, OperationType.Equal, groupId);

				batch.AddQuery(query);
			}

			batch.Execute("AddPagesToGroup");
		}

		/// <summary>
		/// Deletes only the membership row, not the page. The result is true when a row was
		/// removed.
		/// </summary>
		public bool RemovePageFromGroup(int groupId, int pageId)
		{
			CheckDialogGroupAccess(groupId, true);

			DeleteQueryBuilder query =
				DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogGroupPages, Database);

			query.Where.AddTerm(Fields.DialogGroupPages.DialogGroupID, OperationType.Equal, groupId);
			query.Where.AddTerm(Fields.DialogGroupPages.PageID, OperationType.Equal, pageId);
			using (new DatabaseSession(Database))
			{
				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Resolves a dialog's id by its group, class and type. DialogExists does not use the Guid
		/// placed in the key. The result is 0 when no such dialog exists.
		/// </summary>
		public int GetDialogId(Dialog dialog)
		{
			GuidKey key = new GuidKey(0, dialog.Key.Guid);
			if (!DialogExists(dialog, key))
			{
				return 0;
			}

			return key.Id;
		}

		/// <summary>
		/// Looks up a dialog id by group, class and type. The id found is written into result.Id,
		/// which callers read back from their own key. Only a positive id counts as found.
		/// </summary>
		private bool DialogExists(Dialog dialog, GuidKey result)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);

			query.AddField(Fields.Dialogs.PK);
			query.Where.AddTerm(Fields.Dialogs.GroupID, OperationType.Equal, dialog.GroupId);
			query.Where.AddTerm(Fields.Dialogs.ClassID, OperationType.Equal, dialog.ClassId);
			query.Where.AddTerm(Fields.Dialogs.Type, OperationType.Equal, (int)dialog.Type);
			using (new DatabaseSession(Database))
			{
				result.Id = query.ExecuteInt(false);
				return result.Id > 0;
			}
		}

		/// <summary>
		/// Inserts or updates a dialog and replaces its links in one committed session. The save
		/// becomes an insert when the key is empty or no dialog with the same group, class and type
		/// exists. Otherwise DialogExists writes the matching row's id into key.Id, and that row is
		/// updated.
		/// </summary>
		public GuidKey SaveDialog(Dialog dialog)
		{
			CheckAccess(dialog.GroupId);

			GuidKey key = dialog.Key;
			bool create = key.IsEmpty || !DialogExists(dialog, key);

			using (DatabaseSession session = new DatabaseSession(Database, "SaveDialog"))
			{
				FieldValuesQueryBuilder query;
				if (create)
				{
					// New dialogs without a Guid get a fresh one. ReturnIdentity makes ExecuteInt
					// below return the new row id.
					if (key.Guid == Guid.Empty)
					{
						key.Guid = Guid.NewGuid();
					}

					query = InsertQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);
					((InsertQueryBuilder)query).ReturnIdentity = true;
					query.SetFieldValue(Fields.Dialogs.Guid, query.Escape(key.Guid));
					// GroupID and ClassID are set only on insert, so an update never moves a
					// dialog to another group or class.
					query.SetFieldValue(Fields.Dialogs.GroupID, dialog.GroupId);
					query.SetFieldValue(Fields.Dialogs.ClassID, dialog.ClassId);
				}
				else
				{
					query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);
					query.AddKeyTerm(key, Fields.Dialogs.PK, Fields.Dialogs.Guid);
				}

				// 255 is passed to Escape as the Name length limit. Comment is escaped with no
				// limit.
				query.SetFieldValue(Fields.Dialogs.Name, query.Escape(dialog.Name, 255));
				query.SetFieldValue(Fields.Dialogs.Comment, query.Escape(dialog.Comment));
				query.SetFieldValue(Fields.Dialogs.Type, (int)dialog.Type);
				query.SetFieldValue(Fields.Dialogs.Dockable, dialog.Dockable ? 1 : 0);
				query.SetFieldValue(Fields.Dialogs.EditObjectListInPropertyPanel, dialog.EditObjectListInPropertyPanel ? 1 : 0);
				query.SetFieldValue(Fields.Dialogs.HideToolbarInSeparateWindow, dialog.HideToolbarInSeparateWindow ? 1 : 0);

				if (create)
				{
					key.Id = query.ExecuteInt();
				}
				else
				{
					// On update, all existing links are deleted first so the reinserted
					// LinkDialogs replace them. A null LinkDialogs list therefore leaves the
					// dialog with no links.
					query.ExecuteNonQuery();

					DeleteQueryBuilder deleteQuery =
						DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogLinks, Database);

					deleteQuery.Where.AddTerm(Fields.DialogLinks.DialogID, OperationType.Equal, key.Id);
					deleteQuery.ExecuteNonQuery();
				}

				if (dialog.LinkDialogs != null)
				{
					foreach (Guid dialogLinkGuid in dialog.LinkDialogs)
					{
						InsertQueryBuilder insertQuery = InsertQueryBuilder.Create<SystemTables>(SystemTables.DialogLinks, Database);
						// key.Id is set by now, either from the insert's identity or from
						// DialogExists/the incoming key, so links attach to the saved row.
						insertQuery.SetFieldValue(Fields.DialogLinks.DialogID, key.Id);
						insertQuery.SetFieldValue(Fields.DialogLinks.LinkGuid, insertQuery.Escape(dialogLinkGuid));
						insertQuery.ExecuteNonQuery();
					}
				}

				session.Commit();
			}

			return key;
		}

		/// <summary>
		/// Access is checked without throwing for an unknown id, so deleting a missing dialog
		/// simply returns false.
		/// </summary>
		public bool DeleteDialog(int id)
		{
			CheckDialogAccess(id, false);
			DeleteQueryBuilder query =
				DeleteQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);

			query.Where.AddTerm(Fields.Dialogs.PK, OperationType.Equal, id);
			using (new DatabaseSession(Database))
			{
				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Deletes by Guid. The result is true when a row matched.
		/// </summary>
		public bool DeleteDialog(Guid guid)
		{
			DeleteQueryBuilder query =
				DeleteQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);

			query.Where.AddTerm(Fields.Dialogs.Guid, OperationType.Equal, query.Escape(guid));
			using (new DatabaseSession(Database))
			{
				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Returns the id of the dialog group with this Guid, or 0 when none exists.
		/// </summary>
		public int GetDialogGroupId(Guid guid)
		{
			GuidKey key = new GuidKey(0, guid);
			if (!DialogGroupExists(key))
			{
				return 0;
			}

			return key.Id;
		}

		/// <summary>
		/// The key's id and Guid build the match term. The id found is written back into result.Id,
		/// and only a positive id counts as found.
		/// </summary>
		private bool DialogGroupExists(GuidKey result)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

			query.AddField(Fields.DialogGroups.PK);
			query.AddKeyTerm(result, Fields.DialogGroups.PK, Fields.DialogGroups.Guid);
			using (new DatabaseSession(Database))
			{
				result.Id = query.ExecuteInt(false);
				return result.Id > 0;
			}
		}

		/// <summary>
		/// Inserts or updates a dialog group. The insert-or-update decision is made before the
		/// access check. The access check runs on the group's dialog and throws when that dialog
		/// does not exist. Each statement runs in its own session with no explicit commit.
		/// </summary>
		public GuidKey SaveDialogGroup(DialogGroup group)
		{
			GuidKey key = group.Key;
			bool create = key.IsEmpty || !DialogGroupExists(key);

			CheckDialogAccess(group.DialogId, true);

			if (create)
			{
				if (key.Guid == Guid.Empty)
				{
					key.Guid = Guid.NewGuid();
				}

				InsertQueryBuilder query =
					InsertQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

				query.ReturnIdentity = true;
				query.SetFieldValue(Fields.DialogGroups.Guid, query.Escape(key.Guid));
				// DialogID and Order are written only on insert. An update keeps the group in its
				// dialog and position.
				query.SetFieldValue(Fields.DialogGroups.DialogID, query.Escape(group.DialogId));
				query.SetFieldValue(Fields.DialogGroups.Name, query.Escape(group.Name, 255));
				query.SetFieldValue(Fields.DialogGroups.Comment, query.Escape(group.Comment));
				query.SetFieldValue(Fields.DialogGroups.Icon, query.Escape(group.Icon));
				query.SetFieldValue(Fields.DialogGroups.GeneratedForGroupID, query.Escape(group.GeneratedForGroupId));
				// Order comes from AddGenerateKey, with the Where term limited to this dialog's
				// groups, so a new group gets its Order without the caller passing one.
				query.AddGenerateKey(Fields.DialogGroups.Order);
				query.Where.AddTerm(Fields.DialogGroups.DialogID, OperationType.Equal, group.DialogId);

				using (new DatabaseSession(Database))
				{
					key.Id = query.ExecuteInt();
				}
			}
			else
			{
				UpdateQueryBuilder query =
					UpdateQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

				query.AddKeyTerm(key, Fields.DialogGroups.PK, Fields.DialogGroups.Guid);
				query.SetFieldValue(Fields.DialogGroups.Name, query.Escape(group.Name, 255));
				query.SetFieldValue(Fields.DialogGroups.Comment, query.Escape(group.Comment));
				query.SetFieldValue(Fields.DialogGroups.Icon, query.Escape(group.Icon));
				query.SetFieldValue(Fields.DialogGroups.GeneratedForGroupID, group.GeneratedForGroupId);
				using (new DatabaseSession(Database))
				{
					query.ExecuteNonQuery();
				}
			}

			return key;
		}

		/// <summary>
		/// Unknown group ids skip the access check, and the delete then returns false.
		/// </summary>
		public bool DeleteDialogGroup(int id)
		{
			CheckDialogGroupAccess(id, false);
			DeleteQueryBuilder query =
				DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, Database);

			query.Where.AddTerm(Fields.DialogGroups.PK, OperationType.Equal, id);
			using (new DatabaseSession(Database))
			{
				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Returns the id of the page with this Guid, or 0 when none exists.
		/// </summary>
		public int GetDialogPageId(Guid guid)
		{
			GuidKey key = new GuidKey(0, guid);
			if (!DialogPageExists(key))
			{
				return 0;
			}

			return key.Id;
		}

		/// <summary>
		/// Public because callers can test a key for existence. Like the other Exists helpers, it
		/// writes the found id into result.Id.
		/// </summary>
		public bool DialogPageExists(GuidKey result)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);

			query.AddField(Fields.DialogPages.PK);
			query.AddKeyTerm(result, Fields.DialogPages.PK, Fields.DialogPages.Guid);
			using (new DatabaseSession(Database))
			{
				result.Id = query.ExecuteInt(false);
				return result.Id > 0;
			}
		}

		/// <summary>
		/// Inserts or updates a page, then rebuilds its user and configuration lists, all in one
		/// committed session. Page fields are set before the session opens and executed inside it.
		/// On insert with groupId above 0, the new page is also added to that group through
		/// AddPagesToGroup, which checks access on the group.
		/// </summary>
		public GuidKey SaveDialogPage(DialogPage page, int groupId, bool updateHidden)
		{
			GuidKey key = page.Key;
			bool create = key.IsEmpty || !DialogPageExists(key);

			CheckAccess(page.GroupId);

			FieldValuesQueryBuilder query;
			if (create)
			{
				if (key.Guid == Guid.Empty)
				{
					key.Guid = Guid.NewGuid();
				}

				query = InsertQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				((InsertQueryBuilder)query).ReturnIdentity = true;
				query.SetFieldValue(Fields.DialogPages.Guid, query.Escape(key.Guid));
				// GroupID is written only on insert. ClassID and all later fields are written on
				// both insert and update.
				query.SetFieldValue(Fields.DialogPages.GroupID, page.GroupId);
			}
			else
			{
				query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				query.AddKeyTerm(key, Fields.DialogPages.PK, Fields.DialogPages.Guid);
			}

			query.SetFieldValue(Fields.DialogPages.ClassID, page.ClassId);
			query.SetFieldValue(Fields.DialogPages.Name, query.Escape(page.Name, 255));
			query.SetFieldValue(Fields.DialogPages.Comment, query.Escape(page.Comment));
			query.SetFieldValue(Fields.DialogPages.Type, (int)page.Type);
			query.SetFieldValue(Fields.DialogPages.Icon, query.Escape(page.Icon));
			// When Data is null the column is left out, so an update keeps the stored blob. An
			// empty array is turned into null and written, which clears the stored blob.
			if (page.Data != null)
			{
				if (page.Data.Length == 0)
				{
					page.Data = null;
				}

				query.SetFieldValue(Fields.DialogPages.Data, query.Escape(page.Data));
			}

			query.SetFieldValue(Fields.DialogPages.Assembly, query.Escape(page.Assembly, 255));
			query.SetFieldValue(Fields.DialogPages.ClassName, query.Escape(page.ClassName, 255));
			query.SetFieldValue(Fields.DialogPages.UsedInPanel, page.UsedInPanel ? 1 : 0);
			query.SetFieldValue(Fields.DialogPages.UsedInDialog, page.UsedInDialog ? 1 : 0);
			// Hidden is written on insert, and on update only when updateHidden is true.
			if (create || updateHidden)
			{
				query.SetFieldValue(Fields.DialogPages.Hidden, page.Hidden ? 1 : 0);
			}
			query.SetFieldValue(Fields.DialogPages.UsedInClient, (int)page.UsedInClient);
			query.SetFieldValue(Fields.DialogPages.GeneratedForGroupID, page.GeneratedForGroupId);
			query.SetFieldValue(Fields.DialogPages.DialogType, (int)page.DialogType);
			query.SetFieldValue(Fields.DialogPages.AccessType, (int)page.AccessType);
			query.SetFieldValue(Fields.DialogPages.ConfigurationUseType, (int)page.ConfigurationUseType);
			query.SetFieldValue(Fields.DialogPages.Filter, query.Escape(page.FilterData ?? String.Empty));
			query.SetFieldValue(Fields.DialogPages.DataXml, query.Escape(page.XmlData ?? String.Empty));
			// Every save clears native data and its flag. SetDialogPageNativeData has to be called
			// again after a save to restore them.
			query.SetFieldValue(Fields.DialogPages.NativeData, query.Escape(String.Empty));
			query.SetFieldValue(Fields.DialogPages.HasNativeData, 0);

			using (DatabaseSession session = new DatabaseSession(Database, "SaveDialogPage"))
			{
				if (create)
				{
					key.Id = query.ExecuteInt();
					if (groupId > 0)
					{
						AddPagesToGroup(groupId, new[] { key.Id });
					}
				}
				else
				{
					query.ExecuteNonQuery();

					// On update, user and configuration rows are deleted and rebuilt from
					// page.Users and page.Configurations. An empty or null list therefore clears
					// them.
					DeleteQueryBuilder deleteUsersQuery =
						DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogPageUsers, Database)
						.WithTerm(Fields.DialogPageUsers.PageID, OperationType.Equal, key.Id);

					deleteUsersQuery.ExecuteNonQuery();

					DeleteQueryBuilder deleteConfigurationsQuery =
						DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogPageConfigurations, Database)
						.WithTerm(Fields.DialogPageConfigurations.PageID, OperationType.Equal, key.Id);

					deleteConfigurationsQuery.ExecuteNonQuery();
				}

				// User Guids are mapped to numeric ids through the Users parameter group. Guids
				// with no matching user are dropped, and when the group supports desktop access
				// only users with DesktopAccess = 1 are kept.
				if (!page.Users.IsNullOrEmpty())
				{
					List<int> userIDs = new List<int>();

					ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, null);
					ParameterGroup usersGroup = parameterGroupsGateway.GetParameterGroup(
						SystemParameterGroups.Users, true, true, true, true) ?? throw new InvalidOperationException(SystemParameterGroups.Users.ToString());

					// The reader is drained into userIDs before any insert runs, so the select and
					// the inserts never share an open reader.
					using (DbDataReader reader =
						SelectQueryBuilder.Create(usersGroup, Database)
						.AddField(SystemFields.Id)
						.WithOneOfTerm(SystemFields.Guid, page.Users)
						.WithTermIf(usersGroup.SupportsDesktop, SystemFields.DesktopAccess, OperationType.Equal, 1)
						.ExecuteReader())
					{
						while (reader.Read())
						{
							userIDs.Add(reader.GetInt32(0));
						}
					}

					foreach (int userID in userIDs)
					{
						InsertQueryBuilder insertQuery =
						(InsertQueryBuilder)InsertQueryBuilder.Create<SystemTables>(SystemTables.DialogPageUsers, Database)
							.SetQueryName("4DDE1428-1701-4BD6-B42E-4D7F9390C47A")
							.SetFieldValue(Fields.DialogPageUsers.PageID, key.Id)
							.SetFieldValue(Fields.DialogPageUsers.UserID, userID);

						insertQuery.ExecuteNonQuery();
					}
				}

				if (!page.Configurations.IsNullOrEmpty())
				{
					// The HashSet removes duplicate configuration Guids before they go into the IN
					// list.
					HashSet<Guid> guidSet = new HashSet<Guid>(page.Configurations);
					if (guidSet.Count > 0)
					{
						// Insert-select from ClientConfigurations copies each matching
						// configuration's id and Guid next to this page id. Guids with no
						// configuration row insert nothing.
						InsertSelectQueryBuilder insertQuery = InsertSelectQueryBuilder.Create(
							Table(SystemTables.DialogPageConfigurations), Table(SystemTables.ClientConfigurations), Database);

						insertQuery.SetFieldValue(Fields.DialogPageConfigurations.PageID, key.Id.ToString());

						insertQuery.SetFieldValue(
							Fields.DialogPageConfigurations.ConfigurationID,
							Fields.ClientConfigurations.PK);

						insertQuery.SetFieldValue(
							Fields.DialogPageConfigurations.ConfigurationGuid,
							Fields.ClientConfigurations.Guid);

						insertQuery.Where.AddOneOfTerm(Fields.ClientConfigurations.Guid, guidSet);
						insertQuery.ExecuteNonQuery();
					}
				}

				session.Commit();
			}

			return key;
		}

		/// <summary>
		/// Unknown page ids skip the access check, and the delete then returns false.
		/// </summary>
		public bool DeleteDialogPage(int id)
		{
			CheckDialogPageAccess(id, false);
			DeleteQueryBuilder query =
				DeleteQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);

			query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, id);
			using (new DatabaseSession(Database))
			{
				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Resolves the dialog's parameter group and runs CheckAccess on it. When no group id is
		/// found, it throws if throwOnError is set and otherwise returns without any check.
		/// </summary>
		private void CheckDialogAccess(int dialogId, bool throwOnError)
		{
			SelectQueryBuilder query =
							SelectQueryBuilder.Create<SystemTables>(SystemTables.Dialogs, Database);

			query.AddField(Fields.Dialogs.GroupID);
			query.Where.AddTerm(Fields.Dialogs.PK, OperationType.Equal, dialogId);
			using (new DatabaseSession(Database))
			{
				int groupId = query.ExecuteInt(false);
				if (groupId <= 0)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(groupId.ToString());
					}

					return;
				}

				CheckAccess(groupId);
			}
		}

		/// <summary>
		/// Dialog groups carry no parameter group id, so the query joins to the group's dialog to
		/// get it. A group without a dialog either throws or skips the check, depending on
		/// throwOnError.
		/// </summary>
		private void CheckDialogGroupAccess(int groupId, bool throwOnError)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogGroups, "dg", Database);

			query
				.AddJoin(SystemTables.Dialogs, "d")
				.On.AddTerm("dg", Fields.DialogGroups.DialogID, OperationType.Equal, "d", Fields.Dialogs.PK);
			query.AddField(Fields.Dialogs.GroupID);
			query.Where.AddTerm("dg", Fields.DialogGroups.PK, OperationType.Equal, groupId);
			using (new DatabaseSession(Database))
			{
				int parameterGroupId = query.ExecuteInt(false);
				if (parameterGroupId <= 0)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(parameterGroupId.ToString());
					}

					return;
				}

				CheckAccess(parameterGroupId);
			}
		}

		/// <summary>
		/// Resolves the page's parameter group directly from DialogPages. A page not found either
		/// throws or skips the check, depending on throwOnError.
		/// </summary>
		private void CheckDialogPageAccess(int pageId, bool throwOnError)
		{
			SelectQueryBuilder query =
				SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);

			query.AddField(Fields.DialogPages.GroupID);
			query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, pageId);
			using (new DatabaseSession(Database))
			{
				int groupId = query.ExecuteInt(false);
				if (groupId <= 0)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(groupId.ToString());
					}

					return;
				}

				CheckAccess(groupId);
			}
		}

		/// <summary>
		/// When the parameter group cannot be loaded, no check is made. Otherwise
		/// CheckSaveParameterGroupAccess decides, using the ReferenceChangeWindowSettings command.
		/// </summary>
		private void CheckAccess(int parameterGroupId)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
			ParameterGroup group = gateway.GetParameterGroup(parameterGroupId, true);
			if (group == null)
			{
				return;
			}

			gateway.CheckSaveParameterGroupAccess(group, AccessCommandId.ReferenceChangeWindowSettings);
		}

		/// <summary>
		/// Exports pages as XML. pageIds maps a dialog group id to the page ids wanted from it.
		/// Each group's pages are read in that group's Order, and a page found under several groups
		/// is kept once, from its first occurrence. The method returns null for null or empty input
		/// or when no page matches. The caller owns the returned stream, which is positioned at its
		/// start.
		/// </summary>
		public Stream Export(Dictionary<int, List<int>> pageIds)
		{
			if (pageIds.IsNullOrEmpty())
			{
				return null;
			}

			using (DatabaseSession session = new DatabaseSession(Database))
			{
				const string tableName = "DialogPages";
				const string tableGroupPages = "DialogGroupPages";

				Dictionary<int, DialogPage> pages = new Dictionary<int, DialogPage>();
				foreach (KeyValuePair<int, List<int>> pair in pageIds)
				{
					// All DialogPages fields except Count are selected in enum order, so ReadPages
					// can read this query by position as it does in GetDialogData.
					SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, tableName, Database)
						.AddFields(tableName, ((Fields.DialogPages[])Enum.GetValues(typeof(Fields.DialogPages))).Except(Fields.DialogPages.Count).TakeArray())
						.WithTerm(tableGroupPages, Fields.DialogGroupPages.DialogGroupID, OperationType.Equal.GetOperation(), pair.Key)
						.WithOneOfTerm(tableName, Fields.DialogPages.PK, pair.Value)
						.AddOrder(tableGroupPages, Fields.DialogGroupPages.Order);

					// The membership table is right-outer-joined, and the Where term on its
					// DialogGroupID limits rows to the current group, whose Order drives the sort.
					query.AddJoin(SystemTables.DialogGroupPages, tableGroupPages, JoinType.RightOuter)
						.On.AddTerm(tableName, Fields.DialogPages.PK, OperationType.Equal.GetOperation(), tableGroupPages, Fields.DialogGroupPages.PageID);

					foreach (KeyValuePair<int, DialogPage> subPair in ReadPages(query))
					{
						// An earlier group's copy of a page wins. Later duplicates are ignored.
						if (!pages.ContainsKey(subPair.Key))
						{
							pages.Add(subPair.Key, subPair.Value);
						}
					}
				}

				if (pages.IsNullOrEmpty())
				{
					return null;
				}

				ParameterGroupDialogData data = new ParameterGroupDialogData();
				// Users and configurations are filled so the serialized pages carry them.
				FillDialogPageUsers(session, pages);
				FillDialogPageConfigurations(session, pages, data);

				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops XmlSerializer from writing
				// xsi and xsd declarations on each page element.
				namespaces.Add(String.Empty, String.Empty);
				// The stream is not disposed here. XmlWriter leaves it open because CloseOutput is
				// false by default.
				MemoryStream stream = new MemoryStream();

				XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement(tableName);
					foreach (KeyValuePair<int, DialogPage> pair in pages)
					{
						// Each page is written as a child of the DialogPages root with the
						// serializer at index 21 of Serialization.Serializers.
						Serialization.Serializers[21].Serialize(writer, pair.Value, namespaces);
					}

					writer.WriteEndElement();
					writer.WriteEndDocument();
				}

				// Rewinding lets the caller read the XML from the first byte.
				stream.Position = 0;
				return stream;
			}
		}

		/// <summary>
		/// Stores native data for one page. Null is stored as an empty string, and HasNativeData is
		/// 1 only for non-empty text. The result is true even when no row matched pageId.
		/// </summary>
		public bool SetDialogPageNativeData(int pageId, string data)
		{
			using (new DatabaseSession(Database))
			{
				UpdateQueryBuilder query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				query.SetFieldValue(Fields.DialogPages.NativeData, query.Escape(data ?? String.Empty));
				query.SetFieldValue(Fields.DialogPages.HasNativeData, String.IsNullOrEmpty(data) ? 0 : 1);
				query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, pageId);
				query.ExecuteNonQuery();
				return true;
			}
		}

		/// <summary>
		/// Returns the NativeData text of the first matching row, or null when the page does not
		/// exist.
		/// </summary>
		public string GetDialogPageNativeData(int pageId)
		{
			using (new DatabaseSession(Database))
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.DialogPages, Database);
				query.AddField(Fields.DialogPages.NativeData);
				query.Where.AddTerm(Fields.DialogPages.PK, OperationType.Equal, pageId);
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						return reader.GetString(0);
					}

					return null;
				}
			}
		}
	}
}

/*
 * Builds a list of reference groups for undoing check-outs and caches it in static fields, so
 * later calls reuse it. `GetUndoCheckOutReferences` first sets the group GUID list through
 * `InitializeReferences`, then reads the matching parameter-group rows. For each group it reads
 * the group's objects and then the icons of the classes those objects use. Groups without objects
 * are dropped. The cache is written only after every group has been processed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class UndoCheckOutReferencesHelper
	{
		private const string _aliaseBase = "base";
		private const string _aliasChild = "child";
		private const string _aliasClasses = "c";
		private const string _aliasClassIcons = "ClassIcons";
		private const string _aliasClientViews = "cv";
		private const string _aliasParameterGroups = "pg";
		private const string _aliasParameters = "p";
		private const string _aliasReferenceTableName = "r";

		private const string _fieldId = "ID";
		private const string _fieldIcon = "Icon";

		/// <summary>
		/// Filled by `InitializeReferences` on each uncached call and then used as the GUID filter
		/// of the parameter-group query.
		/// </summary>
		private static List<Guid> _undoCheckOutReferenceGuids;
		/// <summary>
		/// Process-wide cache of the finished result; once it is non-null, every later call returns
		/// it without touching the database.
		/// </summary>
		private static List<UndoCheckOutInfo> _undoCheckOutReferences;

		private static void InitializeReferences(Int32 databaseVersion)
		{
			// Starts with two groups; a third is added only for databases whose version number is
			// below 17017.
			_undoCheckOutReferenceGuids = new List<Guid>(2)
			{
				SystemParameterGroups.TechnologicalProcesses,
				SystemParameterGroups.Users
			};
			if (databaseVersion < 17017)
			{
				_undoCheckOutReferenceGuids.Add(SystemParameterGroups.Nomenclature);
			}
		}

		public static List<UndoCheckOutInfo> GetUndoCheckOutReferences(DatabaseInfo dbInfo)
		{
			// When the cache is empty but the database does not exist or desktop disabling is
			// skipped, this returns the still-null cache, so the caller gets null and nothing is
			// cached.
			if (_undoCheckOutReferences != null || !dbInfo.Exists || ParameterGroupsGateway.SkipDesktopDisable)
			{
				return _undoCheckOutReferences;
			}
			
			InitializeReferences(dbInfo.DatabaseVersion);
			
			using (DatabaseGateway gateway = dbInfo.CreateDatabaseGateway())
			{
				using (DatabaseSession session = new DatabaseSession(gateway))
				{
					if (!TableExistCache.Instance.CheckTableExists<SystemTables>(gateway, SystemTables.ParameterGroups))
					{
						// Returns null without caching, so a later call will query again.
						return null;
					}

					// Column order here (PK, Guid, Caption, TableName, Icon, default field name)
					// must match the reader indexes 0 to 5 used below. Only groups whose GUID is
					// in the list and whose SupportsDesktop equals 1 are returned.
					SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, _aliasParameterGroups, session.Database)
						.AddField(_aliasParameterGroups, ParameterGroups.PK)
						.AddField(_aliasParameterGroups, ParameterGroups.Guid)
						.AddField(_aliasParameterGroups, ParameterGroups.Caption)
						.AddField(_aliasParameterGroups, ParameterGroups.TableName)
						.AddField(_aliasParameterGroups, ParameterGroups.Icon)
						.AddField(_aliasParameters, Parameters.FieldName)
						.WithOneOfTerm(session.Database.Naming.GetFieldName(_aliasParameterGroups, ParameterGroups.Guid), _undoCheckOutReferenceGuids)
						.WithTerm(session.Database.Naming.GetFieldName(_aliasParameterGroups, ParameterGroups.SupportsDesktop), "=", 1);

					// A left outer join keeps groups that have no default parameter; for those,
					// column 5 is null and the object name falls back to an ID-based label.
					queryBuilder
						.AddJoin(SystemTables.Parameters, _aliasParameters, JoinType.LeftOuter).On
						.AddTerm(_aliasParameters, Parameters.PK, "=", _aliasParameterGroups, ParameterGroups.DefaultParameterID);

					List<UndoCheckOutInfo> list = new List<UndoCheckOutInfo>();
					
					using (DbDataReader reader = queryBuilder.ExecuteReader())
					{
						while (reader.Read())
						{
							// Key 0 of `ClassIcons` holds the group's own icon, or null when the
							// group has none; class icons are added under their class IDs later.
							list.Add(new UndoCheckOutInfo
							{
								ReferenceID = reader.GetInt32(0),
								ReferenceGuid = reader.GetGuid(1),
								ReferenceCaption = reader.GetString(2),
								ReferenceTableName = reader.GetString(3),
								ClassIcons = new Dictionary<Int32, Byte[]>
								{
									{ 0, reader.IsDBNull(4) ? null : (Byte[])reader.GetValue(4) }
								},
								ReferenceDefaultFieldName = reader.IsDBNull(5) ? null : reader.GetString(5)
							});
						}
					}

					// Built in a local list and cached only after the loop completes, so an exception
					// inside it caches nothing.
					List<UndoCheckOutInfo> result = new List<UndoCheckOutInfo>(list.Count);

					for (int i = 0; i < list.Count; i++)
					{
						UndoCheckOutInfo referenceInfo = list[i];
						
						// Queries the group's own table, aliased "r". The inner joins keep only
						// rows whose client view and class both exist.
						queryBuilder = SelectQueryBuilder.Create(session.Database.Naming.GetTableName(referenceInfo.ReferenceTableName, _aliasReferenceTableName), session.Database);
						queryBuilder
							.AddJoin(SystemTables.ClientViews, _aliasClientViews, JoinType.Inner).On
							.AddTerm(_aliasClientViews, ClientViews.s_ClientViewID, "=", _aliasReferenceTableName, SystemFields.ClientViewID);
						queryBuilder
							.AddJoin(SystemTables.Classes, _aliasClasses, JoinType.Inner).On
							.AddTerm(_aliasClasses, Fields.Classes.PK, "=", _aliasReferenceTableName, SystemFields.ClassID);
						queryBuilder.AddField(_aliasReferenceTableName, SystemFields.ID);

						if (referenceInfo.ReferenceDefaultFieldName != null)
						{
							queryBuilder.AddField(_aliasReferenceTableName, referenceInfo.ReferenceDefaultFieldName);
						}
						else
						{
							// Without a default field, the display name is the localized object
							// text followed by " #" and the ID, e.g. ID 42 gives "… #42".
							queryBuilder.AddField(session.Database.SystemFunctions.Concat(new string[]
							{
								(string)session.Database.Escape($"{Strings.Texts.Object} #"),
								session.Database.Naming.GetFieldName(_aliasReferenceTableName, SystemFields.ID)
							}));
						}

						// Selected columns (ID, name, ClassID, class name, client view name) must
						// stay in this order for the reader at the object loop. Only rows with
						// LinkType 0 and a positive ClientViewID qualify.
						queryBuilder
							.AddField(_aliasReferenceTableName, SystemFields.ClassID)
							.AddField(_aliasClasses, Fields.Classes.Name)
							.AddField(_aliasClientViews, ClientViews.s_Name)
							.WithTerm(_aliasReferenceTableName, SystemFields.LinkType, "=", 0)
							.WithTerm(_aliasReferenceTableName, SystemFields.ClientViewID, ">", 0)
							.AddOrder(_aliasClientViews, ClientViews.s_Name)
							.AddOrder(_aliasClasses, Fields.Classes.Name);

						// For the users group, only the administrator object is listed.
						if (referenceInfo.ReferenceGuid == SystemParameterGroups.Users)
						{
							queryBuilder.WithTerm(_aliasReferenceTableName, SystemFields.Name, "=", session.Database.Escape(SystemObjects.AdiministratorObject));
						}

						if (referenceInfo.ReferenceDefaultFieldName != null)
						{
							queryBuilder.AddOrder(_aliasReferenceTableName, referenceInfo.ReferenceDefaultFieldName);
						}
						else
						{
							// With no default field, rows are ordered by ID after view and class
							// name, matching the ID-based label.
							queryBuilder.AddOrder(_aliasReferenceTableName, SystemFields.ID);
						}
					
						referenceInfo.Objects = new List<UndoCheckOutInfo.Object>();
						using (DbDataReader reader = queryBuilder.ExecuteReader())
						{
							while (reader.Read())
							{
								UndoCheckOutInfo.Object item = new UndoCheckOutInfo.Object
								{
									Id = (Int32)reader[0],
									Name = (string)reader[1],
									ClassId = (Int32)reader[2],
									ClassName = (string)reader[3],
									ClientViewName = reader.GetString(4)
								};
								referenceInfo.Objects.Add(item);
							}
						}

						// Groups that produced no objects skip the icon query and are left out of
						// the result.
						if (referenceInfo.Objects.Count > 0)
						{
							queryBuilder = SelectQueryBuilder.Create(session.Database.Naming.GetTableName(_aliasClassIcons, true), session.Database);

							// Defines a recursive CTE named ClassIcons with columns ID and Icon,
							// filled by the anchor and recursive selects below.
							queryBuilder.RecursiveQuery = new CTEQueryBuilder(queryBuilder.TableName, queryBuilder)
								.AddField(session.Database.Naming.GetFieldName(_fieldId))
								.AddField(session.Database.Naming.GetFieldName(_fieldIcon));

							// Anchor part: root classes of this group, those with BaseClassID 0,
							// with their own icons.
							queryBuilder.RecursiveQuery.RecursiveUnion
								.AddSelect(SystemTables.Classes)
								.AddField(Fields.Classes.PK)
								.AddField(Fields.Classes.Icon)
								.WithTerm(Fields.Classes.BaseClassID, "=", 0)
								.WithTerm(Fields.Classes.GroupID, "=", referenceInfo.ReferenceID);

							// Recursive part: each child class takes its own icon or, if that is
							// null, its base class's resolved icon. For example, root A with icon
							// X and child B without one gives B icon X.
							queryBuilder.RecursiveQuery.RecursiveUnion
								.AddSelect(SystemTables.Classes, _aliasChild)
								.AddField(_aliasChild, Fields.Classes.PK)
								.AddField(session.Database.SystemFunctions.IsNull(session.Database.Naming.GetFieldName(_aliasChild, Fields.Classes.Icon), session.Database.Naming.GetFieldName(_aliaseBase, _fieldIcon)))
								.WithTerm(_aliasChild, Fields.Classes.GroupID, "=", referenceInfo.ReferenceID)
								.AddTemporaryTableJoin(_aliasClassIcons, _aliaseBase, JoinType.Inner).On
								.AddTerm(_aliaseBase, _fieldId, "=", _aliasChild, Fields.Classes.BaseClassID);

							SelectQueryBuilder queryBuilderTmp = queryBuilder;

							// Final select keeps only the distinct class IDs used by the objects,
							// and only those whose resolved icon is not null.
							queryBuilderTmp
								.AddField(session.Database.Naming.GetFieldName(_fieldId))
								.AddField(session.Database.Naming.GetFieldName(_fieldIcon))
								.WithOneOfTerm(session.Database.Naming.GetFieldName(_fieldId), referenceInfo.Objects.Select(o => o.ClassId).Distinct())
								.WhenIsNotNull(_fieldIcon);
						
							using (DbDataReader reader = queryBuilder.ExecuteReader())
							{
								while (reader.Read())
								{
									// Stores each resolved icon under its class ID next to the
									// group icon at key 0.
									referenceInfo.ClassIcons[(Int32)reader[0]] = (Byte[])reader.GetValue(1);
								}
							}

							result.Add(referenceInfo);
						}
					}

					// Caching happens here, after all groups succeed; an exception earlier leaves
					// the cache null.
					_undoCheckOutReferences = result;
				}
			}

			return _undoCheckOutReferences;
		}
	}
}

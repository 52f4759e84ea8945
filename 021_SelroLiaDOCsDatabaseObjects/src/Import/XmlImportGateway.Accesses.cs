/*
 * Imports access rights for references from a serialized export. ImportAccesses reads the
 * ReferenceAccesses section and saves any embedded user access groups. It then uses ChangeContext
 * to map exported access-group, user-group and parameter-group keys to current database ids. For
 * each imported reference it merges the exported accesses with the existing ones through
 * AccessGateway. When the section is absent, unreadable or excluded, SetDefaultAccesses applies
 * default rights to the groups the context marks. ReadHeader must run first, because it validates
 * the schema version and stores it in _currentSchemaVersion, which ImportAccesses reads.
 */
using NLog;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerSetup;


namespace SelroLia.DOCs.DatabaseObjects.Import
{
	public partial class XmlImportGateway : ImportGateway
	{
		/// <summary>
		/// Expects the reader at the optional ReferenceAccesses element. Early exits apply defaults
		/// instead; the full path reports the names collected in denied to OnProcess.
		/// </summary>
		private async Task ImportAccesses(TextDataReader reader, ImportContext context)
		{
			// With no ReferenceAccesses element here, nothing is consumed and defaults are
			// applied.
			if (!reader.IsElement || reader.GetNextName() != "ReferenceAccesses")
			{
				SetDefaultAccesses(context);
				return;
			}

			// When accesses are excluded, the whole element is skipped so the reader stays aligned
			// with the parts that follow, and progress is still reported.
			if (!IncludeAccesses)
			{
				SetDefaultAccesses(context);
				reader.Skip();
				await OnProcess().ConfigureAwait(false);
				return;
			}

			if (!reader.ReadStartElement("ReferenceAccesses"))
			{
				SetDefaultAccesses(context);
				return;
			}

			List<GuidKey> exportedAccessGroupKeys;
			if (reader.ReadStartArray("AccessGroups"))
			{
				// Exported keys pair a source-database id with a Guid. If the array is absent, an
				// empty list is used.
				exportedAccessGroupKeys = ReadKeys(reader, 20);
				reader.ReadEndArray();
			}
			else
			{
				exportedAccessGroupKeys = new List<GuidKey>();
			}

			var accessGateway = new AccessGateway(this);

			if (reader.IsElement && reader.GetNextName() == "UserAccessGroups")
			{
				var groups = new List<AccessGroup>();

				if (reader.ReadStartElement("UserAccessGroups"))
				{
					while (reader.IsObject("AccessGroup"))
					{
						AccessGroup group = reader.Deserialize<AccessGroup>();

						// A group without a name is marked temporary.
						group.Temporary = string.IsNullOrEmpty(group.Name);

						groups.Add(group);

						// For type 1 groups read from files with a schema version below 17000,
						// NeedsService membership in AllowedCommands is inverted. For example, a
						// version 16000 file that lists NeedsService yields a group without it,
						// and one that omits it yields a group with it.
						if (group.TypeId == 1)
						{
							if (_currentSchemaVersion < 17000)
							{
								if (group.AllowedCommands.Contains((int)AccessCommandId.NeedsService))
									group.AllowedCommands.Remove((int)AccessCommandId.NeedsService);
								else
									group.AllowedCommands.Add((int)AccessCommandId.NeedsService);
							}
						}
					}

					reader.ReadEndElement();
				}

				// Groups are saved only after the whole element has been read, so the reader is
				// past it before any database write.
				foreach (AccessGroup group in groups)
				{
					accessGateway.SaveGroup(group, true);
				}
			}

			// Looking up the exported Guids gives the matching current keys. The resulting
			// ChangeContext is then queried with old ids through GetNewId, where null means no
			// counterpart and the access is skipped.
			Guid[] guids = exportedAccessGroupKeys.Select(a => a.Guid).Distinct().ToArray();

			List<GuidKey> currentAccessGroupKeys = accessGateway.GetGuidKeys(guids);

			var groupChange = new ChangeContext(exportedAccessGroupKeys, currentAccessGroupKeys);

			ChangeContext userGroupChange;

			if (reader.ReadStartArray("UserGroups"))
			{
				List<GuidKey> exportedUserGroupKeys = ReadKeys(reader, 20);
				reader.ReadEndArray();

				// User groups are resolved as references of the system Users parameter group.
				var referenceGateway = new ReferenceGateway(this, ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, false, false, true, true));

				List<GuidKey> currentUserGroupKeys = referenceGateway.GetGuidKeys(exportedUserGroupKeys.Select(a => a.Guid).Distinct().ToArray());

				userGroupChange = new ChangeContext(exportedUserGroupKeys, currentUserGroupKeys);
			}
			else
			{
				userGroupChange = ChangeContext.Empty;
			}

			// This stays Empty when the file has no ParameterGroups array.
			var parameterGroupChange = ChangeContext.Empty;

			if (reader.ReadStartArray("ParameterGroups"))
			{
				List<GuidKey> exportedParameterGroupKeys = ReadKeys(reader, 20);
				reader.ReadEndArray();

				List<GuidKey> currentParameterGroupKeys = ParameterGroupsGateway.GetParameterGroups(exportedParameterGroupKeys.Select(key => key.Guid), false, false, true, true, false)
					.Select(group => group.Key).ToList();

				parameterGroupChange = new ChangeContext(exportedParameterGroupKeys, currentParameterGroupKeys);
			}

			var denied = new ObjectNameCollection();

			// JSON input wraps the reference entries in an Objects array that is closed after the
			// loop; otherwise the entries follow directly.
			bool isBinary = true;
			bool isElement = true;
			if (isBinary && reader.IsJson)
			{
				isBinary = false;
				isElement = reader.ReadStartArray("Objects");
			}

			if (isElement)
			{
				// Ids collected here have their rights cache refreshed once, after all references
				// are processed.
				var referencesToRebuildRights = new HashSet<int>();
				var linksWithChangedForbiddenItems = new HashSet<int>();

				while (reader.IsObject(_referenceHeaderElementName))
				{
					Guid oldReferenceGuid = ReadGroupHeader(reader, true, out string path);

					// A zero id means this import has no new object for the reference. Its entry
					// body is skipped and its end element consumed.
					int refId = context.FindNewObject(oldReferenceGuid);
					if (refId == 0)
					{
						reader.Skip();
						reader.ReadEndElement();
						continue;
					}

					// The old reference id is needed to map exported object ids to their new ids.
					int oldRefId = context.FindOldObject(oldReferenceGuid);

					List<Export.Access> accesses = new List<Export.Access>();

					if (reader.ReadStartElement("Accesses"))
					{
						while (reader.GetNextName() == "Access")
						{
							var access = reader.Deserialize<Export.Access>();
							accesses.Add(access);
						}

						reader.ReadEndElement();
					}

					// In by-settings mode, only accesses whose access-group Guid appears in the
					// reference's settings are kept, and Guids missing from the exported keys are
					// ignored. If no settings or no Accesses list exist, all read accesses are
					// kept.
					if (context.IsBySettingsMode)
					{
						ImportDataReferenceSettings referenceSettings = context.Settings.FirstOrDefault(s => s.ReferenceGuid == oldReferenceGuid);
						if (referenceSettings?.Accesses != null)
						{
							var filteredAccesses = new List<Export.Access>(referenceSettings.Accesses.Count);
							foreach (Guid accessGuid in referenceSettings.Accesses)
							{
								GuidKey groupKey = exportedAccessGroupKeys.Find(guidKey => guidKey.Guid == accessGuid);
								if (groupKey == null)
									continue;

								foreach (var access in accesses.ToArray())
								{
									if (access.AccessId == groupKey.Id)
										filteredAccesses.Add(access);
								}
							}

							accesses = filteredAccesses;
						}
					}

					Guid guid1 = Guid.NewGuid();
					Guid guid2 = Guid.NewGuid();

					bool rebuildObjectsOfCurrentRef = false;

					bool overwriteReferenceAccessObjects = false;

					List<AccessObject> oldReferenceAccessObjects;
					List<AccessObject> oldObjectsAccessObjects;
					List<AccessObject> oldGroupsAccessObjects;

					List<AccessObject> newGroupsAccessObjects;

					// Existing entries are split by AccessTypeID into three working lists. These
					// lists share the same AccessObject instances, so flags set on an entry show
					// in every list holding it.
					oldReferenceAccessObjects = accessGateway.GetAccessesForImport(refId);

					if (context.OverrideUserDefinedAccesses)
					{
						// With override on, every existing entry starts marked for deletion.
						// Entries matched in the object branch below get the flag reset.
						oldReferenceAccessObjects.ForEach(x => x.Delete = true);
					}

					oldObjectsAccessObjects = oldReferenceAccessObjects.Where(a => a.AccessTypeID == AccessTypeID.Reference).ToList();
					oldGroupsAccessObjects = oldReferenceAccessObjects.Where(a => a.AccessTypeID == AccessTypeID.Link).ToList();

					newGroupsAccessObjects = oldReferenceAccessObjects.Where(a => a.AccessTypeID == AccessTypeID.LinkedObjects).ToList();

					// Accesses with a positive LinkId are mapped through parameterGroupChange. The
					// rest are grouped by ObjectId, and object id 0 is written with object id 0
					// for refId.
					foreach (var linkGroup in accesses.GroupBy(access => access.LinkId))
					{
						int oldLinkId = linkGroup.Key;

						List<Export.Access> currentLinkAccesses = linkGroup.ToList();

						if (oldLinkId > 0)
						{
							int? newLinkId = parameterGroupChange.GetNewId(oldLinkId);

							// The && binds first, so link accesses apply when the link maps to a
							// current id and either override is on, or setup mode finds no
							// LinkedObjects entry for that link. Any addition or group change
							// marks the list for rewriting.
							if (newLinkId != null && (context.IsSetupMode && newGroupsAccessObjects.FirstOrDefault(access => access.LinkId == newLinkId.Value) == null || context.OverrideUserDefinedAccesses))
							{
								foreach (Export.Access access in currentLinkAccesses)
								{
									int? newGroupId = groupChange.GetNewId(access.AccessId);
									if (newGroupId == null)
										continue;

									int? newUserId = userGroupChange.GetNewId(access.UserId);
									if (newUserId == null)
										continue;

									// An existing entry is matched by link and user, and only its
									// group is replaced.
									AccessObject newAccess = newGroupsAccessObjects.FirstOrDefault(a => a.LinkId == newLinkId.Value && a.UserId == newUserId.Value);
									if (newAccess == null)
									{
										newAccess = new AccessObject { AccessTypeID = AccessTypeID.LinkedObjects, GroupId = newGroupId.Value, LinkId = newLinkId.Value, UserId = newUserId.Value };
										newGroupsAccessObjects.Add(newAccess);
										overwriteReferenceAccessObjects = true;
									}
									else if (newAccess.GroupId != newGroupId.Value)
									{
										newAccess.GroupId = newGroupId.Value;
										overwriteReferenceAccessObjects = true;
									}
								}
							}
						}
						else
						{
							foreach (var objectGroup in currentLinkAccesses.GroupBy(a => a.ObjectId))
							{
								int newObjectId = 0;

								int oldObjectId = objectGroup.Key;
								// A nonzero object id needs objects to be included and a new
								// counterpart. An object without one is recorded in denied with
								// AddObjects.
								if (oldObjectId != 0)
								{
									if (!IncludeObjects)
										continue;

									newObjectId = context.FindNewObject(oldObjectId, oldRefId, ImportedObjectType.Object);
									if (newObjectId == 0)
									{
										denied.Add(guid2, path, ReferenceImportType.AddObjects);
										continue;
									}
								}

								// Rights are checked unless the session is an administrator and
								// admins are exempt. Object id 0 needs ObjectCreateChildren on the
								// reference; other objects need ObjectChangeAccess on that object.
								if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
								{
									AllowedObjectInfo allowed;

									if (newObjectId == 0)
									{
										if (!accessGateway.IsCommandAllowed(AccessCommandId.ObjectCreateChildren, refId, 0, out allowed))
										{
											denied.Add(oldReferenceGuid, path, ReferenceImportType.Update);
											continue;
										}
									}
									else if (!accessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeAccess, refId, newObjectId, out allowed))
									{
										denied.Add(guid1, path, ReferenceImportType.Update);
										continue;
									}
								}

								bool allowSetObjectAccess = false;

								var addReferenceInfo = context.OverrideUserDefinedAccesses;

								if (newObjectId == 0)
								{
									// For object id 0 with override off, entries are added when
									// the reference has no existing access other than TimeCards
									// entries.
									addReferenceInfo = addReferenceInfo || (!context.OverrideUserDefinedAccesses && !oldReferenceAccessObjects.Any(x => x.AccessTypeID != AccessTypeID.TimeCards));
								}

								List<AccessObject> newObjectsAccessData = oldGroupsAccessObjects.Where(a => a.ObjectID == newObjectId).ToList();

								foreach (Export.Access access in objectGroup)
								{
									int? newGroupId = groupChange.GetNewId(access.AccessId);
									if (newGroupId == null)
										continue;

									int? newUserId = userGroupChange.GetNewId(access.UserId);
									if (newUserId == null)
										continue;

									// The group is loaded for its TypeId: type 1 groups go to the
									// reference-level list, others to the object's Link list.
									GuidKey groupKey = accessGateway.GetGuidKeys(new List<int> { newGroupId.Value }).FirstOrDefault();
									AccessGroup group = groupKey == null || groupKey.IsEmpty ? null : accessGateway.GetGroup(groupKey);
									if (group == null)
										continue;

									bool isReferenceGroup = group.TypeId == 1;
									AccessObject userAccess = isReferenceGroup ? oldObjectsAccessObjects.Find(ao => ao.UserId == newUserId.Value) : newObjectsAccessData.Find(ao => ao.UserId == newUserId.Value);
									if (userAccess == null)
									{
										if (isReferenceGroup)
										{
											// The flag takes the value computed for the latest
											// access that sets it.
											rebuildObjectsOfCurrentRef = (context.IsSetupMode && !context.ExistingGroups.ContainsKey(oldReferenceGuid)) || addReferenceInfo;

											oldObjectsAccessObjects.Add(new AccessObject { AccessTypeID = AccessTypeID.Reference, GroupId = newGroupId.Value, UserId = newUserId.Value });
											continue;
										}

										allowSetObjectAccess = (context.IsSetupMode && !context.ExistingGroups.ContainsKey(oldReferenceGuid)) || addReferenceInfo;

										// An AccessDirection value outside the enum falls back to
										// Children.
										AccessDirection direction = Enum.IsDefined(typeof(AccessDirection), access.AccessDirection) ? (AccessDirection)access.AccessDirection : AccessDirection.Children;
										userAccess = new AccessObject { AccessTypeID = AccessTypeID.Link, GroupId = newGroupId.Value, UserId = newUserId.Value, AccessDirection = direction };

										newObjectsAccessData.Add(userAccess);
										// The entry is added to both lists, so object id 0 entries
										// also count in the reference-level check further down.
										oldGroupsAccessObjects.Add(userAccess);
									}
									else
									{
										// A matched entry is kept even if override marked it for
										// deletion.
										userAccess.Delete = false;

										if (userAccess.GroupId != newGroupId.Value)
										{
											userAccess.GroupId = newGroupId.Value;

											if (isReferenceGroup)
											{
												rebuildObjectsOfCurrentRef = addReferenceInfo;
												userAccess.AccessTypeID = AccessTypeID.Reference;
											}
											else
											{
												allowSetObjectAccess = context.OverrideUserDefinedAccesses;

												userAccess.AccessTypeID = AccessTypeID.Link;
											}
										}
									}
								}

								// Writing is skipped unless a new entry was allowed or some entry
								// is marked for deletion.
								if (!allowSetObjectAccess && !newObjectsAccessData.Any(x => x.Delete))
									continue;

								accessGateway.SetAccess(refId, newObjectId, 0, newObjectsAccessData.ToArray(), null, false, true);

								if (newObjectId == 0)
								{
									// For object id 0, deleted entries are dropped from the shared
									// list, so the later default-access check sees only the
									// remaining ones.
									oldGroupsAccessObjects.RemoveRange(oldGroupsAccessObjects.Where(x => x.ObjectID == newObjectId && x.Delete).ToList());
								}
							}
						}
					}

					// Reference-level entries are written when a rebuild was flagged, or when some
					// are marked deleted while others remain. Their types are first aligned with
					// each group's type in the database.
					if (rebuildObjectsOfCurrentRef || oldObjectsAccessObjects.Any(x => x.Delete) && oldObjectsAccessObjects.Any(x => !x.Delete))
					{
						SetDbAccessGroupTypes(accessGateway, oldObjectsAccessObjects.Where(x => !x.Delete).ToList());

						accessGateway.SetAccess(refId, 0, 0, oldObjectsAccessObjects.ToArray(), null, false, true);
						oldObjectsAccessObjects.RemoveRange(oldObjectsAccessObjects.Where(x => x.Delete).ToList());

						referencesToRebuildRights.Add(refId);
					}

					// If no undeleted Link entry for object id 0 remains, or the reference has
					// only TimeCards entries, its access is cleared and reset to the defaults.
					if (!oldGroupsAccessObjects.Any(x => x.ObjectID == 0 && !x.Delete) || !oldObjectsAccessObjects.Any(x => x.AccessTypeID != AccessTypeID.TimeCards))
					{
						var gateway = new ParameterGroupsGateway(this);
						ParameterGroup referenceGroup = gateway.GetParameterGroup(refId, true);

						accessGateway.ClearAccess(refId, 0);
						accessGateway.SetDefaultReferenceAccess(referenceGroup, true);
					}

					if (overwriteReferenceAccessObjects)
					{
						accessGateway.SetAccess(refId, 0, 0, newGroupsAccessObjects.ToArray(), null, false, true);
						linksWithChangedForbiddenItems.Add(refId);
					}

					// Access filters follow the accesses inside each reference entry and must be
					// read before its end element.
					ReadAccessFilters(reader, accessGateway, userGroupChange, refId);

					reader.ReadEndElement();
				}

				if (!isBinary)
				{
					reader.ReadEndArray();
				}

				// References get their cache refreshed with SystemCreateReference and links with
				// Any, using -1 arrays for both id lists.
				referencesToRebuildRights.ForEach(refid => AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.SystemCreateReference, refid, new[] { -1 }, new[] { -1 }, false, false));
				linksWithChangedForbiddenItems.ForEach(linkId => AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.Any, linkId, new[] { -1 }, new[] { -1 }, false, false));
			}

			reader.ReadEndElement();

			await OnProcess(denied, ImportPartObjectNames.Accesses).ConfigureAwait(false);
		}

		/// <summary>
		/// Sets each access's AccessTypeID to the type stored for its group, changing the list's
		/// items in place. An access whose group is absent from the lookup keeps its type.
		/// </summary>
		private static void SetDbAccessGroupTypes(AccessGateway accessGateway, List<AccessObject> accesses)
		{
			IEnumerable<int> groupIds = accesses.Select(access => access.GroupId).Distinct();
			var groupTypes = accessGateway.GetAccessGroupTypes(groupIds);

			foreach (var access in accesses)
			{
				if (groupTypes.TryGetValue(access.GroupId, out int groupTypeId))
				{
					var groupType = (AccessTypeID)groupTypeId;
					if (access.AccessTypeID != groupType)
					{
						access.AccessTypeID = groupType;
					}
				}
			}
		}

		/// <summary>
		/// Non-link groups are handled when accesses are imported or they have no entries besides
		/// TimeCards and DocumentsApi. Existing rights are replaced only in setup mode, when none
		/// exist, or with override on, yet the id is queued for a cache refresh either way. Links
		/// get default link access based on their master group.
		/// </summary>
		private void SetDefaultAccesses(ImportContext importContext)
		{
			// An empty set of default-access groups means no gateways are created and nothing is
			// refreshed.
			if (!importContext.GroupsWithDefaultAccesses.Any())
				return;

			var accessGateway = new AccessGateway(this);
			var parameterGroupGateway = new ParameterGroupsGateway(this);

			var refIds = new List<int>();
			var linkIds = new List<int>();

			foreach (int refId in importContext.GroupsWithDefaultAccesses)
			{
				ParameterGroup group = parameterGroupGateway.GetParameterGroup(refId, true);
				if (!group.IsLink)
				{
					IEnumerable<AccessObject> currentReferenceAccesses = accessGateway.GetAccessesForImport(refId).Where(x => x.AccessTypeID != AccessTypeID.TimeCards && x.AccessTypeID != AccessTypeID.DocumentsApi);

					if (IncludeAccesses || !currentReferenceAccesses.Any())
					{
						if (importContext.IsSetupMode || !currentReferenceAccesses.Any() || importContext.OverrideUserDefinedAccesses)
						{
							accessGateway.ClearAccess(refId, 0);
							accessGateway.SetDefaultReferenceAccess(group, true);
						}

						refIds.Add(refId);
					}
				}
				else
				{
					ParameterGroup masterGroup = parameterGroupGateway.GetMasterGroup(group);
					accessGateway.SetDefaultLinkAccess(masterGroup.Key.Id, group.Key, false);

					linkIds.Add(refId);
				}
			}

			refIds.ForEach(refId => AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.SystemCreateReference, refId, new[] { -1 }, new[] { -1 }, false, false));
			linkIds.ForEach(linkId => AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.Any, linkId, new[] { -1 }, new[] { -1 }, false, false));
		}

		/// <summary>
		/// Header elements are read in a fixed order, and each ReadStartElement is matched by a
		/// ReadEndElement. The Product value is read and discarded.
		/// </summary>
		private void ReadHeader(TextDataReader reader, ImportContext context)
		{
			// Product

			reader.ReadStartElement("Product");
			reader.ReadStringValue();
			reader.ReadEndElement();

			// ProductVersion

			reader.ReadStartElement("ProductVersion");
			// The parsed version is used only in the unsupported-format error, and a malformed
			// string throws from the Version constructor.
			var version = new Version(reader.ReadStringValue());
			reader.ReadEndElement();

			// SchemaVersion

			reader.ReadStartElement("SchemaVersion");
			_currentSchemaVersion = reader.ReadIntValue();
			context.SchemaVersion = _currentSchemaVersion;
			reader.ReadEndElement();

			// Accepted schema versions run from 8 through 17003 inclusive; for example, 17004 or 7
			// throws UnsupportedFileFormatException.
			if (_currentSchemaVersion < 8 || _currentSchemaVersion > 17003)
			{
				throw new UnsupportedFileFormatException(_currentSchemaVersion, version);
			}

			// Mode is optional. Only the value Incremental sets incremental mode, and any other
			// value leaves it unchanged.
			if (reader.ReadStartElement("Mode"))
			{
				if (reader.ReadStringValue() == "Incremental")
				{
					context.IsIncrementalMode = true;
				}

				reader.ReadEndElement();
			}
		}
	}
}

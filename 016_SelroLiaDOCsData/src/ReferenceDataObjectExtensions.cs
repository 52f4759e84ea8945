/*
 * Holds the in-memory form of a reference object: a key, a list of parameter values, and several
 * link collections keyed by group id. The collections hold plain object ids, id-plus-version
 * links, cross-group links, nested linked objects and deleted links. Most collections stay null
 * until first use and are created by the private Internal properties, so the public getters can
 * return null. Many operations recurse into the nested linked objects and so act on a whole tree
 * at once: collecting parameter and group ids, clearing data, zeroing keys and preparing copies.
 * Import remaps ids through an import context in two passes: the first pass handles the object's
 * own identity and parameters, and the second handles its outgoing links. RemoveMissedLinks prunes
 * references to objects that are absent from the supplied id sets.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

#endregion

namespace SelroLia.DOCs.Data
{
	public partial class ReferenceDataObject
	{
		/// <summary>
		/// Error alone, and Error combined by bitwise OR with Prototype or with Partial, kept as
		/// int flag combinations.
		/// </summary>
		public static readonly int[] ErrorStates = { (int)States.Error, (int)States.Error | (int)States.Prototype, (int)States.Error | (int)States.Partial };
		/// <summary>
		/// Single flag values only; unlike ErrorStates, no combinations are listed.
		/// </summary>
		public static readonly int[] NormalStates = { (int)States.Normal, (int)States.Prototype, (int)States.PrivateFolder };

		/// <summary>
		/// RegisterImportedObject calls this only when Key.Id is 0, passing the object's guid and
		/// its resolved parameter group to get a database id.
		/// </summary>
		public delegate int GetObjectId(Guid guid, ParameterGroup group);

		/// <summary>
		/// RemoveLinks passes this object's GroupId and a link's group id; the result is the key
		/// looked up in the linked-object id collections.
		/// </summary>
		public delegate int GetSlaveGroupId(int groupId, int linkId);

		/// <summary>
		/// ReplaceImportedSecondStage passes a link's group id as linkId and the object's own
		/// GroupId as groupId; a result of 0 empties that link.
		/// </summary>
		public delegate int GetImportedSlaveGroupId(IImportContext context, int linkId, int groupId);

		/// <summary>
		/// RegisterImportedObject passes only the group id, so logIfNotFound keeps its default of
		/// true.
		/// </summary>
		public delegate ParameterGroup GetParameterGroup(int groupId, bool logIfNotFound = true);

		public ReferenceDataObject()
			: this(0, Guid.Empty)
		{
		}

		public ReferenceDataObject(Guid guid)
			: this(0, guid)
		{
		}

		/// <summary>
		/// Parameters starts as an empty list, while every link collection and Signatures stays
		/// null until something is added.
		/// </summary>
		public ReferenceDataObject(int id, Guid guid)
		{
			Key = new GuidKey(id, guid);
			Parameters = new List<Parameter>();
		}

		/// <summary>
		/// Returns true as soon as any stored parameter id appears in the group's parameter list.
		/// </summary>
		public bool ContainsGroupValues(ParameterGroup group)
		{
			return Parameters.FirstOrDefault(
				p => group.Parameters.Contains(p.ParameterId)) != null;
		}

		#region Ссылки

		#region Служебные

		/// <summary>
		/// Creates and stores an empty list on first access, so the add methods never see null,
		/// while GetLinks reads the raw field and can still return null.
		/// </summary>
		private List<GroupObjects<int>> LinksInternal
		{
			get
			{
				return Links ?? (Links = new List<GroupObjects<int>>());
			}
		}

		private List<GroupObjects<ObjectVersion>> DesktopLinksInternal
		{
			get
			{
				return DesktopLinks ?? (DesktopLinks = new List<GroupObjects<ObjectVersion>>());
			}
		}

		private List<GroupObjects<AnyReferenceLink>> AnyReferenceLinksInternal
		{
			get
			{
				return AnyReferenceLinks ?? (AnyReferenceLinks = new List<GroupObjects<AnyReferenceLink>>());
			}
		}

		private List<GroupObjects<ReferenceDataObject>> LinkedObjectsInternal
		{
			get
			{
				return LinkedObjects ?? (LinkedObjects = new List<GroupObjects<ReferenceDataObject>>());
			}
		}

		private List<GroupObjects<int>> DeletedLinksInternal
		{
			get
			{
				return DeletedLinks ?? (DeletedLinks = new List<GroupObjects<int>>());
			}
		}

		private List<GroupObjects<ObjectVersion>> DeletedDesktopLinksInternal
		{
			get
			{
				return DeletedDesktopLinks ?? (DeletedDesktopLinks = new List<GroupObjects<ObjectVersion>>());
			}
		}

		#endregion

		#region Ссылки на объекты

		#region Методы для работы со ссылками на объекты

		/// <summary>
		/// SingleOrDefault is used here, so two entries with the same group id make this throw
		/// InvalidOperationException. Without the flag, duplicates are kept: AddLink(5, 7) twice
		/// gives [7, 7]; with dontAddDuplicates the second call leaves [7].
		/// </summary>
		public void AddLink(int groupId, int objectId, bool dontAddDuplicates = false)
		{
			var link = LinksInternal.SingleOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				LinksInternal.Add(link = new GroupObjects<int>(groupId));
			}

			if (dontAddDuplicates && link.Objects.Contains(objectId))
			{
				return;
			}

			link.Objects.Add(objectId);
		}

		/// <summary>
		/// Writes to DesktopLinks, not Links. The duplicate check needs both the id and the version
		/// to match, so (7, v1) and (7, v2) are both kept.
		/// </summary>
		public void AddLink(int groupId, int objectId, int version, bool dontAddDuplicates = false)
		{
			var link = DesktopLinksInternal.SingleOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				DesktopLinksInternal.Add(link = new GroupObjects<ObjectVersion>(groupId));
			}

			if (dontAddDuplicates && link.Objects.Any(o => o.ObjectId == objectId && o.Version == version))
			{
				return;
			}

			link.Objects.Add(new ObjectVersion { ObjectId = objectId, Version = version });
		}

		/// <summary>
		/// Affects Links only; DesktopLinks and the deleted collections keep their entries for this
		/// group.
		/// </summary>
		public void RemoveLinks(int groupId)
		{
			LinksInternal.RemoveAll(link => link.GroupId == groupId);
		}

		/// <summary>
		/// Returns the backing list itself, or null if nothing was ever added; SetLinks replaces it
		/// by reference.
		/// </summary>
		public List<GroupObjects<int>> GetLinks()
		{
			return Links;
		}

		public void SetLinks(List<GroupObjects<int>> links)
		{
			Links = links;
		}

		public List<int> GetLinks(int groupId)
		{
			// Null when there is no collection or no entry for the group.
			return Links?.FirstOrDefault(l => groupId == l.GroupId)?.Objects;
		}

		public List<ObjectVersion> GetDesktopLinks(int groupId)
		{
			return DesktopLinks?.FirstOrDefault(l => l.GroupId == groupId)?.Objects;
		}

		#endregion

		#region Связанные объекты

		public void AddLinkedObject(int groupId, ReferenceDataObject obj)
		{
			AddLinkedObjects(groupId, new[] { obj });
		}

		/// <summary>
		/// An empty input returns early, so no empty group entry is created. Objects are appended
		/// with no duplicate check.
		/// </summary>
		public void AddLinkedObjects(int groupId, IReadOnlyCollection<ReferenceDataObject> objects)
		{
			if (objects.Count == 0)
			{
				return;
			}

			var link = LinkedObjectsInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				LinkedObjectsInternal.Add(link = new GroupObjects<ReferenceDataObject>(groupId));
			}

			link.Objects.AddRange(objects);
		}

		public List<GroupObjects<ReferenceDataObject>> GetLinkedObjects()
		{
			return LinkedObjects;
		}

		public List<ReferenceDataObject> GetLinkedObjects(int groupId)
		{
			// Going through the Internal property creates an empty LinkedObjects list as a side
			// effect; the result is still null when the group has no entry.
			return LinkedObjectsInternal.FirstOrDefault(l => groupId == l.GroupId)?.Objects;
		}

		public void RemoveLinkedObjects(int groupId)
		{
			var link = LinkedObjectsInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link != null)
			{
				LinkedObjectsInternal.Remove(link);
			}
		}

		/// <summary>
		/// List.Remove uses the overridden Equals, so another instance with the same Key removes
		/// the first equal object.
		/// </summary>
		public void RemoveLinkedObject(int groupId, ReferenceDataObject obj)
		{
			var link = LinkedObjectsInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link != null)
			{
				link.Objects.Remove(obj);
			}
		}

		#endregion

		#region Удаленные ссылки на объекты

		/// <summary>
		/// Ids are appended with no duplicate check, unlike AddLink with dontAddDuplicates.
		/// </summary>
		public void AddDeletedLink(int groupId, int id)
		{
			var link = DeletedLinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				DeletedLinksInternal.Add(link = new GroupObjects<int>(groupId));
			}

			link.Objects.Add(id);
		}

		/// <summary>
		/// A null or empty set is ignored, so no empty group entry is created.
		/// </summary>
		public void AddDeletedLink(int groupId, HashSet<int> ids)
		{
			if (ids.IsNullOrEmpty())
			{
				return;
			}

			var link = DeletedLinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				link = new GroupObjects<int>(groupId);
				DeletedLinksInternal.Add(link);
			}

			link.Objects.AddRange(ids);
		}

		/// <summary>
		/// Id-plus-version deletions go to DeletedDesktopLinks, with no duplicate check.
		/// </summary>
		public void AddDeletedLink(int groupId, int id, int version)
		{
			var link = DeletedDesktopLinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (link == null)
			{
				DeletedDesktopLinksInternal.Add(link = new GroupObjects<ObjectVersion>(groupId));
			}

			link.Objects.Add(new ObjectVersion { ObjectId = id, Version = version });
		}

		public List<GroupObjects<int>> GetDeletedLinks()
		{
			return DeletedLinks;
		}

		public List<int> GetDeletedLinks(int groupId)
		{
			// Goes through the Internal property, so reading creates an empty DeletedLinks list if
			// none existed.
			return DeletedLinksInternal.FirstOrDefault(l => groupId == l.GroupId)?.Objects;
		}

		public List<ObjectVersion> GetDeletedDesktopLinks(int groupId)
		{
			return DeletedDesktopLinks?.FirstOrDefault(l => l.GroupId == groupId)?.Objects;
		}

		#endregion

		#endregion

		#region Универсальные ссылки

		/// <summary>
		/// Entries are keyed by linkId; each item records its own target group and object plus a
		/// deleted flag, so one linkId can point into several groups.
		/// </summary>
		public void AddAnyReferenceLink(int linkId, int groupId, int objectId, bool deleted = false)
		{
			var link = AnyReferenceLinksInternal.FirstOrDefault(l => linkId == l.GroupId);
			if (link == null)
			{
				link = new GroupObjects<AnyReferenceLink>(linkId);
				AnyReferenceLinksInternal.Add(link);
			}

			var anyObjectReferenceLink = new AnyReferenceLink
			{
				GroupId = groupId,
				ObjectId = objectId,
				Deleted = deleted,
			};

			link.Objects.Add(anyObjectReferenceLink);
		}

		public void RemoveAnyReferenceLinks(int linkId)
		{
			var link = AnyReferenceLinksInternal.FirstOrDefault(l => linkId == l.GroupId);
			if (link != null)
			{
				AnyReferenceLinksInternal.Remove(link);
			}
		}

		public List<GroupObjects<AnyReferenceLink>> GetAnyReferenceLinks()
		{
			return AnyReferenceLinks;
		}

		public void SetAnyReferenceLinks(List<GroupObjects<AnyReferenceLink>> links)
		{
			AnyReferenceLinks = links;
		}

		public List<AnyReferenceLink> GetAnyReferenceLinks(int linkId)
		{
			return AnyReferenceLinks?.FirstOrDefault(l => linkId == l.GroupId)?.Objects;
		}

		#endregion

		#endregion

		/// <summary>
		/// Union of this object's parameter ids and, recursively, those of every nested linked
		/// object, with duplicates removed by the set. Example: own {1, 2}, nested {2, 3} gives {1,
		/// 2, 3}.
		/// </summary>
		public IEnumerable<int> GetParameterIds()
		{
			var ids = new HashSet<int>(Parameters.Count);
			foreach (var parameter in Parameters)
			{
				ids.Add(parameter.ParameterId);
			}

			if (LinkedObjects != null)
			{
				foreach (var linkedObjects in LinkedObjects)
				{
					foreach (var linkedObject in linkedObjects.Objects)
					{
						ids.AddRange(linkedObject.GetParameterIds());
					}
				}
			}

			return ids;
		}

		/// <summary>
		/// Gathers the outer group ids of every link collection plus, recursively, those of the
		/// nested objects, then removes duplicates. For AnyReferenceLinks this is the linkId, not
		/// the target groups. Calling it creates LinkedObjects through the Internal property.
		/// </summary>
		public IEnumerable<int> GetGroups()
		{
			var groupIds = LinkedObjectsInternal.Select(l => l.GroupId).ToList();
			if (!Links.IsNullOrEmpty())
			{
				groupIds.AddRange(Links.Select(g => g.GroupId));
			}

			if (!AnyReferenceLinks.IsNullOrEmpty())
			{
				groupIds.AddRange(AnyReferenceLinks.Select(g => g.GroupId));
			}

			if (!DeletedLinks.IsNullOrEmpty())
			{
				groupIds.AddRange(DeletedLinks.Select(g => g.GroupId));
			}

			if (!DesktopLinks.IsNullOrEmpty())
			{
				groupIds.AddRange(DesktopLinks.Select(g => g.GroupId));
			}

			if (!DeletedDesktopLinks.IsNullOrEmpty())
			{
				groupIds.AddRange(DeletedDesktopLinks.Select(g => g.GroupId));
			}

			foreach (var objects in LinkedObjectsInternal)
			{
				foreach (var linkedObject in objects.Objects)
				{
					groupIds.AddRange(linkedObject.GetGroups());
				}
			}

			return groupIds.Distinct();
		}

		/// <summary>
		/// Yields the same ids as GetGroups but adds them into the caller's set, so one set is
		/// filled through the whole recursion. It does not create the LinkedObjects list.
		/// </summary>
		public void FillGroups(HashSet<int> groupIds)
		{
			if (!LinkedObjects.IsNullOrEmpty())
			{
				foreach (var linkedObjects in LinkedObjects)
				{
					groupIds.Add(linkedObjects.GroupId);

					foreach (var linkedObject in linkedObjects.Objects)
					{
						linkedObject.FillGroups(groupIds);
					}
				}
			}

			if (!Links.IsNullOrEmpty())
			{
				FillGroupsCore(groupIds, Links);
			}

			if (!AnyReferenceLinks.IsNullOrEmpty())
			{
				FillGroupsCore(groupIds, AnyReferenceLinks);
			}

			if (!DeletedLinks.IsNullOrEmpty())
			{
				FillGroupsCore(groupIds, DeletedLinks);
			}

			if (!DesktopLinks.IsNullOrEmpty())
			{
				FillGroupsCore(groupIds, DesktopLinks);
			}

			if (!DeletedDesktopLinks.IsNullOrEmpty())
			{
				FillGroupsCore(groupIds, DeletedDesktopLinks);
			}
		}

		/// <summary>
		/// Adds only each entry's outer GroupId and ignores the items inside.
		/// </summary>
		private static void FillGroupsCore<T>(HashSet<int> groupIds, List<GroupObjects<T>> objects)
		{
			foreach (var link in objects)
			{
				groupIds.Add(link.GroupId);
			}
		}

		/// <summary>
		/// Signatures is created on the first add.
		/// </summary>
		public void AddSignature(Signature signature)
		{
			(Signatures ?? (Signatures = new List<Signature>())).Add(signature);
		}

		public void AddSignatures(IEnumerable<Signature> signatures)
		{
			(Signatures ?? (Signatures = new List<Signature>())).AddRange(signatures);
		}

		/// <summary>
		/// Parameters are matched by key.Id alone; the getter returns null when none matches.
		/// </summary>
		public Parameter this[PrimaryKey key]
		{
			get
			{
				return Parameters.FirstOrDefault(p => p.ParameterId == key.Id);
			}
			set
			{
				// The id in the value must equal key.Id. When a parameter already exists, only its
				// Value is copied over, and the passed object itself is not stored.
				if (value.ParameterId != key.Id) { throw new ArgumentException(nameof(value)); }

				var param = Parameters.FirstOrDefault(p => p.ParameterId == key.Id);
				if (param == null)
				{
					Parameters.Add(value);
				}
				else
				{
					param.Value = value.Value;
				}
			}
		}

		public object GetValue(int parameterId)
		{
			// SingleOrDefault throws InvalidOperationException if two parameters share the id. A
			// missing id throws ArgumentException, unlike the indexer, which returns null.
			var parameter = Parameters.SingleOrDefault(p => p.ParameterId == parameterId);
			if (parameter != null)
			{
				return parameter.Value;
			}

			throw new ArgumentException(
				$"Collection doesn't contain the specified parameter (id={parameterId}) ", nameof(parameterId));
		}

		/// <summary>
		/// Replaces each element in place, keeping the list's order and count.
		/// </summary>
		public void ConvertSerializableParametersToParameters()
		{
			for (var i = 0; i < Parameters.Count; i++)
			{
				Parameters[i] = Parameters[i].ToNonSerializableParameter();
			}
		}

		/// <summary>
		/// Builds text such as ReferenceDataObject{Id:k; ParentId:3;ClassID:4; Parameters(2):[a|b];
		/// State:s}; the doubled braces in the format string produce the literal ones. A null
		/// parameter list prints as count 0 with empty brackets.
		/// </summary>
		public override string ToString()
		{
			var objKey = Key.ToString();
			int paramsCount;
			string paramsStr;

			if (!Parameters.IsNullOrEmpty())
			{
				paramsCount = Parameters.Count;
				paramsStr = string.Join("|", Parameters.Select(p => p.ToString()));
			}
			else
			{
				paramsStr = string.Empty;
				paramsCount = 0;
			}

			return string.Format(@"{0}{{Id:{1}; ParentId:{2};ClassID:{3}; Parameters({4}):[{5}]; State:{6}}}",
				nameof(ReferenceDataObject),
				objKey,
				ParentId,
				ClassId,
				paramsCount,
				paramsStr,
				State.EnumToString());
		}

		/// <summary>
		/// Two objects are equal when their keys are equal; otherwise equality falls back to
		/// reference identity. Null and other types give false.
		/// </summary>
		public override bool Equals(object obj)
		{
			var instance = obj as ReferenceDataObject;
			return instance != null && (Key.Equals(instance.Key) || base.Equals(obj));
		}

		/// <summary>
		/// Derived from Key alone, which matches Equals: equal keys give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		/// <summary>
		/// Nulls the parameters, the plain link collections and Signatures, but keeps the
		/// LinkedObjects and ComplexHierarchyLinks containers and clears their members recursively.
		/// Afterwards, members that read Parameters.Count or enumerate Parameters throw; ToString
		/// still works.
		/// </summary>
		public void ClearParameters()
		{
			Parameters = null;
			Links = null;
			AnyReferenceLinks = null;
			DeletedLinks = null;
			DesktopLinks = null;
			DeletedDesktopLinks = null;
			Signatures = null;

			if (ComplexHierarchyLinks != null)
			{
				foreach (var complexHierarchyLink in ComplexHierarchyLinks)
				{
					complexHierarchyLink.ClearParameters();
				}
			}

			if (LinkedObjects != null)
			{
				foreach (var linkedObjects in LinkedObjects)
				{
					linkedObjects.Objects.ForEach(obj => obj.ClearParameters());
				}
			}
		}

		/// <summary>
		/// Sets Key.Id to 0 through the whole tree and keeps every Guid. RegisterImportedObject
		/// asks for a new id only when Key.Id is 0.
		/// </summary>
		public void SetZeroKeys()
		{
			Key.Id = 0;
			if (LinkedObjects != null)
			{
				foreach (var linkedObjects in LinkedObjects)
				{
					foreach (var obj in linkedObjects.Objects)
					{
						obj.SetZeroKeys();
					}
				}
			}
		}

		#region Служебные методы для Import/Export

		public void ReplaceImportedFirstStage(IImportContext context, bool register, bool ignoreClass, bool ignoreParent = false)
		{
			// The context may return a different key. Its Id is reset to 0 so
			// RegisterImportedObject later requests a fresh one, and the guid is marked as stage
			// 1.
			if (register)
			{
				Key = context.RegisterExistingImportedObject(Key, GroupId, Version, ImportedObjectType.Object);
				Key.Id = 0;
				context.SetReplaceImportedStage(Key.Guid, 1);
			}

			// Removals are collected and applied after the loop, because removing from a List
			// while enumerating it throws.
			var parametersToRemove = new HashSet<Parameter>();
			foreach (var parameter in Parameters)
			{
				var extParameter = parameter as ExtendedParameter;
				if (extParameter == null && parameter != null)
				{
					var p = parameter;
					// A failed decryption marks the parameter for removal, but its id is still
					// remapped below.
					if (!p.Decrypt(context?.CertificateSessionItems))
					{
						parametersToRemove.Add(p);
					}

					// Ids from int.MaxValue - 2 upward keep their value and skip remapping.
					if (p.ParameterId >= int.MaxValue - 2)
					{
						continue;
					}

					// A remapped id of 0 means no match was found, so the parameter is dropped.
					p.ParameterId = context.FindNewObject(p.ParameterId, ImportedObjectType.Parameter);

					if (p.ParameterId == 0)
					{
						parametersToRemove.Add(p);
					}
				}

				if (extParameter != null)
				{
					// Extended parameters are matched by guid rather than by their old id.
					extParameter.ParameterId = context.FindNewObject(extParameter.ParameterGuid);
					if (extParameter.ParameterId == 0)
					{
						parametersToRemove.Add(extParameter);
					}
				}
			}

			Parameters.RemoveAll(parametersToRemove.Contains);

			// Setup mode clears the users and dates, and duplicate mode keeps them. Otherwise
			// users are remapped, and convert mode fills an empty user or date from the other one.
			// Example: author 0 and editor 12 give author 12. If both are 0, both stay 0.
			if (context.IsSetupMode)
			{
				AuthorId = EditorId = 0;
				CreationDate = EditDate = new DateTime();
			}
			else if (!context.IsDuplicateMode)
			{
				AuthorId = context.FindNewUser(AuthorId);
				EditorId = context.FindNewUser(EditorId);
				OwnerId = context.FindNewUser(OwnerId);
				if (context.IsConvertMode)
				{
					if (AuthorId == 0)
					{
						AuthorId = EditorId;
					}
					else if (EditorId == 0)
					{
						EditorId = AuthorId;
					}

					if (CreationDate == new DateTime())
					{
						CreationDate = EditDate;
					}
					else if (EditDate == new DateTime())
					{
						EditDate = CreationDate;
					}
				}
			}

			// Version is reset to 0 unless the context sends versions or duplicate mode is on.
			if (!context.SendVersionAndDates && !context.IsDuplicateMode)
			{
				Version = 0;
			}

			ClientViewId = 0;

			// The parent is looked up under the source GroupId, which is why GroupId itself is
			// remapped only later. With ignoreParent, a missing parent leaves ParentId at 0
			// instead of throwing.
			if (ParentId != 0)
			{
				var parentId = context.FindNewObject(ParentId, GroupId, ImportedObjectType.Object);
				if (parentId == 0 && !ignoreParent)
				{
					throw new InvalidStructureException(string.Format(Texts.ImportedParentObjectNotFound, ParentId));
				}

				ParentId = parentId;
			}

			// With ignoreClass, a missing class leaves ClassId at 0; otherwise
			// InvalidStructureException is thrown.
			if (ClassId != 0)
			{
				var classId = context.FindNewObject(ClassId, GroupId, ImportedObjectType.Class);
				if (classId == 0 && !ignoreClass)
				{
					throw new InvalidStructureException(string.Format(Texts.ImportedClassNotFound, ClassId));
				}

				ClassId = classId;
			}

			// A missing group always throws; there is no flag to ignore it.
			if (GroupId != 0)
			{
				var groupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);
				if (groupId == 0)
				{
					throw new InvalidStructureException(string.Format(Texts.ImportedParameterGroupNotFound, GroupId));
				}

				GroupId = groupId;
			}

			// Duplicate mode keeps StageId as it is, clone mode clears it, and any other mode
			// remaps it and throws if it is missing.
			if (StageId != 0 && !context.IsDuplicateMode)
			{
				if (context.IsCloneMode)
				{
					StageId = 0;
				}
				else
				{
					var stageId = context.FindNewObject(StageId, ImportedObjectType.Stage);
					if (stageId == 0)
					{
						throw new InvalidStructureException(string.Format(Texts.ImportedStageNotFound, StageId));
					}

					StageId = stageId;
				}
			}

			if (LinkedObjects != null)
			{
				foreach (var objects in LinkedObjects)
				{
					foreach (var linkedObject in objects.Objects)
					{
						// Nested objects always register and never ignore a missing class or
						// parent, whatever flags the caller passed.
						linkedObject.ReplaceImportedFirstStage(context, true, false);
					}

					var groupId = context.FindNewObject(objects.GroupId, ImportedObjectType.ParameterGroup);
					if (groupId == 0)
					{
						throw new InvalidStructureException(string.Format(Texts.ImportedLinkedParameterGroupNotFound, objects.GroupId));
					}

					objects.GroupId = groupId;
				}
			}
		}

		public void ReplaceImportedSecondStage(IImportContext context, GetImportedSlaveGroupId getSlaveGroupId)
		{
			if (Links != null)
			{
				foreach (var link in Links)
				{
					// A resolver result of 0 empties the link; the later RemoveAll then drops it.
					var linkedGroupId = getSlaveGroupId.Invoke(context, link.GroupId, GroupId);
					if (linkedGroupId == 0)
					{
						link.Objects.Clear();
						continue;
					}

					// The loop runs backwards, so RemoveAt never shifts the items still to be
					// visited. Example: [10, 11, 12] with 11 unmapped becomes [new10, new12].
					for (var j = link.Objects.Count - 1; j != -1; j--)
					{
						var id = link.Objects[j];
						var newId = context.FindNewObject(id, linkedGroupId, ImportedObjectType.Object);
						if (newId == 0)
						{
							link.Objects.RemoveAt(j);
						}
						else
						{
							link.Objects[j] = newId;
						}
					}

					// An emptied link skips the group remap and is dropped by RemoveAll.
					if (link.Objects.Count == 0)
					{
						continue;
					}

					var groupId = context.FindNewObject(link.GroupId, ImportedObjectType.ParameterGroup);
					if (groupId == 0)
					{
						throw new InvalidStructureException(string.Format(Texts.ImportedParameterGroupNotFound, link.GroupId));
					}

					link.GroupId = groupId;
				}

				Links.RemoveAll(link => link.Objects.Count == 0);
			}

			if (AnyReferenceLinks != null)
			{
				foreach (var link in AnyReferenceLinks)
				{
					for (var j = link.Objects.Count - 1; j != -1; j--)
					{
						var objects = link.Objects[j];
						// The target object is looked up under its source group id, before that
						// group id is remapped just below.
						var objectId = context.FindNewObject(objects.ObjectId, objects.GroupId, ImportedObjectType.Object);
						if (objectId == 0)
						{
							link.Objects.RemoveAt(j);
						}
						else
						{
							objects.ObjectId = objectId;

							var groupId = context.FindNewObject(objects.GroupId, ImportedObjectType.ParameterGroup);
							if (groupId == 0)
							{
								throw new InvalidStructureException(
									string.Format(
										Texts.ImportedParameterGroupNotFound,
										objects.GroupId));
							}

							objects.GroupId = groupId;
						}
					}

					// The outer id is remapped, and a missing one throws, even when every item was
					// removed; this check runs before RemoveAll.
					var groupId2 = context.FindNewObject(link.GroupId, ImportedObjectType.ParameterGroup);
					if (groupId2 == 0)
					{
						throw new InvalidStructureException(string.Format(Texts.ImportedParameterGroupNotFound, link.GroupId));
					}

					link.GroupId = groupId2;
				}

				AnyReferenceLinks.RemoveAll(link => link.Objects.Count == 0);
			}

			if (LinkedObjects != null)
			{
				foreach (var objects in LinkedObjects)
				{
					foreach (var obj in objects.Objects)
					{
						// Nested objects use the same context and resolver.
						obj.ReplaceImportedSecondStage(context, getSlaveGroupId);
					}
				}
			}
		}

		/// <summary>
		/// Checks the parent, the plain links and the cross-group links against the given id sets,
		/// then repeats this for every nested object. Deleted and desktop links are not touched.
		/// </summary>
		public void RemoveMissedLinks(
			LinkedObjectsCollection linkedObjects,
			LinkedObjectsCollection externalLinkedObjects,
			GetSlaveGroupId getSlaveGroupId)
		{
			if (ParentId != 0)
			{
				RemoveParentId(linkedObjects);
			}

			if (Links != null)
			{
				RemoveLinks(linkedObjects, externalLinkedObjects, getSlaveGroupId);
			}

			if (AnyReferenceLinks != null)
			{
				RemoveAnyReferenceLinks(linkedObjects, externalLinkedObjects);
			}

			if (LinkedObjects != null)
			{
				RemoveLinkedObjects(linkedObjects, externalLinkedObjects, getSlaveGroupId);
			}
		}

		private void RemoveParentId(LinkedObjectsCollection linkedObjects)
		{
			// ParentId is cleared when the ids listed for this object's own group do not include
			// it.
			if (!linkedObjects[GroupId].Contains(ParentId))
			{
				ParentId = 0;
			}
		}

		/// <summary>
		/// Merges the two sources into a new set when both have the key; example: {1, 2} and {2, 3}
		/// give {1, 2, 3}. When only one source has the key, its own set is returned rather than a
		/// copy, and callers here only read it.
		/// </summary>
		private static bool TryGetExistingObjects(
			LinkedObjectsCollection linkedObjects,
			LinkedObjectsCollection externalLinkedObjects,
			int referenceId,
			out HashSet<int> objectIds)
		{
			var hasLinkedIds = linkedObjects.TryGetValue(referenceId, out var linkedIds);
			var hasExternalIds = externalLinkedObjects.TryGetValue(referenceId, out var externalIds);
			if (!hasLinkedIds && !hasExternalIds)
			{
				objectIds = null;
				return false;
			}

			if (hasLinkedIds && hasExternalIds)
			{
				var mergedIds = new HashSet<int>();
				foreach (var id in linkedIds)
				{
					mergedIds.Add(id);
				}

				foreach (var id in externalIds)
				{
					mergedIds.Add(id);
				}

				objectIds = mergedIds;
			}
			else if (hasLinkedIds)
			{
				objectIds = linkedIds;
			}
			else
			{
				objectIds = externalIds;
			}

			return true;
		}

		private void RemoveLinks(
			LinkedObjectsCollection linkedObjects,
			LinkedObjectsCollection externalLinkedObjects,
			GetSlaveGroupId getSlaveGroupId)
		{
			var i = 0;
			while (i < Links.Count)
			{
				var groupObjects = Links[i];
				// The lookup key comes from the resolver, not from the link's group id directly.
				// An entry with no id set at all is dropped whole.
				var referenceId = getSlaveGroupId.Invoke(GroupId, groupObjects.GroupId);
				if (!TryGetExistingObjects(linkedObjects, externalLinkedObjects, referenceId, out var objectIds))
				{
					Links.RemoveAt(i);
					continue;
				}

				var j = 0;
				// j advances only past kept ids, because RemoveAt shifts the next id into slot j.
				while (j < groupObjects.Objects.Count)
				{
					var objectId = groupObjects.Objects[j];

					if (objectIds.Contains(objectId))
					{
						j++;
						continue;
					}

					groupObjects.Objects.RemoveAt(j);
				}

				// i advances only when the entry survives, for the same shifting reason.
				if (groupObjects.Objects.Count == 0)
				{
					Links.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		private void RemoveAnyReferenceLinks(
			LinkedObjectsCollection linkedObjects,
			LinkedObjectsCollection externalLinkedObjects)
		{
			var i = 0;
			while (i < AnyReferenceLinks.Count)
			{
				var groupObjAnyRefer = AnyReferenceLinks[i];

				var j = 0;
				while (j < groupObjAnyRefer.Objects.Count)
				{
					var anyReperLink = groupObjAnyRefer.Objects[j];

					// Each item is checked against the id set of its own target group, so one
					// entry can keep items from some groups and lose others.
					if (TryGetExistingObjects(linkedObjects, externalLinkedObjects, anyReperLink.GroupId, out var objectIds) && objectIds.Contains(anyReperLink.ObjectId))
					{
						j++;
						continue;
					}

					groupObjAnyRefer.Objects.RemoveAt(j);
				}

				if (groupObjAnyRefer.Objects.Count == 0)
				{
					AnyReferenceLinks.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		private void RemoveLinkedObjects(
			LinkedObjectsCollection linkedObjects,
			LinkedObjectsCollection externalLinkedObjects,
			GetSlaveGroupId getSlaveGroupId)
		{
			foreach (var linkedObjs in LinkedObjects)
			{
				foreach (var linkedObj in linkedObjs.Objects)
				{
					linkedObj.RemoveMissedLinks(linkedObjects, externalLinkedObjects, getSlaveGroupId);
				}
			}
		}

		/// <summary>
		/// An id is assigned only when Key.Id is 0. The group is fetched lazily and handed back
		/// through ref, so the caller can reuse it.
		/// </summary>
		public void RegisterImportedObject(
			IImportContext context,
			bool updated,
			GetObjectId getObjectId,
			GetParameterGroup getParameterGroup,
			ref ParameterGroup group,
			int existingDatabaseId = 0)
		{
			if (Key.Id == 0)
			{
				if (group == null)
				{
					group = getParameterGroup.Invoke(GroupId);
				}

				Key.Id = getObjectId.Invoke(Key.Guid, group);
			}

			// Registration happens whether the id was assigned here or already set.
			context.RegisterImportedObject(Key, GroupId, ImportedObjectType.Object, updated, existingDatabaseId);

			if (LinkedObjects != null)
			{
				foreach (var linkedObjs in LinkedObjects)
				{
					// Each nested entry starts with no group, so the first nested object needing
					// an id fetches it and the rest of that entry reuse it. Nested objects get the
					// default existingDatabaseId of 0.
					ParameterGroup linkedGroup = null;
					foreach (var linkedObj in linkedObjs.Objects)
					{
						linkedObj.RegisterImportedObject(context, updated, getObjectId, getParameterGroup, ref linkedGroup);
					}
				}
			}
		}

		/// <summary>
		/// Clears the Prototype flag only when copying from a prototype, sets the creation date and
		/// author, and clears the stage throughout the tree. EditDate and EditorId are left
		/// unchanged.
		/// </summary>
		public void OnCreateCopy(bool fromPrototype, DateTime creationDate, int userId)
		{
			if (fromPrototype)
			{
				State &= ~States.Prototype;
			}

			CreationDate = creationDate;
			AuthorId = userId;
			StageId = 0;

			if (LinkedObjects != null)
			{
				foreach (var objects in LinkedObjects)
				{
					foreach (var obj in objects.Objects)
					{
						obj.OnCreateCopy(fromPrototype, creationDate, userId);
					}
				}
			}
		}

		#endregion
	}
}

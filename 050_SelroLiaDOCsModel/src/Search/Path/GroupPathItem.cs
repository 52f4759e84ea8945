/*
 * Represents a parameter group (a reference, a one-to-many or one-to-one table, a hierarchy table
 * or a link) as one step of a search path. It lists the child path items a user can choose beneath
 * the group, and rebuilds a single child from a search parameter or from a serialized name;
 * AddItem appends that child to the owning Path. When a path is evaluated against loaded objects,
 * a one-to-many group past the first position expands into its linked objects. It then hands each
 * object to the item at index + 1 of the same Path, for values, load checks and matching alike.
 * FindToManyRelation and its sibling lookups choose between the complex hierarchy link and the
 * object as the source of relations. Load settings are extended or looked up so that the relations
 * a path crosses can be preloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Search.Path.Configuration;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class GroupPathItem : PathItem
	{
		public ParameterGroup Group { get; }

		/// <summary>
		/// Set only by the root constructor and copied by Clone. When it is null, Path falls back
		/// to the inherited path.
		/// </summary>
		private ReferencePath _path;
		public override ReferencePath Path => _path ?? base.Path;

		public override string Name => Group.Name;

		public override PathItemType Type => PathItemType.Group;

		public override IconImage Icon => Group.Icon;

		internal GroupPathItem(PathItem parent, ParameterGroup group)
			: base(parent)
		{
			Group = group;
		}

		/// <summary>
		/// Root constructor: the parent is null, so this item heads its own path and Path returns
		/// the supplied path.
		/// </summary>
		internal GroupPathItem(ReferencePath path, ParameterGroup group)
			: this((PathItem)null, group)
		{
			_path = path;
		}

		protected override List<PathItem> GetItems()
		{
			return GetItems(this, Group);
		}

		/// <summary>
		/// Only one-to-many tables can be compared directly, and only by whether they have rows.
		/// Every other group offers no operators.
		/// </summary>
		protected override List<ComparisonOperator> GetOperators()
		{
			if (Group.IsTableOneToMany)
			{
				return
					new List<ComparisonOperator>(2)
					{
						ComparisonOperator.IsNull,
						ComparisonOperator.IsNotNull,
					};
			}

			return new List<ComparisonOperator>();
		}

		/// <summary>
		/// Builds the children in a fixed order. First come load options and configuration (root
		/// references only), then system parameters, to-one tables, extended parameters and to-many
		/// tables. Nomenclature, master object, links, signature, stages, hierarchy, remarks,
		/// revisions and applicability items follow. Plain parameters come next, and the items
		/// specific to the files and applicability-in-products groups come last. Link groups are
		/// rejected with an exception.
		/// </summary>
		protected virtual List<PathItem> GetItems(GroupPathItem parent, ParameterGroup group)
		{
			if (group == null || parent == null)
			{
				return new List<PathItem>();
			}

			if (group.IsLinkGroup)
				throw new InvalidOperationException("group.IsLinkGroup");

			var result = new List<PathItem>();

			bool isFromReference = group.IsReference;

			// Load options and configuration are only offered when the parent item has no parent
			// of its own, that is, at the head of the path.
			if (isFromReference && parent.Parent == null)
			{
				result.Add(new LoadOptionsGroupPathItem(parent));

				if (group.SupportsConfigurationSettings)
				{
					result.Add(new ConfigurationGroupPathItem(parent));
				}
			}

			// Structural items are offered only for references, one-to-many tables and hierarchy
			// tables. Other groups get just their parameters and the file or product extras below.
			if (isFromReference || group.IsTableOneToMany || group.IsHierarchyTable)
			{
				result.Add(new SystemParametersPathItem(parent));

				foreach (ParameterGroup toOneTable in group.GetToOneTables().OrderBy(t => t.Name))
				{
					result.Add(new GroupPathItem(parent, toOneTable));
				}

				if (group.SupportsExtendedParameters)
				{
					result.Add(new ExtendedGroupPathItem(parent));
				}

				foreach (ParameterGroup toManyTable in group.GetToManyTables().OrderBy(t => t.Name))
				{
					result.Add(new GroupPathItem(parent, toManyTable));
				}

				// The nomenclature group offers a linked-object step unless it was itself reached
				// through a nomenclature-object step, so the path does not immediately step back.
				if (group.Guid == SystemParameterGroups.Nomenclature)
				{
					if (!(parent is NomenclatureObjectPathItem))
					{
						result.Add(new LinkedObjectPathItem(parent));
					}					
				}
				else if (group.SupportsNomenclature)
				{
					// A nomenclature-object step needs the nomenclature reference to exist in the
					// connection's catalog, and is skipped when the grandparent is a linked-object
					// step.
					if (parent?.Parent is not LinkedObjectPathItem && group.Connection.ReferenceCatalog.Find(SystemParameterGroups.Nomenclature) is not null)
					{
						result.Add(new NomenclatureObjectPathItem(parent));
					}
				}

				if (group.IsTableOneToMany)
				{
					result.Add(new MasterObjectPathItem(parent));
				}

				IEnumerable<LinkPathItem> links;

				// Links come from three sources, each sorted by name on its own. Direct relations
				// are kept when they are to-one, to-many or search-query links and not corrupted.
				// Swapped links are kept when not corrupted. Any-reference links are taken
				// unfiltered. Names are therefore ordered within each source, not across them.
				links =
					group.GetRelations()
						.Where(link => (link.IsLinkToOne || link.IsLinkToMany || link.IsSearchQueryLink) && !link.IsCorruptedLink)
						.OrderBy(link => link.Name)
						.Select(link => new LinkPathItem(parent, link));

				result.AddRange(links);

				links =
					group.GetSwappedLinks()
						.Where(link => !link.IsCorruptedLink)
						.OrderBy(link => link.Name)
						.Select(link => new LinkPathItem(parent, link));

				result.AddRange(links);

				links =
					group.GetAnyReferenceLinks()
						.OrderBy(link => link.Name)
						.Select(link => new LinkPathItem(parent, link));

				result.AddRange(links);

				if (group.SupportsSignature)
				{
					result.Add(new SignaturePathItem(parent));
				}

				if (group.SupportsStages)
				{
					result.Add(new ObjectStagesPathItem(group, parent));
				}

				if (isFromReference && parent != null && group.Guid == SystemParameterGroups.CharacteristicObjects)
				{
					result.Add(new CharacteristicsTypesPathItem(parent));
				}

				// Root and navigation steps (parent, all parents, children, all children) are
				// offered only for references that have a hierarchy.
				if (isFromReference && group.HasHierarchy)
				{
					result.Add(new RootObjectPathItem(parent));

					result.AddIfCompatible(parent, PathItemType.ParentObject, () => new ParentObjectPathItem(parent));
					result.AddIfCompatible(parent, PathItemType.AllParentObjects, () => new AllParentObjectsPathItem(parent));
					result.AddIfCompatible(parent, PathItemType.ChildObjects, () => new ChildObjectsPathItem(parent));
					result.AddIfCompatible(parent, PathItemType.AllChildObjects, () => new AllChildObjectsPathItem(parent));

					// Complex hierarchies add the hierarchy group itself plus parent and child
					// hierarchy link steps, all built on group.HierarchyGroup.
					if (group.HierarchyType == ReferenceHierarchyType.Complex)
					{
						result.Add(new HierarchyGroupPathItem(parent, group.HierarchyGroup));

						if (group.SupportsObjectsInstances && !parent.Group.IsLinkGroup)
						{
							result.Add(new ObjectInstancePathItem(parent));
						}

						result.Add(new ParentHierarchyLinksPathItem(parent, group.HierarchyGroup));
						result.Add(new ChildHierarchyLinksPathItem(parent, group.HierarchyGroup));
					}
				}

				if (isFromReference && group.Guid != SystemParameterGroups.Remarks)
				{
					result.AddIfCompatible(parent, PathItemType.ObjectRemarks, () => ObjectRemarksPathItem.Create(parent));
				}

                if (group.SupportsRevisions)
                {
                    result.AddIfCompatible(parent, PathItemType.Revisions, () => RevisionsPathItem.Create(parent));
                }

                // Applicability is offered for references without a complex hierarchy, except for
                // the applicability-in-products group itself.
                if (isFromReference && group.SupportsApplicability && group.HierarchyType != ReferenceHierarchyType.Complex && group.Guid != SystemParameterGroups.ApplicabilityInProducts)
				{
					result.AddIfCompatible(parent, PathItemType.Applicability, () => ApplicabilityPathItem.Create(parent));
				}

				// Hierarchy tables get parent and child steps directly, without the HasHierarchy
				// check used for references.
				if (group.IsHierarchyTable)
				{
					result.Add(new ParentObjectPathItem(parent));
					result.Add(new ChildObjectsPathItem(parent));

					if (group.SupportsApplicability)
					{
						result.AddIfNotNull(ApplicabilityPathItem.Create(parent));
					}
				}
			}

            // In the WinForms client, extended parameters are listed together with the plain ones;
            // elsewhere they are excluded. In both cases system parameters are left out and the
            // list is sorted by ToString.
            if (DynamicMacro.ExecutionPlace == ExecutionPlace.WinFormsClient)
            {
                result.AddRange(
                    group.Parameters
                        .Where(p => !p.IsSystem)
                        .OrderBy(p => p.ToString())
                        .Select(p => new ParameterPathItem(parent, p)));
            }
            else
            {
                result.AddRange(
                    group.Parameters
                        .Where(p => !p.IsSystem && !p.IsExtended)
                        .OrderBy(p => p.ToString())
                        .Select(p => new ParameterPathItem(parent, p)));
            }

            // The files group adds a preview image step, created with index 1, and a file content
            // step.
            if (group.Guid == SystemParameterGroups.Files)
			{
				result.Add(new FilePreviewImagePathItem(parent, 1));
				result.Add(new FileContentPathItem(parent));
			}
			else if (group.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				result.AddIfNotNull(StartProductPathItem.Create(this));
				result.AddIfNotNull(EndProductPathItem.Create(this));
			}

			return result;
		}

		protected override PathItem TryCreateChildItem(object searchParameter)
		{
			return TryCreateChildItem(searchParameter, this, Group);
		}

		/// <summary>
		/// Dispatches on the runtime type of searchParameter. A PathItemType or a ParameterGroup is
		/// resolved only for references, one-to-many tables and hierarchy tables. A ParameterInfo
		/// is looked up by Id in any group, and system parameters are refused. Any other type, or a
		/// null group, yields null.
		/// </summary>
		protected static PathItem TryCreateChildItem(object searchParameter, GroupPathItem parent, ParameterGroup group)
		{
			if (group == null)
			{
				return null;
			}

			if (group.IsLinkGroup)
				throw new InvalidOperationException("group.IsLinkGroup");

			if (searchParameter is PathItemType pathType)
			{
				if (group.IsReference || group.IsTableOneToMany || group.IsHierarchyTable)
				{
					return TryCreateChildItemCore(pathType, parent, group);
				}
			}
			else if (searchParameter is ParameterGroup searchGroup)
			{
				if (group.IsReference || group.IsTableOneToMany || group.IsHierarchyTable)
				{
					return TryCreateChildItemCore(searchGroup, parent, group);
				}
			}
			else if (searchParameter is ParameterInfo searchParameterInfo)
			{
				ParameterInfo parameter = group.Parameters.Find(searchParameterInfo.Id);

				if (parameter != null && !parameter.IsSystem)
				{
					return new ParameterPathItem(parent, parameter);
				}

				return null;
			}

			return null;
		}

		/// <summary>
		/// Checks, for one requested item type, the conditions under which that type applies to the
		/// group. It returns a new item or null, without building the whole child list.
		/// </summary>
		private static PathItem TryCreateChildItemCore(PathItemType pathType, GroupPathItem parent, ParameterGroup group)
		{
			switch (pathType)
			{
				case PathItemType.SystemParameters:
					return new SystemParametersPathItem(parent);

				case PathItemType.ChildObjects:
					// && binds tighter than ||, so this reads (IsReference && HasHierarchy) ||
					// IsHierarchyTable. The same holds for the ParentObject case.
					return group.IsReference && group.HasHierarchy || group.IsHierarchyTable ? new ChildObjectsPathItem(parent) : null;

				case PathItemType.Signature:
					return group.SupportsSignature ? new SignaturePathItem(parent) : null;

				case PathItemType.LinkedObject:
					return group.Guid == SystemParameterGroups.Nomenclature && parent is not NomenclatureObjectPathItem ? new LinkedObjectPathItem(parent) : null;

				case PathItemType.NomenclatureObject:
					return group.SupportsNomenclature && parent?.Parent is not LinkedObjectPathItem && group.Connection.ReferenceCatalog.Find(SystemParameterGroups.Nomenclature) is not null ? new NomenclatureObjectPathItem(parent) : null;

				case PathItemType.MasterObject:
					return group.IsTableOneToMany ? new MasterObjectPathItem(parent) : null;

				case PathItemType.ParentObject:
					return group.IsReference && group.HasHierarchy || group.IsHierarchyTable ? new ParentObjectPathItem(parent) : null;

				case PathItemType.RootObject:
					return group.IsReference && group.HasHierarchy ? new RootObjectPathItem(parent) : null;

				case PathItemType.FilePreviewImage:
					return group.Guid == SystemParameterGroups.Files ? new FilePreviewImagePathItem(parent, 1) : null;

				case PathItemType.FileContent:
					return group.Guid == SystemParameterGroups.Files ? new FileContentPathItem(parent) : null;

				case PathItemType.AllParentObjects:
					return group.IsReference && group.HasHierarchy ? new AllParentObjectsPathItem(parent) : null;

				case PathItemType.AllChildObjects:
					return group.IsReference && group.HasHierarchy ? new AllChildObjectsPathItem(parent) : null;

				case PathItemType.ObjectStages:
					return group.SupportsStages ? new ObjectStagesPathItem(group, parent) : null;

				case PathItemType.ParentHierarchyLink:
					return group.IsReference && group.HierarchyType == ReferenceHierarchyType.Complex ? new ParentHierarchyLinksPathItem(parent, group.HierarchyGroup) : null;

				case PathItemType.ChildHierarchyLink:
					return group.IsReference && group.HierarchyType == ReferenceHierarchyType.Complex ? new ChildHierarchyLinksPathItem(parent, group.HierarchyGroup) : null;

				// Both the group and the parameters request produce the same
				// ExtendedParametersPathItem.
				case PathItemType.ExtendedGroup:
				case PathItemType.ExtendedParameters:
					return group.IsReference && group.SupportsExtendedParameters ? new ExtendedParametersPathItem(parent, group) : null;

				case PathItemType.ObjectRemarks:
					return group.IsReference && group.Guid != SystemParameterGroups.Remarks ? ObjectRemarksPathItem.Create(parent) : null;

                case PathItemType.Revisions:
                    return group.SupportsRevisions ? RevisionsPathItem.Create(parent) : null;

                case PathItemType.LoadOptionsGroup:
                    return group.IsReference ? new LoadOptionsGroupPathItem(parent) : null;

                case PathItemType.ConfigurationGroup:
					return group.IsReference && group.SupportsConfigurationSettings ? new ConfigurationGroupPathItem(parent) : null;

                case PathItemType.Applicability:
					return (group.IsReference && group.HierarchyType != ReferenceHierarchyType.Complex || group.IsHierarchyTable) && group.SupportsApplicability ? ApplicabilityPathItem.Create(parent) : null;

				case PathItemType.StartProduct:
					return group.IsReference && group.Guid == SystemParameterGroups.ApplicabilityInProducts ? StartProductPathItem.Create(parent) : null;

				case PathItemType.EndProduct:
					return group.IsReference && group.Guid == SystemParameterGroups.ApplicabilityInProducts ? EndProductPathItem.Create(parent) : null;

				case PathItemType.CharacteristicsTypes:
					return group.IsReference && group.Guid == SystemParameterGroups.CharacteristicObjects ? new CharacteristicsTypesPathItem(parent) : null;

				case PathItemType.ObjectInstance:
					return group.SupportsObjectsInstances ? new ObjectInstancePathItem(parent) : null;

				default:
					return null;
			}
		}

		/// <summary>
		/// Table groups are found among the relations by Id. Link groups are searched with
		/// corrupted links refused. Any other search group resolves only to the hierarchy group of
		/// a complex-hierarchy reference.
		/// </summary>
		private static PathItem TryCreateChildItemCore(ParameterGroup searchGroup, GroupPathItem parent, ParameterGroup group)
		{
			if (searchGroup.IsTableOneToOne || searchGroup.IsCommonTableOneToOne || searchGroup.IsTableOneToMany)
			{
				ParameterGroup relation = group.GetRelations().Find(searchGroup.Id);

				if (relation != null)
				{
					return new GroupPathItem(parent, relation);
				}

				return null;
			}

			if (searchGroup.IsLinkGroup)
			{
				if (searchGroup.IsCorruptedLink)
				{
					return null;
				}

				ParameterGroup link = null;

				// A swapped link whose master and slave are the same group is looked for among the
				// swapped links first. If it is not found there, the relations are tried.
				if (searchGroup.Swapped && searchGroup.MasterGroup.Id == searchGroup.SlaveGroupId)
				{
					link = group.GetSwappedLinks().Find(searchGroup.Id);
				}

				if (link == null)
				{
					link = group.GetRelations().Find(searchGroup.Id);
				}

				if (link != null)
				{
					return new LinkPathItem(parent, link);
				}

				return null;
			}

			if (group.IsReference && group.HierarchyType == ReferenceHierarchyType.Complex)
			{
				return new HierarchyGroupPathItem(parent, group.HierarchyGroup);
			}

			return null;
		}

		public override SupportSearchTypes SupportSearchType
		{
			get
			{
				// One-to-many tables can be searched on themselves; other groups are searchable
				// only through their children.
				return Group.IsTableOneToMany ? SupportSearchTypes.Supported : SupportSearchTypes.SupportedByChildren;
			}
		}

		/// <summary>
		/// One-to-one tables serialize to an empty string, and their identity is the group Guid
		/// returned by GetNonSerializableUniqueId.
		/// </summary>
		internal override bool Serializable
		{
			get
			{
				return !Group.IsTableOneToOne;
			}
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			return !Group.IsTableOneToOne ? Group.ToString(mode) : string.Empty;
		}

		protected override string GetNonSerializableUniqueId()
		{
			return Group.Guid.ToString();
		}

		protected override PathItem Clone(PathItem parent)
		{
			// The parent is cast to GroupPathItem, so a non-null parent of another item type
			// throws InvalidCastException. _path is carried over so that a cloned root keeps its
			// path.
			var item = new GroupPathItem((GroupPathItem)parent, Group) { _path = _path };

			CopyTo(item);

			return item;
		}

		/// <summary>
		/// With no parent, the item is cloned as a new root. Otherwise the matching existing child
		/// of the parent, the one with the same Group, is returned.
		/// </summary>
		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
			{
				return Clone(parent);
			}

			return parent.FindChildItem<GroupPathItem>(Group, items => items.FirstOrDefault(i => i.Group == Group));
		}

		protected override bool EqualsCore(PathItem obj)
		{
			// Two items are equal when their groups compare equal with ==, which matches the hash
			// code taken from Group.
			return obj is GroupPathItem groupItem && groupItem.Group == Group;
		}

		protected override int GetHashCodeCore()
		{
			return Group.GetHashCode();
		}

		/// <summary>
		/// A hierarchy table at the start of the field's path records the master group id followed
		/// by its own id. Any other group records its id, negated for a swapped link to the same
		/// reference; for example, id 12 swapped is stored as -12.
		/// </summary>
		internal override void AddToSearchField(SearchField searchField)
		{
			if (Group.IsHierarchyTable && searchField.PathToParameter.Count == 0)
			{
				searchField.PathToParameter.Add(Group.MasterGroup.Id);
				searchField.PathToParameter.Add(Group.Id);
			}
			else
			{
				searchField.PathToParameter.Add(Group.LinkToSameReference && Group.Swapped ? -Group.Id : Group.Id);
			}

			// When this item is the last one in the path and it is a to-many table or an
			// any-reference link, the field's ParameterId is set to -2.
			if(Path.CurrentItem == this && (Group.IsTableOneToMany || Group.IsAnyReferenceLink))
            {
				searchField.ParameterId = -2;
			}
		}

		public override bool IsOneToMany()
		{
			return Group.IsTableOneToMany;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			// Only one-to-many tables past index 0 are expanded into linked objects here.
			// Everything else uses the inherited evaluation.
			if (!Group.IsTableOneToMany || index <= 0)
			{
				return base.GetValue(index, settings, @object, link, objectInstance);
			}

			return GetOneToManyValues(index, settings, @object, link);
		}

		private OneToManyRelation FindToManyRelation(ReferenceObject @object, ComplexHierarchyLink link)
		{
			// Relations belong to the complex hierarchy link when the master group is a hierarchy
			// table, and to the object otherwise. The cast gives both branches one type, and a
			// null source yields null.
			return (Group.MasterGroup.IsHierarchyTable ? link : (DesktopObject)@object)?.Links.FindToManyRelation(Group);
		}

		private OneToManyLinkToComplexHierarchy FindToManyComlexHierarhyLinkRelation(ReferenceObject @object, ComplexHierarchyLink link)
		{
			return (Group.MasterGroup.IsHierarchyTable ? link : (DesktopObject)@object)?.Links.FindToManyToComplexHierarchyLink(Group);
		}

		private SearchQueryLink FindSearchQueryLink(ReferenceObject @object, ComplexHierarchyLink link)
		{
			if (!Group.IsSearchQueryLink)
				return null;

			return (Group.MasterGroup.IsHierarchyTable ? link : (DesktopObject)@object)?.Links.FindSearchQueryLink(Group);
		}

		/// <summary>
		/// Climbs through slave references to the topmost master. That master's live storage is
		/// preferred. Failing that, the static reference in the relation load settings along this
		/// path is used, then a new reference created when the slave reference is static, and
		/// otherwise null.
		/// </summary>
		protected Reference FindStaticReferenceInLink(LinkInfo link)
		{
			Reference master = link.Master.Reference;

			while (master.IsSlave)
			{
				master = master.LinkInfo.Master.Reference;
			}

			if (master.Storage != null && !master.Storage.IsDisposed)
			{
				return master.Storage.Get(link.LinkGroup.SlaveGroupId, false);
			}

			RelationLoadSettings settings = FindLoadSettings(master);

			if (settings?.StaticReference != null)
			{
				return settings.StaticReference;
			}

			if (link.LinkGroup.SlaveGroup?.ReferenceGroup.ReferenceInfo.IsStatic == true)
			{
				return link.LinkGroup.SlaveGroup.ReferenceGroup.ReferenceInfo.CreateReference();
			}

			return null;
		}

		/// <summary>
		/// Collects the plain link groups from this item up to the root, then reverses them so they
		/// run root-first. It then descends the reference's load settings one relation per link.
		/// For example, a path Root, A (link), B (table), C (link) gives [A, C], so A is found in
		/// Relations and then C in A's Relations. Any missing step returns null.
		/// </summary>
		private RelationLoadSettings FindLoadSettings(Reference reference)
		{
			List<ParameterGroup> relations = new List<ParameterGroup>();

			for (PathItem item = this; item != null; item = item.Parent)
			{
				if (item is GroupPathItem groupItem && groupItem.Group.IsPlainLink)
				{
					relations.Add(groupItem.Group);
				}
			}

			if (relations.Count == 0)
			{
				return null;
			}

			relations.Reverse();

			LoadSettings settings = reference.LoadSettings;

			foreach (ParameterGroup linkGroup in relations)
			{
				settings = settings.Relations.FirstOrDefault(r => r.Relation == linkGroup);

				if (settings == null)
					return null;
			}

			return settings as RelationLoadSettings;
		}

		/// <summary>
		/// An empty link gives null. A null settings value counts as allowing static references, in
		/// which case an unloaded link tries to build its object from a static reference before
		/// falling back to LinkedObject.
		/// </summary>
		protected ReferenceObject GetLinkedObject(OneToOneLink link, PathCalculationSettings settings = null)
		{
			if (link.IsEmptyLinkedObjects)
			{
				return null;
			}

			if (settings == null || settings.WithStaticReference)
			{
				if (link.State != LoadState.Loaded)
				{
					Reference reference = FindStaticReferenceInLink(link);

					if (reference != null)
					{
						return link.GetObjectFromReference(reference, StaticReferenceLoadSettings.None, false);
					}
				}
			}

			return link.LinkedObject;
		}

		protected static ComplexHierarchyLink GetLinkedComplexHierarchyLink(OneToOneLinkToComplexHierarchy link)
		{
			if (link.IsEmptyLinkedObjects)
			{
				return null;
			}

			return link.LinkedComplexLink;
		}

		/// <summary>
		/// An empty link gives a new empty list. Only a OneToManyLink that is neither loaded nor
		/// has its linked reference initialized is read through a static reference. Otherwise its
		/// Objects are loaded and copied into a new list, so the caller owns the result.
		/// </summary>
		protected ICollection<ReferenceObject> GetLinkedObjects(OneToManyRelation link, PathCalculationSettings settings = null)
		{
			if (link.IsEmptyLinkedObjects)
			{
				return new List<ReferenceObject>();
			}

			if (settings == null || settings.WithStaticReference)
			{
				if (link is OneToManyLink linkToMany)
				{
					if (link.State != LoadState.Loaded && !link.IsLinkedReferenceInitialized)
					{
						var reference = FindStaticReferenceInLink(link);

						if (reference != null)
						{
							return linkToMany.GetObjectsFromReference(reference, StaticReferenceLoadSettings.None, false);
						}
					}
				}
			}

			var objects = link.Objects;
			objects.Load();

			var result = new List<ReferenceObject>();
			result.AddRange(objects);

			return result;
		}

		protected static ICollection<ComplexHierarchyLink> GetLinkedComplexHierarchyLinks(OneToManyLinkToComplexHierarchy link)
		{
			if (link.IsEmptyLinkedObjects)
			{
				return new List<ComplexHierarchyLink>();
			}

			var complexLinks = link.GetLinkedComplexLinks();
			var result = new List<ComplexHierarchyLink>(complexLinks.Count);
			result.AddRange(complexLinks);

			return result;
		}

		/// <summary>
		/// Copies the search query's objects and wraps them read-only. An empty link returns the
		/// shared empty array.
		/// </summary>
		private static IReadOnlyCollection<ReferenceObject> GetSearchQueryObjects(SearchQueryLink link)
		{
			if (link.IsEmptyLinkedObjects)
			{
				return Array.Empty<ReferenceObject>();
			}

			var objects = new List<ReferenceObject>();
			objects.AddRange(link.Objects);

			return new ListReadOnlyCollection<ReferenceObject>(objects);
		}

		/// <summary>
		/// Tries a plain to-many relation, then a to-many link to a complex hierarchy, then a
		/// search query link, and returns the first one found. Only the complex hierarchy case
		/// pairs each child object with its link; the others pair objects with null. If none is
		/// found, the result is an empty array.
		/// </summary>
		protected ICollection<(ReferenceObject, ComplexHierarchyLink)> GetObjectsFromToManyRelation(ReferenceObject @object, ComplexHierarchyLink link)
		{
			var relation = FindToManyRelation(@object, link);
			if (relation != null)
			{
				var result = new List<(ReferenceObject, ComplexHierarchyLink)>();
				result.AddRange(GetLinkedObjects(relation).Select(x => (x, (ComplexHierarchyLink)null)));
				return result;
			}

			var complexLinkRelation = FindToManyComlexHierarhyLinkRelation(@object, link);
			if (complexLinkRelation != null)
			{
				var result = new List<(ReferenceObject, ComplexHierarchyLink)>();
				result.AddRange(GetLinkedComplexHierarchyLinks(complexLinkRelation).Select(x => (x.ChildObject, x)));
				return result;
			}

			var searchQueryLink = FindSearchQueryLink(@object, link);
			if (searchQueryLink != null)
			{
				var result = new List<(ReferenceObject, ComplexHierarchyLink)>();
				result.AddRange(GetSearchQueryObjects(searchQueryLink).Select(x => (x, (ComplexHierarchyLink)null)));
				return result;
			}

			return Array.Empty<(ReferenceObject, ComplexHierarchyLink)>();
		}

		/// <summary>
		/// A missing relation yields ObjectValue.Null. Otherwise each linked object adds its
		/// values, with the next level loaded beforehand when needed, and the results are wrapped
		/// in one collection.
		/// </summary>
		protected ObjectValue GetOneToManyValues(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link)
		{
			OneToManyRelation relation = FindToManyRelation(@object, link);

			if (relation == null)
			{
				return ObjectValue.Null;
			}

			ICollection<ReferenceObject> objects = GetLinkedObjects(relation, settings);

			int objectsCount = objects.Count;

			// When there are linked objects whose ids are not yet loaded, the relation needed by
			// the next path item is filled for all of them in one call, before each object is
			// evaluated.
			if (objectsCount > 0 && !relation.IsLinkedObjectIdsLoaded)
			{
				LoadNextLevel(relation, index);
			}

			var results = new List<ObjectValue>(objectsCount);

			foreach (ReferenceObject linkedObject in objects)
			{
				AddValues(index, settings, results, linkedObject, null);
			}

			return new ListObjectValueCollection(results);
		}

		/// <summary>
		/// Runs only when the next path item is a GroupPathItem for a one-to-many table or a to-one
		/// or to-many link. For to-many relations, it picks the objects whose relation is unloaded
		/// and not known to be empty. Load settings are built from the first picked object's
		/// reference group and applied to all picked objects.
		/// </summary>
		private void LoadNextLevel(OneToManyRelation relation, int index)
		{
			if (Path.Count <= index + 1 || !(Path[index + 1] is GroupPathItem nextItem))
				return;

			ParameterGroup nextRelation = nextItem.Group;

			if (!nextRelation.IsTableOneToMany && !nextRelation.IsLinkToOne && !nextRelation.IsLinkToMany)
				return;

			ReferenceObject[] objects = relation.IsOneToMany
				? relation.Objects
					.Where(obj =>
					{
						OneToManyRelation toManyRelation = obj.Links.ToMany.Find(nextRelation);
						return toManyRelation != null && toManyRelation.State != LoadState.Loaded && !toManyRelation.IsEmptyLinkedObjectsId;
					})
					.ToArray()
				: relation.Objects
					.Where(obj =>
					{
						OneToOneLink toOneRelation = obj.Links.ToOne.Find(nextRelation);
						return toOneRelation != null && toOneRelation.IsLoaded && !toOneRelation.IsEmptyLinkedObjectsId;
					}).ToArray();

			if (objects.Length == 0)
				return;

			LoadSettings loadSettings = new LoadSettings(objects[0].Reference.ParameterGroup);
			loadSettings.AddRelation(nextRelation);

			RelationTree.Fill(objects, loadSettings, true, false);
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			if (Group.IsTableOneToMany && index > 0)
			{
				return IsOneToManyLoaded(index, @object, link);
			}

			return base.IsLoaded(index, @object, link);
		}

		/// <summary>
		/// A missing relation counts as loaded, and an unloaded object collection does not. When
		/// this is the last path item, loaded objects suffice. Otherwise every linked object must
		/// also be loaded for the next item, which recurses down the path.
		/// </summary>
		internal bool IsOneToManyLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			OneToManyRelation relation = FindToManyRelation(@object, link);

			if (relation == null)
			{
				return true;
			}

			ReferenceObjectCollection objects = relation.Objects;

			if (objects.State != LoadState.Loaded)
			{
				return false;
			}

			if (Path.Count == index + 1)
			{
				return true;
			}

			foreach (ReferenceObject linkedObject in objects)
			{
				if (!Path[index + 1].IsLoaded(index + 1, linkedObject, null))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Resolves a serialized name to a child step and appends it to Path. A link group other
		/// than an any-reference link continues with its slave group. A corrupted link or missing
		/// slave throws ArgumentNullException when throwOnError is set, and returns false
		/// otherwise.
		/// </summary>
		internal override bool AddItem(string name, bool throwOnError)
		{
			var group = Group;

			switch (group.IsLinkGroup)
			{
				case true when !group.IsAnyReferenceLink:
					if (!group.IsCorruptedLink && group.SlaveGroup != null)
					{
						group = group.SlaveGroup;
					}
					else
					{
						if (throwOnError)
						{
							throw new ArgumentNullException(nameof(group.SlaveGroup));
						}

						return false;
					}

					break;
			}

			// Complex hierarchies accept the parent links, child links and object instance steps
			// by default name or by their $ names. The object instance step additionally requires
			// instance support.
			if (group.HierarchyType == ReferenceHierarchyType.Complex)
			{
				if (name == ParentHierarchyLinksPathItem.DefaultName || name == "$ParentLinks")
				{
					return Path.AddParentComplexHierarchyLinks(throwOnError);
				}

				if (name == ChildHierarchyLinksPathItem.DefaultName || name == "$ChildLinks")
				{
					return Path.AddChildrenComplexHierarchyLinks(throwOnError);
				}

				if (group.SupportsObjectsInstances)
				{
					if (name == ObjectInstancePathItem.DefaultName || name == "$ObjectInstance")
					{
						return Path.AddObjectInstancePathItem(throwOnError);
					}
				}
			}
			
			// && binds tighter than ||, so each $ name below is accepted whatever the group's
			// capabilities, while the default display name still needs the condition.
			if (group.HasHierarchy && name == AllParentObjectsPathItem.DefaultName || name == "$AllParents")
			{
				return Path.AddAllParentObjects(throwOnError);
			}

			if ((group.HasHierarchy || group.IsHierarchyTable) && name == ChildObjectsPathItem.DefaultName || name == "$Children")
			{
				return Path.AddChildObjects(throwOnError);
			}

			if (group.HasHierarchy && name == AllChildObjectsPathItem.DefaultName || name == "$AllChildren")
			{
				return Path.AddAllChildObjects(throwOnError);
			}

			if (group.HasHierarchy && name == Texts.AllDescendants || name == "$Descendants")
			{
				return Path.AddAllChildObjects(throwOnError);
			}

			if ((group.HasHierarchy || group.IsHierarchyTable) && name == ParentObjectPathItem.DefaultName || name == "$ParentObject")
			{
				return Path.AddParentObject(throwOnError);
			}

			if (group.HasHierarchy && name == RootObjectPathItem.DefaultName || name == "$RootObject")
			{
				return Path.AddRootObject(throwOnError);
			}
			
			if (name == "$NomenclatureObject" || ((name == NomenclatureObjectPathItem.DefaultName || name == NomenclatureObjectPathItem.ObsoleteDefaultName) && group.SupportsNomenclature))
			{
				return Path.AddNomenclatureObject(throwOnError);
			}

			if (group.Guid == SystemParameterGroups.Nomenclature && name == LinkedObjectPathItem.DefaultName || name == "$LinkedObject")
			{
				return Path.AddLinkedObject(throwOnError);
			}

			if (group.SupportsSignature && name == SignaturePathItem.DefaultName || name == "$Signature")
			{
				return Path.AddSignature(throwOnError);
			}

			// The preview image name may carry an index in parentheses; the parsed index is passed
			// on to the path.
			if (group.Guid == SystemParameterGroups.Files && TryGetPathIndex(name, FilePreviewImagePathItem.DefaultName, "$FilePreviewImage", out int index))
			{
				return Path.AddFilePreviewImage(index, throwOnError);
			}
			
			if (group.Guid == SystemParameterGroups.Files)
			{
				if (name == FileContentPathItem.DefaultName || name == "$FileContent")
				{
					return Path.AddFileContent(throwOnError);
				}
			}

			if (group.IsTableOneToMany && name == MasterObjectPathItem.DefaultName || name == "$MasterObject")
			{
				return Path.AddMasterObject(throwOnError);
			}

			if (group.SupportsStages && name == ObjectStagesPathItem.DefaultName || name == "$ObjectStages")
			{
				return Path.AddObjectStages(throwOnError);
			}

			if (group.Guid != SystemParameterGroups.Remarks && name == ObjectRemarksPathItem.DefaultName || name == "$ObjectRemarks")
			{
				return Path.AddObjectRemarks(throwOnError);
			}

			if (group.SupportsRevisions && name == "$Revisions")
			{
				return Path.AddRevisions(throwOnError);
			}

			if ((group.IsReference && group.HierarchyType != ReferenceHierarchyType.Complex || group.IsHierarchyTable) && group.SupportsApplicability && name == ApplicabilityPathItem.DefaultName || name == "$Applicability")
			{
				return Path.AddApplicability(throwOnError);
			}

			if (group.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				if (name == StartProductPathItem.DefaultName || name == "$StartProduct")
				{
					return Path.AddStartProduct(throwOnError);
				}
			}

			if (group.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				if (name == EndProductPathItem.DefaultName || name == "$EndProduct")
				{
					return Path.AddEndProduct(throwOnError);
				}
			}

			// The characteristics step is matched by the string form of either the group Guid or
			// CharacteristicsTypesPathItem.Id.
			if (group.Guid == SystemParameterGroups.CharacteristicObjects && (name == SystemParameterGroups.CharacteristicObjects.ToString() || name == CharacteristicsTypesPathItem.Id.ToString()))
			{
				return Path.AddCharacteristics(throwOnError);
			}

			if (group.IsReference && name == LoadOptionsGroupPathItem.DefaultName || name == "$LoadOptions")
			{
				return Path.AddLoadOptions(throwOnError);
			}

			if (group.IsReference && group.SupportsConfigurationSettings && name == ConfigurationGroupPathItem.DefaultName || name == "$Configuration")
			{
				return Path.AddConfigurationGroup(throwOnError);
			}

			if (name == NamePathItem.DefaultName || name == "$Name")
			{
				return Path.AddNamePathItem(throwOnError);
			}
			
			// Named relations are tried first, then swapped links. Next comes the hierarchy group,
			// matched by its serialized name or a case-insensitive default name. Last, a leading
			// '~' selects the swapped counterpart of the named relation.
			ParameterGroup relation = group.GetRelations().Find(name) ?? group.GetSwappedLinks().Find(name);

			if (relation == null && group.HierarchyGroup != null)
			{
				if (group.HierarchyGroup.EqualsSerializedName(name) || string.Compare(name, HierarchyGroupPathItem.DefaultName, true) == 0)
				{
					relation = group.HierarchyGroup;
				}
			}

			if (relation == null && name[0] == '~')
			{
				relation = group.GetRelations().Find(name.Substring(1))?.GetSwappedLink();
			}

			if (relation != null)
			{
				return Path.AddGroup(relation, throwOnError);
			}

			// One-to-one parameters are matched by name. The parent system parameter becomes a
			// parent object step instead of a parameter step.
			ParameterInfo parameter = group.OneToOneParameters.FindByName(name);

			if (parameter != null)
			{
				if (parameter.SystemType == SystemParameterType.Parent)
				{
					return Path.AddParentObject(throwOnError);
				}

				return Path.AddParameter(parameter, throwOnError);
			}
			
			return base.AddItem(name, throwOnError);
		}

		/// <summary>
		/// The exact default or obsolete name returns true with index -1. A suffix like "(3)" after
		/// either name parses to 3. Suffixes shorter than three characters or without both
		/// parentheses return false, and the obsolete prefix wins when both match.
		/// </summary>
		private static bool TryGetPathIndex(string name, string itemDefaultName, string itemObsoleteDefaultName, out int index)
		{
			index = -1;

			if (!name.StartsWith(itemDefaultName) && !name.StartsWith(itemObsoleteDefaultName))
				return false;

			if (name == itemDefaultName || name == itemObsoleteDefaultName)
				return true;

			string itemDefaultValue = name.StartsWith(itemObsoleteDefaultName) ? itemObsoleteDefaultName : itemDefaultName;
			string indexValue = name.Substring(itemDefaultValue.Length);

			if (indexValue.Length < 3 || indexValue[0] != '(' || indexValue[indexValue.Length - 1] != ')')
				return false;

			return int.TryParse(indexValue.Substring(1, indexValue.Length - 2), out index);
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			if (!Group.IsTableOneToMany || index <= 0)
			{
				return base.Match(index, @object, link, null, @operator, value);
			}

			return MatchToManyRelation(index, @object, link, @operator, value);
		}

		/// <summary>
		/// Gathers the linked objects from whichever to-many relation kind exists, then matches
		/// them as a set.
		/// </summary>
		internal bool MatchToManyRelation(int index, ReferenceObject @object, ComplexHierarchyLink link, ComparisonOperator @operator, object value)
		{
			var objects = GetObjectsFromToManyRelation(@object, link);
			return MatchManyObjects(index, @operator, value, objects);
		}

		/// <summary>
		/// No objects are compared as null. With more path left, a match succeeds when any linked
		/// object matches the next item. At the end of the path, IsNull and IsNotNull test the
		/// first object, current-user operators test the whole array at once, and other operators
		/// succeed when any single object matches.
		/// </summary>
		protected bool MatchManyObjects(int index, ComparisonOperator @operator, object value, ICollection<(ReferenceObject, ComplexHierarchyLink)> objects)
		{
			if (objects.Count == 0)
			{
				return @operator.Compare(null, value);
			}

			var onlyObjects = objects.Select(x => x.Item1).ToArray();

			if (Path.Count > index + 1)
			{
				foreach (var (linkedObject, phlink) in objects)
				{
					if (Path[index + 1].Match(index + 1, linkedObject, phlink, null, @operator, value))
					{
						return true;
					}
				}
			}
			else
			{
				if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(onlyObjects.FirstOrDefault(), value);
				}
				else if (@operator == ComparisonOperator.IsCurrentUser || @operator == ComparisonOperator.IsNotCurrentUser)
				{
					if (@operator.Compare(onlyObjects, value))
					{
						return true;
					}
				}
				else
				{
					foreach (ReferenceObject linkedObject in onlyObjects)
					{
						if (@operator.Compare(linkedObject, value))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A relation is added only for one-to-many tables, or for references when building
		/// linked-object load settings. Otherwise the settings pass through unchanged.
		/// </summary>
		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			if (!Group.IsTableOneToMany && (loadSettings is not LinkedObjectLoadSettings || !Group.IsReference))
			{
				return loadSettings;
			}

			return loadSettings.AddRelation(Group);
		}

		/// <summary>
		/// For one-to-many tables, next receives the settings of the relation for this group, or
		/// null, and the result says whether it exists. Other groups defer to the inherited check.
		/// </summary>
		internal override bool ContainsInLoadSettings(LoadSettings loadSettings, out LoadSettings next)
		{
			if (!Group.IsTableOneToMany)
			{
				return base.ContainsInLoadSettings(loadSettings, out next);
			}

			next = loadSettings.Relations.FirstOrDefault(x => x.Relation == Group);

			return next != null;
		}
	}
}

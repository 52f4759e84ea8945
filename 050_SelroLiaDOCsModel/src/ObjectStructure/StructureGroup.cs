/*
 * A node in a tree of structure groups held by a StructureConfigurationData. Each node ties a
 * parameter group and a group type to display settings, child groups, per-class groups and
 * optional extended parameters, and it reads and writes itself as XML. Parent links point upward,
 * while _children and _classes hold the downward links, though Children and Classes of a
 * Children-type node can redirect to an ancestor's lists. The settings' parameter group is derived
 * from ParameterGroup, Type, the paths and Parent, so it is recomputed after those are set.
 * GetDisplayChildGroups filters children against a desktop object through
 * CanContainStructureGroup, sharing one GroupCache across the call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Localization;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// WriteXml writes attributes and child elements into an element the caller has already
    /// started. ReadXml expects a reader positioned before that element, as a subtree reader is,
    /// because its first Read moves onto the element whose attributes it reads.
    /// </summary>
    public sealed class StructureGroup : IXmlSerializable
    {
        /// <summary>
        /// Groups added by CreateChild or read from ChildGroup elements. Only this list, never the
        /// redirected Children, is written back as ChildGroup elements.
        /// </summary>
        private List<StructureGroup> _children;
        /// <summary>
        /// ClassObject groups added by CreateClassStructure or read from ClassGroup elements;
        /// GetClassStructure matches them by ClassId.
        /// </summary>
        private List<StructureGroup> _classes;

        /// <summary>
        /// Filled on first read of Path and kept from then on, so a later change of Parent (for
        /// example through RemoveGroup) does not change the cached value.
        /// </summary>
        private string _path;

        /// <summary>
        /// Null until the first AddExtendedParameter call or until ReadXml meets a non-empty
        /// ExtendedParameters element; null and empty are both written as no ExtendedParameters
        /// element.
        /// </summary>
        private Dictionary<string, object> _extendedParameters;

        /// <summary>
        /// Static, so a serializer registered for a key changes how every StructureGroup of every
        /// owner reads and writes that key from then on.
        /// </summary>
        private static Dictionary<string, XmlSerializer> _extendedSerializers;

        public StructureConfigurationData Owner { get; private set; }

        /// <summary>
        /// Used by ReadXml for nested groups: the settings start as ParameterGroup type with no
        /// parameter group, and ReadXml fills in the real type, group and settings afterwards.
        /// </summary>
        internal StructureGroup(StructureConfigurationData owner)
        {
            // Throws ArgumentNullException on a null owner, because almost every member goes
            // through Owner (columns, group creation, connection).
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _children = new List<StructureGroup>();
            _classes = new List<StructureGroup>();
            GroupSettings = new StructureGroupSettings(Owner, null, StructureGroupType.ParameterGroup, this);
        }

        /// <summary>
        /// Builds a group in code rather than from XML. uniPathOutGroup defaults to Guid.Empty,
        /// which makes GetParameterGroupForSettings skip the reference-catalog lookup for user
        /// folders.
        /// </summary>
        public StructureGroup(
            StructureConfigurationData owner,
            ParameterGroup parameterGroup,
            StructureGroupType type,
            StructureGroup parent,
            string userPath = null,
            Guid uniPathOutGroup = default(Guid))
            : this(owner)
        {
            ParameterGroup = parameterGroup;
            GroupSettings.Type = type;
            GroupSettings.UserPath = userPath;
            GroupSettings.UniversalPathOutputGroupGuid = uniPathOutGroup;
            Parent = parent;
            // Computed last, because the settings group is derived from the parameter group, the
            // type, the paths and the parent.
            GroupSettings.ParameterGroup = GetParameterGroupForSettings();
        }

        public object GroupCacheInfo { get; set; }

        public StructureGroupSettings GroupSettings { get; }
            
        /// <summary>
        /// Ordering is offered only for a plain, non-link parameter group that declares order
        /// support, and never for class-object groups.
        /// </summary>
        public bool CanSupportOrder =>
            ParameterGroup != null &&
            !ParameterGroup.IsLinkGroup &&
            Type.Type != StructureGroupTypes.ClassObject &&
            ParameterGroup.SupportsOrder;

        public StructureGroupFilter Filter { get; set; }

        public Filter ExternalFilter { get; set; }

        /// <summary>
        /// Combines the group's own filter and the external one with a logical AND.
        /// </summary>
        public Filter MergedFilter => Search.Filter.Merge(Filter, ExternalFilter, LogicalOperator.And);

        /// <summary>
        /// Decides whether the indexer and WriteXml take columns from an ancestor instead of this
        /// group's own settings.
        /// </summary>
        public bool UseParentColumns
        {
            get
            {
                if (IsChildrenWithParent) return true;
                // A class-object group hidden from the structure has no view of its own, so it
                // shows its parent's columns.
                if (Type == StructureGroupType.ClassObject && !ShowInStructure) return true;

                // A multiple-reference detalization inherits columns only while it has no column
                // settings of its own; once any non-empty column is set, it uses its own.
                return (IsMultipleReferenceDetalization && !HasColumnsSettings);
            }
        }

        /// <summary>
        /// True when at least one column entry in the settings is non-null and not empty.
        /// </summary>
        public bool HasColumnsSettings => GroupSettings.Any(c => c != null && !c.IsEmpty);

        /// <summary>
        /// Only Children-type groups can be true here, because
        /// GetParentParameterGroupStructureForChildren returns null for every other type.
        /// </summary>
        public bool IsChildrenWithParent => GetParentParameterGroupStructureForChildren() != null;

        /// <summary>
        /// True when the group carries nothing beyond defaults: no folder flags, commands, global
        /// ordering, hidden flag, filter override, index, order path, visibility variable, icon
        /// path or columns. A multiple-reference detalization also counts as empty only while
        /// ShowInStructure is true.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return
                    (!GroupSettings.ShowFolder &&
                    !GroupSettings.ShowEmptyFolder &&
                    !(GroupSettings.ShowCreateCommand || GroupSettings.ShowDeleteCommand || GroupSettings.ShowAddCommand || GroupSettings.ShowRemoveCommand || GroupSettings.ShowReferenceCommands || GroupSettings.GlobalOrdering) &&
                    !GroupSettings.Hidden &&
                    !GroupSettings.DisableConfigurationFilter &&
                    !GroupSettings.GroupIndex.HasValue &&
                    !GroupSettings.ObjectOrderPath.IsNotNullOrEmpty() &&
                    !GroupSettings.VisibleToVarName.IsNotNullOrEmpty() &&
                    !GroupSettings.GroupFolderIconPath.IsNotNullOrEmpty() &&
                    (!IsMultipleReferenceDetalization || ShowInStructure) &&
                    !HasColumnsSettings);
            }
        }

        /// <summary>
        /// When UseParentColumns is true, the lookup goes to the ancestor found by
        /// GetParentParameterGroupStructure, and that ancestor may in turn defer to its own
        /// ancestor in the same way.
        /// </summary>
        public BaseColumnData this[Guid parameterGuid]
        {
            get
            {
                return UseParentColumns
                    ? GetParentParameterGroupStructure()[parameterGuid]
                    : GroupSettings[parameterGuid];
            }
        }

        /// <summary>
        /// Guid.Empty when no parameter group is set, as for a user folder or nomenclature group
        /// read without one.
        /// </summary>
        public Guid GroupId => ParameterGroup?.Guid ?? Guid.Empty;

        public ParameterGroup ParameterGroup { get; private set; }

        /// <summary>
        /// Stored in GroupSettings, so the type and the settings can never disagree; the private
        /// setter is used only by CopyPropertiesFrom.
        /// </summary>
        public StructureGroupType Type
        {
            get => GroupSettings.Type;
            private set { GroupSettings.Type = value; }
        }

        [Obsolete("Use Path")]
        public string ReferencePath { get; private set; }

        private bool _showInStructure = true;
        /// <summary>
        /// Work happens only on an actual change: the owner rechecks its system columns first, then
        /// ShowInStructureChanged is raised. ReadXml and CopyPropertiesFrom assign through this
        /// setter, so they can trigger both.
        /// </summary>
        public bool ShowInStructure
        {
            get => _showInStructure;
            set
            {
                if (_showInStructure != value)
                {
                    _showInStructure = value;
                    Owner.CheckSystemColumns();
                    NotifyShowInStructureChanged();
                }
            }
        }

        public event EventHandler<EventArgs> ShowInStructureChanged;

        /// <summary>
        /// The class a ClassObject group stands for; Guid.Empty is not written to XML.
        /// </summary>
        public Guid ClassId { get; set; }

        /// <summary>
        /// Built by the group type appending to the parent's path, with an empty string at the
        /// root, so a group's path always extends its parent's path.
        /// </summary>
        public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_path))
                    _path = Type.AppendToPath(Parent?.Path ?? string.Empty, this);

                return _path;
            }
        }

        public StructureGroup Parent { get; private set; }

        /// <summary>
        /// A group without a parameter group is never a unidirectional link. Without a cache passed
        /// in, a new GroupCache is made for this call only.
        /// </summary>
        public bool IsUnidirectionalLink(GroupCache groupCache)
        {
            if (ParameterGroup == null)
                return false;

            groupCache ??= new GroupCache();

            return groupCache.IsUnidirectionalLink(ParameterGroup, null);
        }

        /// <summary>
        /// Yields the group itself first, then each parent up to the root. For a tree R &gt; A &gt;
        /// B, B.AllParents yields B, A, R.
        /// </summary>
        public IEnumerable<StructureGroup> AllParents
        {
            get
            {
                var parentGroup = this;

                while (parentGroup != null)
                {
                    yield return parentGroup;

                    parentGroup = parentGroup.Parent;
                }
            }
        }

        /// <summary>
        /// Null for any type but ClassObject. Otherwise it climbs past every ClassObject ancestor
        /// to the first group of another type. For a parameter group P holding class groups C1 &gt;
        /// C2, C2.Master is P.
        /// </summary>
        public StructureGroup Master
        {
            get
            {
                if (Type != StructureGroupType.ClassObject)
                    return null;

                var result = this;

                while (result.Type == StructureGroupType.ClassObject)
                    result = result.Parent;

                return result;
            }
        }

        /// <summary>
        /// For a Children-type group with a matching ancestor, these return the ancestor's lists,
        /// so such a group shows the same children and classes as that ancestor.
        /// </summary>
        public IEnumerable<StructureGroup> Classes => GetParentParameterGroupStructureForChildren()?.Classes ?? _classes;
        public IEnumerable<StructureGroup> Children => GetParentParameterGroupStructureForChildren()?.Children ?? _children;

        /// <summary>
        /// Throws on a null or empty key. An existing key is overwritten, and a null value is kept
        /// and later written as an entry without a value.
        /// </summary>
        public void AddExtendedParameter(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            if (_extendedParameters == null)
                _extendedParameters = new Dictionary<string, object>();

            _extendedParameters[key] = value;
        }

        /// <summary>
        /// Returns false when no extended parameters exist yet or the key is absent.
        /// </summary>
        public bool RemoveExtendedParameter(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            if (_extendedParameters == null)
                return false;

            return _extendedParameters.Remove(key);
        }

        public bool HasExtendedParameter(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            return _extendedParameters?.ContainsKey(key) ?? false;
        }

        /// <summary>
        /// value is reset to null first, so it is null whenever false is returned.
        /// </summary>
        public bool TryGetExtendedParameter(string key, out object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            value = null;

            if (_extendedParameters == null)
                return false;

            return _extendedParameters.TryGetValue(key, out value);
        }

        /// <summary>
        /// Replaces any serializer already registered for the key. Only reads and writes that
        /// happen after registration use it.
        /// </summary>
        public static void RegisterExtendedParameterSerializer(string key, XmlSerializer serializer)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            if (serializer == null)
                throw new ArgumentNullException(nameof(serializer));

            if (_extendedSerializers == null)
                _extendedSerializers = new Dictionary<string, XmlSerializer>();

            _extendedSerializers[key] = serializer;
        }

        /// <summary>
        /// Возвращает <see langword="true"/>, если в дочерних группах находится хоть одна группа с установленным <see cref="ShowInStructure"/> == <see langword="true"/>.
        /// </summary>
        /// <remarks>Это может использоватьс только для определения действия при клике по <see cref="StructureGroup"/> с <see cref="Type"/> == <see cref="StructureGroupType.Children"/> (т.е. детализаций по множесвтенным ссылкам) или со <see cref="Type"/> == <see cref="StructureGroupType.UserFolder"/> (т.е. пользовательских папок внутри Детализаций по множесвтенным ссылкам)</remarks>
        public bool ContainActiveMultipleReferenceDetalization => Type.CanContainMultipleReferencesDetalization && Children.Any(x => x.Type == StructureGroupType.ParameterGroup && x.ShowInStructure);

        /// <summary>
        /// True only for a ParameterGroup-type group whose parent type can contain
        /// multiple-reference detalizations; a root group, with no parent, yields false.
        /// </summary>
        public bool IsMultipleReferenceDetalization => (Type == StructureGroupType.ParameterGroup ? Parent?.Type.CanContainMultipleReferencesDetalization : false) ?? false;

        /// <summary>
        /// Возвращает <see langword="true"/> в том случае, если группа содержит активную Детализацию по множесвтенной ссылке, либо имеет <see cref="StructureGroupSettings.Hidden"/> == <see langword="true"/>
        /// </summary>
        public bool IsHidden => (ContainActiveMultipleReferenceDetalization || GroupSettings.Hidden);

        /// <summary>
        /// Returns the child groups to display under referenceObject. These are the visible
        /// children that CanContainStructureGroup accepts, sorted by index. When an object is given
        /// and no active multiple-reference detalization exists, link, parameter and Children
        /// groups found along the ancestor chain are appended, with duplicates skipped.
        /// </summary>
        public List<StructureGroup> GetDisplayChildGroups(DesktopObject referenceObject, GroupCache groupCache = null)
        {
            // A nomenclature-linked group has nothing to show without an object.
            if (Type.Type == StructureGroupTypes.NomenclatureLinkedObject && referenceObject == null)
                return new List<StructureGroup>();

            // One cache serves every CanContainStructureGroup and ContainsInClass call below, so
            // lookups are shared within this call.
            groupCache ??= new GroupCache();
            var children = Children.Where(ch => ch.ShowInStructure && CanContainStructureGroup(referenceObject, ch, groupCache)).ToList();

            // The sort key is GroupIndex, then DefaultGroupIndex, then -1. Children with (5,
            // none), (none, 0) and (none, none) get keys 5, 0 and -1, and so come out in the order
            // third, second, first.
            children.Sort(new EnumerableExtensions.DelegateComparer<StructureGroup, int>(x => x.GroupSettings.GroupIndex ?? x.GroupSettings.DefaultGroupIndex ?? -1));

            // Without an object, or when an active multiple-reference detalization exists, the
            // sorted visible children are the whole result and the ancestor pass is skipped.
            if (ContainActiveMultipleReferenceDetalization || referenceObject == null)
            {
                return children;
            }

            // Appends group to structureGroups when it is visible and either is a link or
            // parameter group that matches referenceObject, or is a Children group. A pair of Type
            // and GroupId already in the list is never added twice.
            void FillGroupsByLink(StructureGroup group, List<StructureGroup> structureGroups)
            {
                if (!group.ShowInStructure)
                    return;

                if (group.Type.IsLinkOrParameterGroup)
                {
                    // For a reference object, the object's class must contain the group; a ToAny
                    // group is checked in the class's any-reference links.
                    if (referenceObject is ReferenceObject ro)
                    {
                        if (!groupCache.ContainsInClass(ro.Class, group.GroupId, group.Type.Type == StructureGroupTypes.ToAny))
                            return;
                    }
                    else if (referenceObject.Links.ToOne.Find(group.GroupId) == null && referenceObject.Links.ToMany.Find(group.GroupId) == null && referenceObject.Links.AnyReference.Find(group.GroupId) == null)
                        return;

                    // The group must also have the object's reference group as its master, so
                    // links of other references are dropped.
                    if (group.ParameterGroup.MasterGroup.Guid != referenceObject.Reference.ParameterGroup.Guid)
                        return;

                    if (!structureGroups.Any(ch => ch.Type == group.Type && ch.GroupId == group.GroupId))
                    {
                        structureGroups.Add(group);
                    }
                }
                else if (group.Type == StructureGroupType.Children && !structureGroups.Any(ch => ch.Type == group.Type && ch.GroupId == group.GroupId))
                {
                    structureGroups.Add(group);
                }
            }

            // Walks this group and each ancestor. An ancestor's Parent?.GroupId is null only for
            // the root, since GroupId itself is never null, so the first branch handles the root
            // alone.
            foreach (var parentStructureGroup in AllParents)
            {
                var parentGroupId = parentStructureGroup.Parent?.GroupId;
                if (parentGroupId == null)
                {
                    var groupGuid = parentStructureGroup.GroupSettings.ParameterGroup?.Guid;
                    // The root contributes only when its settings group is the object's reference
                    // group (for a reference object) or that reference's hierarchy group (for a
                    // complex hierarchy link).
                    if (!(referenceObject is ReferenceObject && groupGuid == referenceObject.Reference.ParameterGroup.Guid) &&
                        !(referenceObject is ComplexHierarchyLink && groupGuid == referenceObject.Reference.ParameterGroup.HierarchyGroup.Guid))
                        continue;

                    // The root's children are offered in the same index order used for the sort
                    // above; they go after the sorted children without re-sorting.
                    EnumerableExtensions.ForEach(parentStructureGroup.Children.OrderBy(x => x.GroupSettings.GroupIndex ?? x.GroupSettings.DefaultGroupIndex ?? -1), x => FillGroupsByLink(x, children));
                    continue;
                }
                // Any other ancestor is offered only when its parent's group is the object's
                // reference group or the reference's link group.
                if (referenceObject.Reference.ParameterGroup.Guid != parentGroupId && referenceObject.Reference.LinkInfo?.LinkGroup.Guid != parentGroupId)
                {
                    continue;
                }

                // The ancestor itself, not its children, is offered here.
                FillGroupsByLink(parentStructureGroup, children);
            }

            return children;
        }

        /// <summary>
        /// Same as the other overload with no hierarchy direction.
        /// </summary>
        public StructureGroup CreateChild(ParameterGroup parameterGroup, StructureGroupType type, string userPath = null) => CreateChild(parameterGroup, type, HierarchyDirections.None, userPath);

        /// <summary>
        /// The owner builds the group with this one as parent. It is then appended to this group's
        /// own list, so it is written as a ChildGroup even when Children redirects to an ancestor.
        /// </summary>
        public StructureGroup CreateChild(ParameterGroup parameterGroup, StructureGroupType type, HierarchyDirections hierarchyDirection, string userPath = null)
        {
            var result = Owner.CreateGroup(parameterGroup, type, this, hierarchyDirection, userPath);
            _children.Add(result);
            return result;
        }

        /// <summary>
        /// Removes child from whichever of the two lists holds it. If child is also this group's
        /// parent, the parent link is cleared.
        /// </summary>
        public void RemoveGroup(StructureGroup child)
        {
            if (_children.Contains(child))
                _children.Remove(child);

            if (_classes.Contains(child))
                _classes.Remove(child);

            if (Parent == child)
                Parent = null;
        }

        /// <summary>
        /// The class group reuses this group's settings parameter group. Nothing stops a second
        /// group for the same classId; GetClassStructure takes the first match.
        /// </summary>
        public StructureGroup CreateClassStructure(Guid classId)
        {
            var result = Owner.CreateGroup(GroupSettings.ParameterGroup, StructureGroupType.ClassObject, this);
            result.ClassId = classId;
            _classes.Add(result);
            return result;
        }

        /// <summary>
        /// Removal is left to the owner.
        /// </summary>
        public void Delete() => Owner.RemoveGroup(this);

        /// <summary>
        /// Collects this group and its descendants through _children, each Path once, and deletes
        /// them in the reverse of that order. The array is built before deleting, so removals do
        /// not disturb the sequence. Groups reachable only through _classes are not part of this
        /// walk.
        /// </summary>
        public void DeleteWithChildren()
        {
            EnumerableExtensions.FlattenManyUnique(this, x => x._children, x => x.Path)
                .Reverse()
                .ToArray()
                .ForEach(x => x.Delete());
        }

        /// <summary>
        /// Finds the deepest class group matching classObject's inheritance and gives it this
        /// group's command and order settings. For a chain D : B : A, the stack pops A, then B,
        /// then D. If this group holds A and A holds B but not D, the candidates are this, A and B,
        /// and the last of them shown in the structure is returned.
        /// </summary>
        public StructureGroup GetClassStructure(ClassObject classObject)
        {
            // The Stack reverses the Base-chain order, so the most basic class is matched first
            // from the top of the class tree.
            var classesId = new Stack<Guid>();
            classObject.Flatten(x => x.Base)
                .ForEach(x => classesId.Push(x.Guid));

            var groups = new List<StructureGroup>(classesId.Count);
            groups.Add(this);

            while (classesId.Count > 0)
            {
                var childId = classesId.Pop();
                var childGroup = groups.Last().Classes.FirstOrDefault(c => c.ClassId == childId);
                // The walk stops at the first class with no matching group; deeper classes are
                // then never matched.
                if (childGroup == null)
                    break;
                groups.Add(childGroup);
            }

            // Null when no candidate is shown, this group included. If the result is this group,
            // the copies below change nothing.
            var result = groups.LastOrDefault(c => c.ShowInStructure);
            if (result != null)
            {
                result.GroupSettings.SupportsOrder = GroupSettings.SupportsOrder;
                result.GroupSettings.ShowCreateCommand = GroupSettings.ShowCreateCommand;
                result.GroupSettings.ShowAddCommand = GroupSettings.ShowAddCommand;
                result.GroupSettings.ShowDeleteCommand = GroupSettings.ShowDeleteCommand;
                result.GroupSettings.ShowRemoveCommand = GroupSettings.ShowRemoveCommand;
                result.GroupSettings.ShowDialogOnCreating = GroupSettings.ShowDialogOnCreating;
            }

            return result;
        }

        /// <summary>
        /// Copies the settings, filter, visibility, type, class id and every owner column's data
        /// from structureGroup; a null source changes nothing. ParameterGroup, Parent and the
        /// settings parameter group are left as they were. ShowInStructure goes through its setter,
        /// so it can raise ShowInStructureChanged.
        /// </summary>
        public void CopyPropertiesFrom(StructureGroup structureGroup)
        {
            if (structureGroup == null) return;

            GroupSettings.ShowCreateCommand = structureGroup.GroupSettings.ShowCreateCommand;
            GroupSettings.ShowAddCommand = structureGroup.GroupSettings.ShowAddCommand;
            GroupSettings.ShowDeleteCommand = structureGroup.GroupSettings.ShowDeleteCommand;
            GroupSettings.ShowRemoveCommand = structureGroup.GroupSettings.ShowRemoveCommand;
            GroupSettings.ShowEmptyFolder = structureGroup.GroupSettings.ShowEmptyFolder;
            GroupSettings.ShowFolder = structureGroup.GroupSettings.ShowFolder;
            GroupSettings.Hidden = structureGroup.GroupSettings.Hidden;
            GroupSettings.DisableConfigurationFilter = structureGroup.GroupSettings.DisableConfigurationFilter;
            GroupSettings.UserPath = structureGroup.GroupSettings.UserPath;
            GroupSettings.UserFolderName = structureGroup.GroupSettings.UserFolderName;
            GroupSettings.SupportsOrder = structureGroup.GroupSettings.SupportsOrder;
            GroupSettings.ShowDialogOnCreating = structureGroup.GroupSettings.ShowDialogOnCreating;
            GroupSettings.HierarchyDirection = structureGroup.GroupSettings.HierarchyDirection;
            GroupSettings.UniversalPathOutputGroupGuid = structureGroup.GroupSettings.UniversalPathOutputGroupGuid;
            GroupSettings.GroupIndex = structureGroup.GroupSettings.GroupIndex;
            GroupSettings.DefaultGroupIndex = structureGroup.GroupSettings.DefaultGroupIndex;
            GroupSettings.ObjectOrderPath = structureGroup.GroupSettings.ObjectOrderPath;
            GroupSettings.ObjectOrderDirection = structureGroup.GroupSettings.ObjectOrderDirection;
            GroupSettings.VisibleToVarName = structureGroup.GroupSettings.VisibleToVarName;
            GroupSettings.RecursiveGroup = structureGroup.GroupSettings.RecursiveGroup;
            GroupSettings.GroupingPath = structureGroup.GroupSettings.GroupingPath;
            GroupSettings.LinkGroupingKeyPath = structureGroup.GroupSettings.LinkGroupingKeyPath;
            GroupSettings.SystemFolderId = structureGroup.GroupSettings.SystemFolderId;
            GroupSettings.ShowReferenceCommands = structureGroup.GroupSettings.ShowReferenceCommands;
            GroupSettings.ShowReferenceFolders = structureGroup.GroupSettings.ShowReferenceFolders;
            GroupSettings.GlobalOrdering = structureGroup.GroupSettings.GlobalOrdering;
            GroupSettings.GroupFolderIconPath = structureGroup.GroupSettings.GroupFolderIconPath;

            Filter = structureGroup.Filter;
            ShowInStructure = structureGroup.ShowInStructure;
            Type = structureGroup.Type;
            ClassId = structureGroup.ClassId;

            // Columns are copied per id of the owner's column list, so only columns the owner
            // knows about are transferred.
            foreach (var column in Owner.Columns)
            {
                GroupSettings[column.Id] = structureGroup.GroupSettings[column.Id];
            }
        }

        /// <summary>
        /// Only Children-type groups redirect to an ancestor; every other type returns null.
        /// </summary>
        private StructureGroup GetParentParameterGroupStructureForChildren()
        {
            if (Type != StructureGroupType.Children)
                return null;

            return GetParentParameterGroupStructure();
        }

        /// <summary>
        /// Finds the ancestor whose columns and children a group can use, or null. A grouping path
        /// on this group, or a system folder id on its parent, means no ancestor is used.
        /// </summary>
        private StructureGroup GetParentParameterGroupStructure()
        {
            if (GroupSettings.GroupingPath.IsNotNullOrEmpty())
                return null;

            if (Parent?.GroupSettings.SystemFolderId.IsNotNullOrEmpty() ?? false)
                return null;

            var result = this;
            while (true)
            {
                result = result.Parent;

                if (result == null)
                    return null;

                // Nomenclature-linked and user-folder ancestors are taken as soon as they are met.
                if (result.Type.Type == StructureGroupTypes.NomenclatureLinkedObject)
                    return result;

                if (result.Type.Type == StructureGroupTypes.UserFolder)
                    return result;

                // For a link or parameter ancestor: a multiple-reference detalization takes it
                // directly. Otherwise an ancestor without a settings group gives null, and a plain
                // table ancestor is taken. Ancestors of any other kind are passed over.
                if (result.Type.IsLinkOrParameterGroup)
                {
                    if (IsMultipleReferenceDetalization)
                        return result;

                    var parentGroup = result.GroupSettings.ParameterGroup;

                    if (parentGroup == null)
                        return null;

                    // Hierarchy tables are passed over only through complex hierarchy links, so
                    // the climb continues above them; any other hierarchy ancestor ends the search
                    // with null.
                    if (parentGroup.IsHierarchyTable)
                    {
                        if (result.Type == StructureGroupType.ComplexHierarchyLink)
                            continue;

                        return null;
                    }

                    break;
                }
            }

            return result;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null, as IXmlSerializable implementations do when they supply no schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty reader leaves the group as constructed.
            if (!reader.Read())
                return;

            // Read first because FindParameterGroup and GetParameterGroupForSettings both branch
            // on the type.
            GroupSettings.Type = StructureGroupType.GetStructureType(reader.GetAttribute("Type"));

            // For nested groups the caller has set Parent already, which FindParameterGroup needs
            // for every type resolved through the parent.
            ParameterGroup = FindParameterGroup(Owner.Connection, reader.GetGuidAttribute("GroupId"), reader.GetGuidAttribute("GroupReferenceId"));

            // Only nomenclature-linked groups and user folders may exist without a parameter
            // group. Any other group is removed from the owner, and the rest of its subtree is
            // consumed so the parent's reader continues after it.
            if (ParameterGroup == null && GroupSettings.Type.Type != StructureGroupTypes.NomenclatureLinkedObject && GroupSettings.Type.Type != StructureGroupTypes.UserFolder)
            {
                Owner.RemoveGroup(this);
                while (reader.Read())
                {
                }
                return;
            }

            ReferencePath = reader.GetAttribute("ReferencePath");
            // Assigned through the setter, so a stored false can call the owner's system-column
            // check and raise ShowInStructureChanged while loading.
            ShowInStructure = reader.GetBoolAttribute("ShowInStructure", true);
            ClassId = reader.GetGuidAttribute("ClassId");

            var filter = Search.Filter.Deserialize(reader.GetAttribute("Filter"), Owner.Connection);
            // A filter that does not deserialize to one with a master group is dropped.
            Filter = filter?.MasterGroup != null ? new StructureGroupFilter(Owner, filter) : null;

            GroupSettings.ShowFolder = reader.GetBoolAttribute("ShowFolder", false);
            GroupSettings.Hidden = reader.GetBoolAttribute("Hidden", false);
            GroupSettings.DisableConfigurationFilter = reader.GetBoolAttribute("DisableConfigurationFilter", false);

            // Children groups always get the Children direction, whatever the attribute says.
            if (GroupSettings.Type == StructureGroupType.Children)
            {
                GroupSettings.HierarchyDirection = HierarchyDirections.Children;
            }
            else
            {
                // A missing or unparsable HierarchyDirection attribute gives None.
                var hierarchyValue = reader.GetAttribute("HierarchyDirection");
                if (hierarchyValue.IsNotNullOrEmpty() &&
                    AdvancedEnumsExtensions.EnumDescriptionHelper<HierarchyDirections>.TryParse(hierarchyValue, false,
                        out var direction))
                {
                    GroupSettings.HierarchyDirection = direction;
                }
                else
                {
                    GroupSettings.HierarchyDirection = HierarchyDirections.None;
                }
            }

            GroupSettings.ShowCreateCommand = reader.GetBoolAttribute("ShowCreateCommand", false);
            GroupSettings.ShowAddCommand = reader.GetBoolAttribute("ShowAddCommand", false);
            GroupSettings.ShowRemoveCommand = GroupSettings.ShowAddCommand;
            // When the delete or remove attribute is missing, it follows the create or add flag.
            // For ShowCreateCommand="true" with no ShowDeleteCommand, delete ends up true.
            // WriteXml always writes both, so they round-trip as set.
            GroupSettings.ShowDeleteCommand =
                reader.GetNullableBoolAttribute("ShowDeleteCommand") ?? GroupSettings.ShowCreateCommand;
            GroupSettings.ShowRemoveCommand =
                reader.GetNullableBoolAttribute("ShowRemoveCommand") ?? GroupSettings.ShowAddCommand;
            GroupSettings.ShowReferenceCommands =
                reader.GetNullableBoolAttribute("ShowReferenceCommands") ?? false;
            GroupSettings.GlobalOrdering = reader.GetNullableBoolAttribute("GlobalOrdering") ?? false;
            GroupSettings.ShowEmptyFolder = reader.GetBoolAttribute("ShowEmptyFolder", false);
            GroupSettings.UserPath = reader.GetAttribute("UserPath");
            GroupSettings.UserFolderName = reader.GetAttribute("UserFolderName");
            GroupSettings.CustomIconGuid = reader.GetGuidAttribute("CustomIconGuid");
            GroupSettings.SupportsOrder = reader.GetBoolAttribute("SupportsOrder", false);
            GroupSettings.ObjectOrderDirection = reader.GetNullableEnumAttribute<ListSortDirection>("ObjectOrderDirection");
            GroupSettings.ShowDialogOnCreating = reader.GetNullableBoolAttribute("ShowDialogOnCreating");
            GroupSettings.GroupIndex = reader.GetNullableIntAttribute("GroupIndex");
            GroupSettings.DefaultGroupIndex = reader.GetNullableIntAttribute("DefaultGroupIndex");
            GroupSettings.ObjectOrderPath = reader.GetAttribute("ObjectOrderPath");
            GroupSettings.GroupFolderIconPath = reader.GetAttribute("GroupFolderIconPath");
            GroupSettings.UniversalPathOutputGroupGuid =
                reader.GetGuidAttribute("UniversalPathOutputGroupGuid");

            GroupSettings.VisibleToVarName = reader.GetAttribute("VisibleToVarName");
            GroupSettings.RecursiveGroup = reader.GetAttribute("RecursiveGroup");
            GroupSettings.GroupingPath = reader.GetAttribute("GroupingPath");
            // The attribute name differs from the property name; WriteXml uses the same
            // LinkGroupingPath name.
            GroupSettings.LinkGroupingKeyPath = reader.GetAttribute("LinkGroupingPath");
            GroupSettings.SystemFolderId = reader.GetAttribute("SystemFolderId");
            GroupSettings.ShowReferenceFolders = reader.GetBoolAttribute("ShowReferenceFolders", false);

            // Recomputed once every path attribute is read and before any child is read, because
            // nested groups resolve their own parameter groups through
            // Parent.GroupSettings.ParameterGroup.
            GroupSettings.ParameterGroup = GetParameterGroupForSettings();
            
            // Nested groups read from subtree readers that advance this reader, so their elements
            // are not seen again by this loop.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "Column")
                {
                    // The Key attribute must hold a Guid; the Guid constructor throws when it is
                    // missing or malformed.
                    var columnGuid = new Guid(reader.GetAttribute("Key"));
                    var parameter = reader.GetAttribute("Value");
                    var valueToString = reader.GetAttribute("ValueToString");
                    var canSetGetter = reader.GetAttribute("CanSetGetter");
                    var valueSetter = reader.GetAttribute("ValueSetter");

                    var columnGroupMask = reader.GetAttribute("DisplayMask");
                    var linkAggregator = reader.GetAttribute("LinkAggregator");
                    var valueSplitter = reader.GetAttribute("ValueSplitter");
                    var source = reader.GetAttribute("Source");
                    var header = reader.GetAttribute("Header");
                    var isDefaultVisibleParameter = reader.GetBoolAttribute("IsDefaultVisibleParameter", false);
                    var isSimplified = reader.GetBoolAttribute("IsMacro", false);
                    var isDynamic = reader.GetBoolAttribute("IsDynamic", false);
                    var isReferenceColumn = reader.GetBoolAttribute("IsReferenceColumn", false);
                    var isObjectColumn = reader.GetBoolAttribute("IsObjectColumn", false);
                    var isApplicabilityColumn = reader.GetBoolAttribute("IsApplicabilityColumn", false);
                    var isPlanningCategory = reader.GetBoolAttribute("IsPlanningCategory", false);
                    var createObjectsOnEdit = reader.GetBoolAttribute("CreateObjectsOnEdit", false);
                    var summaryType = reader.GetIntAttribute("SummaryType", -1);
                    var columnFilter = reader.GetAttribute("Filter");
                    var isManualSetter = reader.GetBoolAttribute("IsManualSetter", false);

                    // A column seen for the first time is created in the owner, so the owner's
                    // column list covers every column read from any group.
                    if (!Owner.Columns.Any(c => c.Id == columnGuid))
                    {
                        Owner.CreateColumn(columnGuid, isDynamic);
                    }

                    // The flags are tested in this order, so IsMacro wins over IsDynamic,
                    // IsDynamic over IsDefaultVisibleParameter, and so on; with no flag set, a
                    // plain parameter column is made.
                    if (isSimplified)
                    {
                        GroupSettings[columnGuid] =
                            new MacroColumnData(parameter);
                    }
                    else if (isDynamic)
                    {
                        GroupSettings[columnGuid] = new DynamicColumnData(source, header, parameter, columnFilter,
                            columnGroupMask, createObjectsOnEdit, valueSplitter, valueToString, summaryType);
                    }
                    else if (isDefaultVisibleParameter)
                    {
                        GroupSettings[columnGuid] = new DefaultVisibleParameterColumnData(columnGroupMask);
                    }
                    else if (isReferenceColumn)
                    {
                        GroupSettings[columnGuid] = new ReferenceColumnData();
                    }
                    else if (isObjectColumn)
                    {
                        GroupSettings[columnGuid] = new ObjectColumnData();
                    }
                    else if (isApplicabilityColumn)
                    {
                        GroupSettings[columnGuid] = new ApplicabilityColumnData();
                    }
                    else if (isPlanningCategory)
                    {
                        // A Value that is not a Guid gives Guid.Empty as the planning table.
                        var planningTable = Guid.TryParse(parameter, out var uid) ? uid : default;
                        GroupSettings[columnGuid] = new PlanningCategoryColumnData(planningTable);
                    }
                    else
                    {
                        GroupSettings[columnGuid] = new ParameterColumnData(
                            parameter, columnGroupMask, linkAggregator, isManualSetter, canSetGetter, valueSetter);
                    }
                }
                else if (reader.Name == "ChildGroup")
                {
                    // A Children group that redirects to an ancestor does not build groups from
                    // its ChildGroup elements, since its children come from that ancestor.
                    if (GetParentParameterGroupStructureForChildren() != null)
                        continue;

                    var group = new StructureGroup(Owner);

                    // Added to the list, given its parent and registered with the owner before
                    // ReadXml, because reading the child resolves its parameter group through
                    // Parent.
                    _children.Add(group);
                    group.Parent = this;
                    Owner.AddGroup(group, this);

                    group.ReadXml(reader.ReadSubtree());
                }
                else if (reader.Name == "ClassGroup")
                {
                    if (GetParentParameterGroupStructureForChildren() != null)
                        continue;

                    // Same order as for child groups, but into the class list.
                    var group = new StructureGroup(Owner);

                    _classes.Add(group);
                    group.Parent = this;
                    Owner.AddGroup(group, this);

                    group.ReadXml(reader.ReadSubtree());
                }
                else if (reader.Name == "ExtendedParameters")
                {
                    // Captured before ReadStartElement, which moves the reader off the element.
                    // For an empty element, any existing dictionary is kept.
                    var isEmpty = reader.IsEmptyElement;

                    reader.ReadStartElement();

                    if (!isEmpty)
                    {
                        // A non-empty element replaces any extended parameters already held.
                        _extendedParameters = new Dictionary<string, object>();

                        // Runs until the closing ExtendedParameters tag, stepping over text and
                        // whitespace one node at a time.
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                            {
                                reader.Read();
                                continue;
                            }

                            // Each entry element carries its Key as an attribute. When a serializer
                            // is registered for the key, the value is deserialised from the child
                            // element, or is null when there is none. Otherwise the value is null
                            // when the Value attribute is empty, and else kept as the plain string.
                            var key = reader.GetAttribute("Key");
                            if (!string.IsNullOrEmpty(key) && (_extendedSerializers?.TryGetValue(key, out var serializer) ?? false))
                            {
                                if (reader.IsEmptyElement)
                                {
                                    _extendedParameters[key] = null;
                                    reader.Read();
                                    continue;
                                }

                                reader.ReadStartElement();
                                // MoveToContent skips whitespace so that an entry whose only
                                // content is text or whitespace gives null. After deserializing,
                                // the reader is moved to the entry's end tag and past it.
                                _extendedParameters[key] = reader.MoveToContent() == XmlNodeType.Element ? serializer.Deserialize(reader) : null;
                                reader.MoveToContent();
                                reader.ReadEndElement();
                                continue;
                            }

                            if (!string.IsNullOrEmpty(key))
                            {
                                var strValue = reader.GetAttribute("Value");
                                if (string.IsNullOrEmpty(strValue))
                                {
                                    _extendedParameters[key] = null;
                                }
                                else
                                {
                                    _extendedParameters[key] = strValue;
                                }
                            }

                            // Skip moves past the whole entry, including entries without a Key,
                            // which are dropped.
                            reader.Skip();
                        }

                        // Consumes the ExtendedParameters end tag.
                        reader.ReadEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Attributes come first, then Column, ChildGroup, ClassGroup and ExtendedParameters
        /// elements. The defaults passed to the WriteAttribute calls match the defaults ReadXml
        /// applies to missing attributes.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // GroupId is written even when it is Guid.Empty. GroupReferenceId lets ReadXml find a
            // root group's table among another reference's classes.
            writer.WriteAttributeString("GroupId", GroupId.ToString());
            if (ParameterGroup != null)
                writer.WriteAttributeString("GroupReferenceId", ParameterGroup.ReferenceGroup.Guid.ToString());
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteAttribute("ShowInStructure", ShowInStructure, true, false);
            writer.WriteAttribute("ShowFolder", GroupSettings.ShowFolder, false, false);
            writer.WriteAttribute("DisableConfigurationFilter", GroupSettings.DisableConfigurationFilter, false, false);
            writer.WriteAttribute("Hidden", GroupSettings.Hidden, false, false);
            writer.WriteAttribute("HierarchyDirection", AdvancedEnumsExtensions.EnumHelper<HierarchyDirections>.ToStringFast(GroupSettings.HierarchyDirection), null, false);
            writer.WriteAttribute("ShowCreateCommand", GroupSettings.ShowCreateCommand, false, false);
            writer.WriteAttribute("ShowAddCommand", GroupSettings.ShowAddCommand, false, false);
            // Written every time, so ReadXml's fallback to the create and add flags applies only
            // to XML without these attributes.
            writer.WriteAttributeString("ShowDeleteCommand", GroupSettings.ShowDeleteCommand.ToString());
            writer.WriteAttributeString("ShowRemoveCommand", GroupSettings.ShowRemoveCommand.ToString());
            writer.WriteAttribute("ShowReferenceCommands", GroupSettings.ShowReferenceCommands, false, false);
            writer.WriteAttribute("GlobalOrdering", GroupSettings.GlobalOrdering, false, false);
            writer.WriteAttribute("ShowEmptyFolder", GroupSettings.ShowEmptyFolder, false, false);
            writer.WriteStringAttribute("UserPath", GroupSettings.UserPath);
            writer.WriteStringAttribute("UserFolderName", GroupSettings.UserFolderName);
            writer.WriteAttribute("CustomIconGuid", GroupSettings.CustomIconGuid, default, false);
            writer.WriteAttribute("ClassId", ClassId, Guid.Empty, false);
            writer.WriteAttribute("UniversalPathOutputGroupGuid", GroupSettings.UniversalPathOutputGroupGuid, Guid.Empty,
                false);
            writer.WriteAttribute("RecursiveGroup", GroupSettings.RecursiveGroup, string.Empty, false);

            // A filter without terms is not written, and is read back as no filter.
            if (Filter != null && Filter.Terms.Count > 0)
                writer.WriteAttributeString("Filter", Filter.Serialize());

            writer.WriteAttribute("SupportsOrder", GroupSettings.SupportsOrder, false, false);
            if (GroupSettings.ObjectOrderDirection.HasValue)
                writer.WriteEnumAttribute("ObjectOrderDirection", GroupSettings.ObjectOrderDirection.Value);
            writer.WriteNullableIntAttribute("GroupIndex", GroupSettings.GroupIndex);
            writer.WriteNullableIntAttribute("DefaultGroupIndex", GroupSettings.DefaultGroupIndex);
            writer.WriteAttribute("ObjectOrderPath", GroupSettings.ObjectOrderPath, null, false);
            writer.WriteAttribute("GroupFolderIconPath", GroupSettings.GroupFolderIconPath, null, false);
            writer.WriteNullableBoolAttribute("ShowDialogOnCreating", GroupSettings.ShowDialogOnCreating);
            writer.WriteAttribute("VisibleToVarName", GroupSettings.VisibleToVarName, null, false);
            writer.WriteAttribute("GroupingPath", GroupSettings.GroupingPath, null, false);
            writer.WriteAttribute("LinkGroupingPath", GroupSettings.LinkGroupingKeyPath, null, false);
            writer.WriteAttribute("SystemFolderId", GroupSettings.SystemFolderId, null, false);
            writer.WriteAttribute("ShowReferenceFolders", GroupSettings.ShowReferenceFolders, false, false);

            // A group that takes its parent's columns writes none of its own. An entry whose value
            // matches no case below is written with only its Key and is read back as a parameter
            // column.
            if (GroupSettings.Columns != null && !UseParentColumns)
            {
                foreach (var column in GroupSettings.Columns)
                {
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("Key", column.Key.ToString());

                    switch (column.Value)
                    {
                        case ParameterColumnData columnParameter:
                            writer.WriteStringAttribute("Value", columnParameter.Parameter);
                            writer.WriteStringAttribute("DisplayMask", columnParameter.DisplayMask);
                            writer.WriteStringAttribute("LinkAggregator", columnParameter.LinkAggregator);
                            writer.WriteNullableBoolAttribute("IsManualSetter", columnParameter.IsManualSetter);
                            writer.WriteStringAttribute("CanSetGetter", columnParameter.CanSetGetter);
                            writer.WriteStringAttribute("ValueSetter", columnParameter.ValueSetter);
                            break;
                        case DefaultVisibleParameterColumnData columnDefault:
                            writer.WriteAttribute("IsDefaultVisibleParameter", true, false, false);
                            writer.WriteStringAttribute("DisplayMask", columnDefault.DisplayMask);
                            break;
                        case MacroColumnData columnSimplified:
                            writer.WriteAttribute("IsMacro", true, false, false);
                            writer.WriteStringAttribute("Value", columnSimplified.Formula);
                            break;
                        case DynamicColumnData columnDynamic:
                            writer.WriteAttribute("IsDynamic", true, false, false);
                            writer.WriteStringAttribute("Source", columnDynamic.Source);
                            writer.WriteStringAttribute("Filter", columnDynamic.Filter);
                            writer.WriteStringAttribute("Header", columnDynamic.Header);
                            writer.WriteStringAttribute("Value", columnDynamic.Value);
                            writer.WriteStringAttribute("ValueToString", columnDynamic.ValueToString);
                            writer.WriteStringAttribute("DisplayMask", columnDynamic.DisplayMask);
                            writer.WriteStringAttribute("ValueSplitter", columnDynamic.ValueSplitter);
                            writer.WriteAttribute("CreateObjectsOnEdit", columnDynamic.CreateObjectsOnEdit, false, false);
                            writer.WriteAttribute("SummaryType", columnDynamic.SummaryType, -1, false);
                            break;
                        case ReferenceColumnData _:
                            writer.WriteAttribute("IsReferenceColumn", true, false, false);
                            break;
                        case ObjectColumnData _:
                            writer.WriteAttribute("IsObjectColumn", true, false, false);
                            break;
                        case ApplicabilityColumnData _:
                            writer.WriteAttribute("IsApplicabilityColumn", true, false, false);
                            break;
                        case PlanningCategoryColumnData columnPlanningCategory:
                            writer.WriteAttribute("IsPlanningCategory", true, false, false);
                            writer.WriteAttribute("Value", columnPlanningCategory.PlanningCategory, default, false);
                            break;
                    }

                    writer.WriteEndElement();
                }
            }

            // Only the group's own lists are written, so a Children group redirecting to an
            // ancestor does not repeat the ancestor's groups.
            foreach (var child in _children)
            {
                writer.WriteStartElement("ChildGroup");
                child.WriteXml(writer);
                writer.WriteEndElement();
            }

            foreach (var @class in _classes)
            {
                writer.WriteStartElement("ClassGroup");
                @class.WriteXml(writer);
                writer.WriteEndElement();
            }

            // A value with a registered serializer is written as a child element; any other value
            // is written as its ToString text and is read back as a string, so an int 5 comes back
            // as "5". A null value gives an entry with no Value, which reads back as null.
            if (!_extendedParameters.IsNullOrEmpty())
            {
                writer.WriteStartElement("ExtendedParameters");

                foreach (var extendedParameter in _extendedParameters)
                {
                    writer.WriteStartElement("ExtendedParameter");
                    writer.WriteAttributeString("Key", extendedParameter.Key);
                    var value = extendedParameter.Value;
                    if (value != null)
                    {
                        if (_extendedSerializers?.TryGetValue(extendedParameter.Key, out var serializer) ?? false)
                        {
                            serializer.Serialize(writer, extendedParameter.Value);
                        }
                        else
                        {
                            writer.WriteAttributeString("Value", value.ToString());
                        }
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Resolves a group id read from XML to a parameter group, looked up according to Type and
        /// mostly through the parent's settings group. Returns null when nothing matches.
        /// </summary>
        private ParameterGroup FindParameterGroup(ServerConnection connection, Guid groupId, Guid groupReferenceId)
        {
            var reference = connection.ReferenceCatalog.Find(groupId);
            switch (Type.Type)
            {
                case StructureGroupTypes.ParameterGroup:
                    // For a parameter group, a reference with this id wins. Otherwise a group with
                    // a parent searches the parent's one-to-many relations and then its
                    // one-to-many links to complex hierarchies, and gets null without trying
                    // GroupReferenceId when neither matches.
                    if (reference != null)
                        return reference.Description;
                    if (Parent != null)
                        return Parent.GroupSettings.ParameterGroup?.GetOneToManyRelations(false).Find(groupId) ?? Parent.GroupSettings.ParameterGroup?.OneToManyLinksToComplexHierarchy.Find(groupId);
                    // A root group without a matching reference searches the one-to-many tables of
                    // every class in the reference named by GroupReferenceId and takes the first
                    // match.
                    if (groupReferenceId != Guid.Empty)
                    {
                        var referenceByGuid = connection.ReferenceCatalog.Find(groupReferenceId);
                        if (referenceByGuid != null)
                        {
                            return referenceByGuid.Classes.AllClasses.Select(x => x.OneToManyTables.Find(groupId))
                                .SkipNulls().FirstOrDefault();
                        }
                    }

                    break;

                case StructureGroupTypes.Children:
                    // Uses the parent's group unless it is a hierarchy table, in which case the
                    // parent group's reference group is used; with no parent group the result is
                    // null.
                    return Parent?.GroupSettings.ParameterGroup?.IsHierarchyTable == false ? Parent?.GroupSettings.ParameterGroup : Parent?.GroupSettings.ParameterGroup?.ReferenceGroup;

                case StructureGroupTypes.UserFolder:
                    return Parent?.GroupSettings.ParameterGroup;

                case StructureGroupTypes.ClassObject:
                    // Class groups share their master's parameter group.
                    return Master.ParameterGroup;

                case StructureGroupTypes.ToOne:
                    return Parent.GroupSettings.ParameterGroup?.OneToOneLinks.Find(groupId) ??
                           Parent.GroupSettings.ParameterGroup?.OneToOneLinksToComplexHierarchy.Find(groupId);

                case StructureGroupTypes.SwappedToMany:
                    return Parent.GroupSettings.ParameterGroup?.GetSwappedToManyLinks().Find(groupId);

                case StructureGroupTypes.SwappedToOne:
                    return Parent.GroupSettings.ParameterGroup?.GetSwappedToOneLinks().Find(groupId);

                case StructureGroupTypes.ToAny:
                    return Parent.GroupSettings.ParameterGroup?.AnyReferenceLinks.Find(groupId);

                case StructureGroupTypes.ComplexHierarchyLink:
                    // Only a parent whose reference has complex hierarchy yields its hierarchy
                    // group; otherwise null.
                    if (Parent?.GroupSettings?.ParameterGroup?.HierarchyType ==
                        ReferenceHierarchyType.Complex)
                        return Parent.GroupSettings.ParameterGroup?.HierarchyGroup;
                    break;

                case StructureGroupTypes.ToCharacteristics:
                    if (Parent != null)
                    {
                        // Among the parent's one-to-many relations that link to characteristic
                        // objects, takes the one with this id.
                        return Parent.GroupSettings.ParameterGroup?
                            .GetOneToManyRelations(false)
                            .FindLinksTo(SystemParameterGroups.CharacteristicObjects)
                            .FirstOrDefault(pg => pg.Guid == groupId);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Finds the group whose settings and columns apply here. A link group is replaced by its
        /// slave group. Nomenclature-linked groups, and any type not listed, get null.
        /// </summary>
        internal ParameterGroup GetParameterGroupForSettings()
        {
            var basicPG = ParameterGroup?.IsLinkGroup ?? false ? ParameterGroup.SlaveGroup : ParameterGroup;
            switch (Type.Type)
            {
                case StructureGroupTypes.ParameterGroup:
                case StructureGroupTypes.ToOne:
                case StructureGroupTypes.Children:
                case StructureGroupTypes.SwappedToMany:
                case StructureGroupTypes.SwappedToOne:
                case StructureGroupTypes.ToAny:
                case StructureGroupTypes.ToCharacteristics:
                    return basicPG;
                case StructureGroupTypes.ClassObject:
                    // Class groups use their master's group, with the same link-to-slave swap.
                    return Master.ParameterGroup.IsLinkGroup ? Master.ParameterGroup.SlaveGroup : Master.ParameterGroup;
                case StructureGroupTypes.UserFolder:
                    // A user folder with an output group id first tries a reference with that id,
                    // then searches the parameter groups of every class of all references in
                    // Normal status, each Guid once, for a match.
                    if (GroupSettings.UniversalPathOutputGroupGuid != Guid.Empty)
                    {
                        if (Owner.Connection.ReferenceCatalog.Find(GroupSettings.UniversalPathOutputGroupGuid) is ReferenceInfo refInfo)
                        {
                            return refInfo.Description;
                        }

                        return Owner.Connection.ReferenceCatalog.GetReferences()
                            .Where(x => x.ActivityStatus == GroupActivityStatus.Normal).Select(x => x.Description)
                            .FlattenManyUnique(x => x.Classes?.AllClasses.SelectMany(y => y.ParameterGroups) ?? Enumerable.Empty<ParameterGroup>(), x => x.Guid)
                            .FirstOrDefault(x => x.Guid == GroupSettings.UniversalPathOutputGroupGuid);
                    }

                    // A user folder without a user path uses its parent's parameter group, or that
                    // group's slave group when it is a link.
                    if (GroupSettings.UserPath == null)
                    {
                        return !(Parent?.ParameterGroup?.IsLinkGroup ?? false) ? Parent?.ParameterGroup : Parent.ParameterGroup.SlaveGroup;
                    }

                    // Otherwise the user path is parsed against this group's own basic group, and
                    // the group at the path's current item is used, again with the link-to-slave
                    // swap; a path that does not parse gives null.
                    if (Search.Path.ReferencePath.TryParse(GroupSettings.UserPath, basicPG, out var refPath) && refPath.CurrentItem is GroupPathItem gpi)
                    {
                        return !gpi.Group.IsLinkGroup ? gpi.Group : gpi.Group.SlaveGroup;
                    }

                    return null;

                case StructureGroupTypes.ComplexHierarchyLink:
                    // Complex hierarchy links keep the basic group only when it is a hierarchy
                    // table.
                    if (basicPG?.IsHierarchyTable == true)
                        return basicPG;

                    break;
            }

            return null;
        }

        /// <summary>
        /// Decides whether group can appear under desktopObject. No object and any unidirectional
        /// link always pass; reference objects and complex hierarchy links are checked by type, and
        /// any other kind of object throws ArgumentException.
        /// </summary>
        public static bool CanContainStructureGroup(DesktopObject desktopObject, StructureGroup group, GroupCache groupCache)
        {
            if (desktopObject == null) return true;

            if (group.IsUnidirectionalLink(groupCache))
            {
                return true;
            }

            switch (desktopObject)
            {
                case ReferenceObject ro:
                    return CanContainStructureGroup(ro, group);
                case ComplexHierarchyLink chl:
                    return CanContainStructureGroup(chl, group);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Checks against the link's main group. Children and user folders always pass, and class,
        /// swapped, any-reference, complex-hierarchy and nomenclature groups never do. A type not
        /// listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool CanContainStructureGroup(ComplexHierarchyLink chl, StructureGroup group)
        {
            switch (group.Type.Type)
            {
                case StructureGroupTypes.ParameterGroup:
                    return chl.MainGroup.GetOneToManyRelations().Contains(group.GroupId) ||
                           chl.MainGroup.OneToManyLinksToComplexHierarchy.Contains(group.GroupId);
                case StructureGroupTypes.ToOne:
                    return chl.MainGroup.OneToOneLinks.Contains(group.GroupId) ||
                           chl.MainGroup.OneToOneLinksToComplexHierarchy.Contains(group.GroupId);
                case StructureGroupTypes.Children:
                    return true;
                case StructureGroupTypes.UserFolder:
                    return true;
                case StructureGroupTypes.ClassObject:
                case StructureGroupTypes.SwappedToMany:
                case StructureGroupTypes.SwappedToOne:
                case StructureGroupTypes.ToAny:
                case StructureGroupTypes.ComplexHierarchyLink:
                    return false;
                case StructureGroupTypes.NomenclatureLinkedObject:
                    return false;
                case StructureGroupTypes.ToCharacteristics:
                    return chl.MainGroup.GetOneToManyRelations(false)
                        .FindLinksTo(SystemParameterGroups.CharacteristicObjects)
                        .Any(pg => pg.Guid == group.GroupId);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Checks against the object's class. Children, user folders and class groups always pass,
        /// nomenclature groups never do. A type not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool CanContainStructureGroup(ReferenceObject referenceObject, StructureGroup group)
        {
            switch (group.Type.Type)
            {
                case StructureGroupTypes.ParameterGroup:
                    // A multiple-reference detalization matches only objects of the reference
                    // whose group it holds, rather than by class relations.
                    if (group.IsMultipleReferenceDetalization)
                        return referenceObject.Reference.ParameterGroup.Guid == group.ParameterGroup.Guid;
                    return referenceObject.Class.GetOneToManyRelations().Contains(group.GroupId) ||
                           referenceObject.Class.OneToManyLinksToComplexHierarchy.Contains(group.GroupId);
                case StructureGroupTypes.ToOne:
                    return referenceObject.Class.OneToOneLinks.Contains(group.GroupId) ||
                           referenceObject.Class.OneToOneLinksToComplexHierarchy.Contains(group.GroupId);
                case StructureGroupTypes.Children:
                    return true;
                case StructureGroupTypes.UserFolder:
                    return true;
                case StructureGroupTypes.ClassObject:
                    return true;
                case StructureGroupTypes.SwappedToMany:
                    return referenceObject.Class.GetSwappedToManyLinks().Contains(group.GroupId);
                case StructureGroupTypes.SwappedToOne:
                    return referenceObject.Class.GetSwappedToOneLinks().Contains(group.GroupId);
                case StructureGroupTypes.ToAny:
                    return referenceObject.Class.AnyReferenceLinks.Contains(group.GroupId);
                case StructureGroupTypes.NomenclatureLinkedObject:
                    return false;
                case StructureGroupTypes.ComplexHierarchyLink:
                    // Complex hierarchy groups apply to every object of a reference with complex
                    // hierarchy.
                    return referenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override string ToString()
        {
            // Starts with '+' for a group shown in the structure and '-' otherwise.
            return $"{(ShowInStructure ? '+' : '-')} {Type} {GroupSettings.UserFolderName} {ParameterGroup} : {MergedFilter}";
        }

        private void NotifyShowInStructureChanged()
        {
            ShowInStructureChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
